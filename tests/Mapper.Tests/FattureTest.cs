/*
 * Tests the invoice map. The sample invoice workbook and structure file are placed for each test,
 * and FrmMain is opened on the kind "fattura". MappaObbligatori drags seven columns onto supplier,
 * Testata and Corpo fields. The tests check what a save writes into the Rules sheet and the
 * outcome file, and what reopening with "m" reads back. They also check how missing or alternative
 * required fields become questions whose answers lead to a full save, an incomplete save or none.
 * Finally they cover drag checks, field removal, extra body rows, sheet switching and key
 * handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Mapper.Tests
{
    public class FattureTest
    {
        readonly string _sCartella = Aiuto.Cartella();
        string Excel { get { return Path.Combine(_sCartella, "fatture.xlsx"); } }
        /// <summary>
        /// The outcome file takes the workbook's name, fatture.txt, not the kind "fattura" passed
        /// to Apri. The tests expect it to read salvato, salvatoincompleto or "".
        /// </summary>
        string Esito { get { return File.ReadAllText(Path.Combine(_sCartella, "fatture.txt")).Trim(); } }

        public FattureTest()
        {
            Aiuto.Esempio(_sCartella, "fatture.xlsx");
            Aiuto.Esempio(_sCartella, "struttura_fattura.txt");
        }

        FrmMain Apri(string sOperazione)
        {
            return Aiuto.Apri(Excel, Path.Combine(_sCartella, "struttura_fattura.txt"), sOperazione, "fattura");
        }

        /// <summary>
        /// The name is the prefix, then 1, then nCampo: nCampo 2 gives txtcampostruttura12 on the
        /// named tab.
        /// </summary>
        static TextBox Campo(FrmMain frm, string sTab, int nCampo)
        {
            return Aiuto.Ctrl<TextBox>(Aiuto.Tab(frm, sTab), "txtcampostruttura1" + nCampo);
        }

        /// <summary>Maps every field the save check asks for, on a purchase invoice.</summary>
        static void MappaObbligatori(FrmMain frm)
        {
            // Columns 2 and 3 go to the first two supplier fields, columns 0, 1 and 7 to Testata,
            // and columns 5 and 6 to Corpo. The checks elsewhere show column 2 carries the heading
            // Partita IVA fornitore, column 1 goes to the date field and column 5 to PrezzoTotale.
            Aiuto.Trascina(frm, 2, Campo(frm, "Dati Fornitori", 0));
            Aiuto.Trascina(frm, 3, Campo(frm, "Dati Fornitori", 1));
            Aiuto.Trascina(frm, 0, Campo(frm, "Testata", 0));
            Aiuto.Trascina(frm, 1, Campo(frm, "Testata", 1));
            Aiuto.Trascina(frm, 7, Campo(frm, "Testata", 2));
            Aiuto.Trascina(frm, 5, Campo(frm, "Corpo", 1));
            Aiuto.Trascina(frm, 6, Campo(frm, "Corpo", 2));
        }

        [Fact]
        public void NuovaMappaturaSalvataNelFoglioRules()
        {
            // A supplier row with a note past the last heading still loads the supplier sheet.
            Aiuto.Modifica(Excel, wb => wb.GetSheet("Fornitori").GetRow(1).CreateCell(3).SetCellValue("nota"));
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("n");
                // The added cell sits at index 3, past the three headings, and the Fornitori table
                // still gets only three columns.
                Assert.Equal(3, Aiuto.Campo<System.Data.DataSet>(frm, "dataSetExcel").Tables["Fornitori"].Columns.Count);
                MappaObbligatori(frm);
                Assert.Equal("Partita IVA fornitore", Campo(frm, "Dati Fornitori", 0).Text);
                Assert.True(FrmMain._bModificato);

                // A rules sheet that cannot be written is no save: the map stays modified.
                Directory.CreateDirectory(Excel + ".new");
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.True(FrmMain._bModificato);
                Directory.Delete(Excel + ".new");
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "Errore nel salvataggio.", "Salvataggio terminato." }, dialoghi.Messaggi);
                frm.Dispose();
            }

            Assert.Equal("salvato", Esito);
            // After the successful save no .new file is left beside the workbook.
            Assert.False(File.Exists(Excel + ".new"));
            List<string[]> regole = Aiuto.Leggi(Excel, "Rules");
            // Rules has thirteen columns. The values in row 1 from column 9 on reopen, in the next
            // test, as the type Acquisti and as Fatture in both the invoice and the supplier sheet
            // combos.
            Assert.Equal(13, regole[0].Length);
            Assert.Equal("Nome foglio clienti/fornitori", regole[0][12]);
            Assert.Equal(new[] { "Acquisti", "Fatture", "Primo rigo", "Fatture" }, regole[1].Skip(9).ToArray());
            // Mapping rows are found by their tag in column 2, while columns 0 and 1 hold the
            // source column index and its heading.
            string[] piva = regole.Single(r => r[2] == "FatturaElettronica.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice");
            Assert.Equal(new[] { "2", "Partita IVA fornitore" }, piva.Take(2).ToArray());
            string[] imponibile = regole.Single(r => r[2].EndsWith("DettaglioLinee.PrezzoTotale"));
            // For this Corpo field the fourth value is Si and the fifth is the tag without its
            // last part, the DettaglioLinee group.
            Assert.Equal(new[] { "5", "Imponibile", "FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.PrezzoTotale", "Si", "FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee" }, imponibile.Take(5).ToArray());
            // No field rule was set, so no FieldRules sheet is written.
            Assert.Null(Aiuto.Leggi(Excel, "FieldRules"));
        }
    
        [Fact]
        public void LaModificaRileggeLeRegoleSalvate()
        {
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("n");
                MappaObbligatori(frm);
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                frm.Dispose();

                frm = Apri("m");
                Assert.Equal("Partita IVA fornitore", Campo(frm, "Dati Fornitori", 0).Text);
                // Reloaded mappings restore each field's text and its button, while Corpo field
                // 10, never mapped, stays empty.
                Assert.True(Aiuto.Ctrl<Button>(Aiuto.Mostra(frm, "Dati Fornitori"), "btncampostruttura10").Visible);
                Assert.Equal("Data", Campo(frm, "Testata", 1).Text);
                Assert.Equal("Imponibile", Campo(frm, "Corpo", 1).Text);
                Assert.Equal("", Campo(frm, "Corpo", 0).Text);
                TabPage parametri = Aiuto.Tab(frm, "Parametri");
                Assert.Equal("Acquisti", Aiuto.Ctrl<ComboBox>(parametri, "cmbTipoFattura").Text);
                Assert.Equal("Fatture", Aiuto.Ctrl<ComboBox>(parametri, "cmbSelFoglioFatture").Text);
                Assert.Equal("Fatture", Aiuto.Ctrl<ComboBox>(Aiuto.Tab(frm, "Dati Fornitori"), "cmbSelFoglioClienti").Text);
                // Loading the saved rules does not mark the map as changed, and reopening adds no
                // message to the one from the save.
                Assert.False(FrmMain._bModificato);
                Assert.Equal(new[] { "Salvataggio terminato." }, dialoghi.Messaggi);
                frm.Dispose();
            }
        }

        [Fact]
        public void CampiTrascinatiControllatiEliminatiERigheAggiunte()
        {
            using (Dialoghi dialoghi = new Dialoghi(m => DialogResult.Yes))
            {
                FrmMain frm = Apri("n");
                // Column 3 holds a value that does not fit the date field Testata 11. The drag is
                // rejected with a message, the field stays empty and the map is not marked as
                // changed.
                Aiuto.Trascina(frm, 3, Campo(frm, "Testata", 1));
                Assert.Equal("Il dato Rossi S.r.l. non e' compatibile con il formato del campo !!!", dialoghi.Messaggi.Single());
                Assert.Equal("", Campo(frm, "Testata", 1).Text);
                Assert.False(FrmMain._bModificato);

                TabPage corpo = Aiuto.Mostra(frm, "Corpo");
                Aiuto.Trascina(frm, 5, Campo(frm, "Corpo", 1));
                Button elimina = Aiuto.Ctrl<Button>(corpo, "btncampostruttura11");
                Assert.True(elimina.Visible);
                // The button beside a mapped Corpo field removes the mapping and then hides
                // itself.
                Aiuto.Chiama(frm, "btnCampoStruttura_Click", elimina, EventArgs.Empty);
                Assert.Equal("", Campo(frm, "Corpo", 1).Text);
                Assert.False(elimina.Visible);

                // Adding a row from the first Corpo group creates fields with the prefix 2, such
                // as txtcampostruttura21, and a further button btnAggiungiRiga1.
                Aiuto.Chiama(frm, "btnAggiugiRiga_Click", Aiuto.Ctrl<Button>(corpo, "btnAggiungiRiga0"), EventArgs.Empty);
                Aiuto.Trascina(frm, 5, Aiuto.Ctrl<TextBox>(corpo, "txtcampostruttura21"));
                Assert.Equal("Imponibile", Aiuto.Ctrl<TextBox>(corpo, "txtcampostruttura21").Text);
                Assert.True(Aiuto.Ctrl<Button>(corpo, "btnAggiungiRiga1").Visible);

                TabPage parametri = Aiuto.Tab(frm, "Parametri");
                Aiuto.Ctrl<CheckBox>(parametri, "chkFattureMultirigo").Checked = true;
                Aiuto.Trascina(frm, 0, Aiuto.Ctrl<TextBox>(parametri, "txtcampoidentificazionefattura0"));
                // Picking Fornitori as the supplier sheet rebinds the grid to that table and adds
                // the Associazione Fornitori tab.
                Aiuto.Ctrl<ComboBox>(Aiuto.Tab(frm, "Dati Fornitori"), "cmbSelFoglioClienti").Text = "Fornitori";
                Assert.Equal("Fornitori", ((System.Data.DataTable)Aiuto.Griglia(frm).DataSource).TableName);
                Assert.NotNull(Aiuto.Tab(frm, "Associazione Fornitori"));
                // Saved with the suppliers in the grid, the invoice identification is still found in the invoice sheet.
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                // The row with -2 in column 0 stores the heading Numero and then the field name
                // followed by a bar and its index.
                Assert.Equal(new[] { "Numero", "campoidentificazionefattura0|0" }, Aiuto.Leggi(Excel, "Rules").Single(r => r[0] == "-2").Skip(1).Take(2));

                // Switching the invoice type to index 1 replaces the Dati Fornitori tab with Dati
                // Clienti, and Tab gives null for the tab that is gone.
                Aiuto.Ctrl<ComboBox>(parametri, "cmbTipoFattura").SelectedIndex = 1;
                Assert.NotNull(Aiuto.Tab(frm, "Dati Clienti"));
                Assert.Null(Aiuto.Tab(frm, "Dati Fornitori"));
                frm.Dispose();
            }
        }
    
        [Fact]
        public void CampiObbligatoriMancantiChiedonoSeSalvareIncompleto()
        {
            // Questions naming Data documento are answered No and all others Yes. So the three
            // rounds below end as: saved incomplete, not saved, saved incomplete.
            using (Dialoghi dialoghi = new Dialoghi(m => m.Contains("Data documento") ? DialogResult.No : DialogResult.Yes))
            {
                FrmMain frm = Apri("n");
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                // With nothing mapped the save asks one question, and Yes writes an incomplete map
                // whose Rules row 1 still carries Acquisti at column 9.
                Assert.Contains("Occorre mappare la Partita Iva oppure il Codice Fiscale", dialoghi.Messaggi.Single());
                Assert.Equal("salvatoincompleto", Esito);
                Assert.Equal("Acquisti", Aiuto.Leggi(Excel, "Rules")[1][9]);
                frm.Dispose();

                frm = Apri("n");
                MappaObbligatori(frm);
                // Removing Testata field 11, the date, raises the date-and-number question. No
                // leaves no .new file and rewrites the outcome as "", replacing the earlier
                // salvatoincompleto.
                Aiuto.Chiama(frm, "btnCampoStruttura_Click", Aiuto.Ctrl<Button>(Aiuto.Tab(frm, "Testata"), "btncampostruttura11"), EventArgs.Empty);
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.Contains("Occorre mappare la Data documento e il Numero documento", dialoghi.Messaggi.Last());
                Assert.Equal("", Esito);
                Assert.False(File.Exists(Excel + ".new"));
                frm.Dispose();

                // A detail group with neither rate nor nature mapped is incomplete, also where the
                // structure makes the rate mandatory.
                string sStruttura = Path.Combine(_sCartella, "struttura_fattura.txt");
                // Only the structure text changes, and the next Apri reads the edited file.
                File.WriteAllText(sStruttura, File.ReadAllText(sStruttura).Replace("obblig alternativo;Aliquota", "obbligatorio;Aliquota"));
                frm = Apri("n");
                MappaObbligatori(frm);
                // Removing Corpo field 12 leaves the group with neither rate nor nature. The
                // alternative question is the second-to-last message, and Yes saves incomplete.
                Aiuto.Chiama(frm, "btnCampoStruttura_Click", Aiuto.Ctrl<Button>(Aiuto.Mostra(frm, "Corpo"), "btncampostruttura12"), EventArgs.Empty);
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.Contains("Il campo Codice Iva e' alternativo al campo Aliquota Iva e/o Natura Iva.", dialoghi.Messaggi[dialoghi.Messaggi.Count - 2]);
                Assert.Equal("salvatoincompleto", Esito);
                frm.Dispose();
            }
        }

        [Fact]
        public void UscireDopoUnaModificaChiedeDiSalvare()
        {
            using (Dialoghi dialoghi = new Dialoghi(m => DialogResult.No))
            {
                FrmMain frm = Apri("n");
                // Escape on a form with no change raises no question at all.
                Aiuto.Chiama(frm, "FrmMain_KeyDown", frm, new KeyEventArgs(Keys.Escape));
                Assert.Empty(dialoghi.Messaggi);

                frm = Apri("n");
                Aiuto.Trascina(frm, 2, Campo(frm, "Dati Fornitori", 0));
                // After one drag, closing asks to save. No disposes the form without writing, so
                // the outcome stays empty.
                frm.Close();
                Assert.Equal(new[] { "Vuoi salvare le modifiche ?" }, dialoghi.Messaggi);
                Assert.True(frm.IsDisposed);
                Assert.Equal("", Esito);
            }
        }

        [Fact]
        public void F1MostraIlTagDelCampo()
        {
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("n");
                // F1 in a structure field shows its tag as the only message; Testata field 11 is
                // the document date.
                Aiuto.Chiama(frm, "txtCampoStruttura_KeyDown", Campo(frm, "Testata", 1), new KeyEventArgs(Keys.F1));
                Assert.Equal("FatturaElettronica.FatturaElettronicaBody.DatiGenerali.DatiGeneraliDocumento.Data", dialoghi.Messaggi.Single());
                frm.Dispose();
            }
        }
    }
}
