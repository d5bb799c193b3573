/*
 * Runs the econti and raggiva maps through a shared helper set. Apri places a kind's sample
 * workbook and structure file the first time it is called, then opens FrmMain with an operation
 * letter. Each test maps columns by dragging them onto fields named by tab and suffix, saves
 * through the toolbar handler, then checks several things: the outcome file, the Rules sheet of
 * the workbook and of its _template copy, and the fields read back when reopening with "m" and
 * "v". Refused saves are checked by their single message and an empty outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Mapper.Tests
{
    /// <summary>Account statements (econti) and VAT groupings (raggiva): N, save, M, V.</summary>
    public class EstrattiContoTest
    {
        readonly string _sCartella = Aiuto.Cartella();

        /// <summary>
        /// The samples are placed only while the workbook is missing. So the second and third Apri
        /// calls in a test open the workbook as saved earlier in that test, not a fresh copy. sKind
        /// names every file: "econti" gives econti.xlsx and struttura_econti.txt.
        /// </summary>
        FrmMain Apri(string sKind, string sOperazione)
        {
            string sExcel = Path.Combine(_sCartella, sKind + ".xlsx");
            if (!File.Exists(sExcel))
            {
                Aiuto.Esempio(_sCartella, sKind + ".xlsx");
                Aiuto.Esempio(_sCartella, "struttura_" + sKind + ".txt");
            }
            return Aiuto.Apri(sExcel, Path.Combine(_sCartella, "struttura_" + sKind + ".txt"), sOperazione, sKind);
        }

        /// <summary>
        /// Same suffix lookup as the other test classes, but on the named tab, as the mapped tab
        /// differs by kind.
        /// </summary>
        static TextBox Campo(FrmMain frm, string sTab, string sNome)
        {
            return Aiuto.Ctrl<TextBox>(Aiuto.Tab(frm, sTab), "txtcampostruttura" + sNome);
        }

        /// <summary>
        /// Reads the outcome file named after the kind, such as econti.txt. File.ReadAllText throws
        /// on a missing file, so the tests that expect "" expect the file to exist with blank
        /// content after a refused save.
        /// </summary>
        string Esito(string sKind)
        {
            return File.ReadAllText(Path.Combine(_sCartella, sKind + ".txt")).Trim();
        }

        [Fact]
        public void EstrattoContoNuovoModificatoEVisualizzato()
        {
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("econti", "n");
                // A new econti map starts with 3 header rows on the Movimenti tab, and the Rules
                // row checked after the save carries the same 3.
                Assert.Equal("3", Aiuto.Ctrl<TextBox>(Aiuto.Tab(frm, "Movimenti"), "txtNumeroRigheIntestazione").Text);
                Aiuto.Trascina(frm, 0, Campo(frm, "Movimenti", "20"));
                Aiuto.Trascina(frm, 2, Campo(frm, "Movimenti", "22"));
                Aiuto.Trascina(frm, 5, Campo(frm, "Movimenti", "33"));
                // Column index 5 is shown as the letter F, counting A as 0.
                Assert.Equal("F", Campo(frm, "Movimenti", "33").Text);
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "Salvataggio terminato." }, dialoghi.Messaggi);
                frm.Dispose();

                Assert.Equal("salvato", Esito("econti"));
                List<string[]> regole = Aiuto.Leggi(Path.Combine(_sCartella, "econti.xlsx"), "Rules");
                // Rules row 1 holds the sheet settings under the last two headings. Each mapping
                // row fills the first four: column index, column heading, tag and sheet name. The
                // row below shows that field 33, holding column 5 (F), is
                // EstrattoConto.Movimenti.Importo.
                Assert.Equal(new[] { "Colonna", "Intestazione Colonna", "Tag", "Nome foglio", "Presenza intestazione", "Numero righe intestazione" }, regole[0]);
                Assert.Equal(new[] { "", "", "", "", "Si", "3" }, regole[1]);
                Assert.Contains(regole, r => r.SequenceEqual(new[] { "5", "F", "EstrattoConto.Movimenti.Importo", "Movimenti", "", "" }));
                // The _template workbook gets the same number of rule rows as the mapped workbook.
                Assert.Equal(regole.Count, Aiuto.Leggi(Path.Combine(_sCartella, "econti_template.xlsx"), "Rules").Count);

                frm = Apri("econti", "m");
                Assert.Equal("A", Campo(frm, "Movimenti", "20").Text);
                Assert.Equal("F", Campo(frm, "Movimenti", "33").Text);
                // Field 21 was never mapped, so it reopens empty, and the grid is enabled in "m".
                Assert.Equal("", Campo(frm, "Movimenti", "21").Text);
                Assert.True(Aiuto.Griglia(frm).Enabled);
                frm.Dispose();

                frm = Apri("econti", "v");
                Assert.Equal("C", Campo(frm, "Movimenti", "22").Text);
                Aiuto.VerificaSolaLettura(frm);
                frm.Dispose();
            }
        }

        [Fact]
        public void EstrattoContoSenzaImportoNonSalva()
        {
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("econti", "n");
                // Fields 21, 22 and 34 are mapped but field 33, the Importo of the first test, is
                // not. So the save is refused with one message, the outcome stays empty and no
                // Rules sheet is written.
                Aiuto.Trascina(frm, 1, Campo(frm, "Movimenti", "21"));
                Aiuto.Trascina(frm, 2, Campo(frm, "Movimenti", "22"));
                Aiuto.Trascina(frm, 3, Campo(frm, "Movimenti", "34"));
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.Contains("Occorre mappare il campo Importo oppure il campo Entrate e il campo Uscite.", dialoghi.Messaggi.Single());
                Assert.Equal("", Esito("econti"));
                Assert.Null(Aiuto.Leggi(Path.Combine(_sCartella, "econti.xlsx"), "Rules"));
                frm.Dispose();
            }
        }

        [Fact]
        public void IlTemplateRiscrittoPiuCortoSiRiapre()
        {
            using (new Dialoghi())
            {
                FrmMain frm = Apri("econti", "n");
                Aiuto.Trascina(frm, 0, Campo(frm, "Movimenti", "20"));
                Aiuto.Trascina(frm, 1, Campo(frm, "Movimenti", "21"));
                Aiuto.Trascina(frm, 2, Campo(frm, "Movimenti", "22"));
                Aiuto.Trascina(frm, 5, Campo(frm, "Movimenti", "33"));
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                // Unmapping field 21 and saving again writes a template with one rule row fewer.
                // The check below shows that field 21 held EstrattoConto.Movimenti.DataValuta.
                Aiuto.Chiama(frm, "btnCampoStruttura_Click", Aiuto.Ctrl<Button>(Aiuto.Tab(frm, "Movimenti"), "btncampostruttura21"), EventArgs.Empty);
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                frm.Dispose();
                // The second template is shorter than the first: it must replace it whole, so that
                // its zip directory, read from the end of the file, is the new one.
                string sTemplate = Path.Combine(_sCartella, "econti_template.xlsx");
                Aiuto.VerificaZip(sTemplate);
                Assert.DoesNotContain(Aiuto.Leggi(sTemplate, "Rules"), r => r.Contains("EstrattoConto.Movimenti.DataValuta"));
            }
        }

        [Fact]
        public void IntestazioneToltaSalvaZeroRighe()
        {
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("econti", "n");
                CheckBox intestazione = Aiuto.Ctrl<CheckBox>(Aiuto.Tab(frm, "Movimenti"), "chkIntestazioneFoglio");
                intestazione.Checked = true;
                Aiuto.Trascina(frm, 0, Campo(frm, "Movimenti", "20"));
                Aiuto.Trascina(frm, 2, Campo(frm, "Movimenti", "22"));
                Aiuto.Trascina(frm, 5, Campo(frm, "Movimenti", "33"));
                // A count that is not a number saves nothing, and says so.
                Aiuto.Ctrl<TextBox>(Aiuto.Tab(frm, "Movimenti"), "txtNumeroRigheIntestazione").Text = "tre";
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                // With the header box unticked, the typed "tre" no longer blocks the save. The
                // successful save below writes 0 as the header row count, while the column before
                // it still reads Si.
                intestazione.Checked = false;
                // A rules sheet that cannot be written is no save either.
                Directory.CreateDirectory(Path.Combine(_sCartella, "econti.xlsx.new"));
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                // _bModificato is a static on FrmMain; it stays true because the write to the
                // blocked .new path failed.
                Assert.True(FrmMain._bModificato);
                Directory.Delete(Path.Combine(_sCartella, "econti.xlsx.new"));
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                // Three saves give three messages: the count that is not a number, the blocked
                // .new path, and success once the directory is gone.
                Assert.Equal(new[] { "Errore nel salvataggio.", "Errore nel salvataggio.", "Salvataggio terminato." }, dialoghi.Messaggi);
                frm.Dispose();
                Assert.Equal(new[] { "", "", "", "", "Si", "0" }, Aiuto.Leggi(Path.Combine(_sCartella, "econti.xlsx"), "Rules")[1]);
            }
        }

        [Fact]
        public void RaggruppamentiIvaNuoviModificatiEVisualizzati()
        {
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("raggiva", "n");
                Aiuto.Trascina(frm, 0, Campo(frm, "Dati Raggiva", "20"));
                Aiuto.Trascina(frm, 2, Campo(frm, "Dati Raggiva", "22"));
                // On this kind a mapped field shows its column's heading, Codice IVA, where the
                // econti field showed the letter F.
                Assert.Equal("Codice IVA", Campo(frm, "Dati Raggiva", "20").Text);
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "Salvataggio terminato." }, dialoghi.Messaggi);
                frm.Dispose();

                Assert.Equal("salvato", Esito("raggiva"));
                List<string[]> regole = Aiuto.Leggi(Path.Combine(_sCartella, "raggiva.xlsx"), "Rules");
                // Column 2 is saved with its heading Aliquota and the sheet name Raggruppamenti,
                // not the tab name Dati Raggiva.
                Assert.Contains(regole, r => r.SequenceEqual(new[] { "2", "Aliquota", "RaggruppamentiIva.Dati.Aliquota", "Raggruppamenti", "", "" }));
                Assert.NotNull(Aiuto.Leggi(Path.Combine(_sCartella, "raggiva_template.xlsx"), "Rules"));

                frm = Apri("raggiva", "m");
                Assert.Equal("Codice IVA", Campo(frm, "Dati Raggiva", "20").Text);
                Assert.Equal("Aliquota", Campo(frm, "Dati Raggiva", "22").Text);
                frm.Dispose();

                frm = Apri("raggiva", "v");
                Assert.Equal("Aliquota", Campo(frm, "Dati Raggiva", "22").Text);
                Aiuto.VerificaSolaLettura(frm);
                frm.Dispose();
            }
        }

        [Fact]
        public void RaggruppamentiIvaSenzaCampiNonSalva()
        {
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("raggiva", "n");
                // Saving with no field mapped at all is refused with one message and leaves the
                // outcome empty.
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.StartsWith("Campi obbligatori non mappati!", dialoghi.Messaggi.Single());
                Assert.Equal("", Esito("raggiva"));
                frm.Dispose();
            }
        }
    }
}
