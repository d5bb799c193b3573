/*
 * Drives the Bilancio mapping form through opening with "n", saving, reopening with "m" and
 * opening with "v", then reads the written workbook back to check what was saved. The constructor
 * places the sample workbook and structure file, and Apri opens FrmMain on them. Columns are
 * mapped by dragging them onto fields, and buttons are pressed by calling their handlers by name.
 * A Dialoghi scope gathers the messages shown, and the callback given to it fills the rule dialog
 * once btnRegola_Click opens it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Mapper.Tests
{
    public class BilancioTest
    {
        readonly string _sCartella = Aiuto.Cartella();
        string Excel { get { return Path.Combine(_sCartella, "bilancio.xlsx"); } }

        /// <summary>
        /// xUnit builds a new instance for each test, so the two sample files are placed in the
        /// folder before every test.
        /// </summary>
        public BilancioTest()
        {
            Aiuto.Esempio(_sCartella, "bilancio.xlsx");
            Aiuto.Esempio(_sCartella, "struttura_bilancio.txt");
        }

        /// <summary>
        /// Passes the workbook, the structure file, the operation letter and the kind "bilancio".
        /// Of the letters used, only the "v" form is checked as read-only.
        /// </summary>
        FrmMain Apri(string sOperazione)
        {
            return Aiuto.Apri(Excel, Path.Combine(_sCartella, "struttura_bilancio.txt"), sOperazione, "bilancio");
        }

        /// <summary>
        /// Finds a structure field on the Bilancio tab by its suffix: "32" gives the text box
        /// txtcampostruttura32.
        /// </summary>
        static TextBox Campo(FrmMain frm, string sNome)
        {
            return Aiuto.Ctrl<TextBox>(Aiuto.Tab(frm, "Bilancio"), "txtcampostruttura" + sNome);
        }

        [Fact]
        public void BilancioNuovoConRegolaModificatoEVisualizzato()
        {
            string[] colonne = null;
            // Runs on the rule dialog: it records the columns offered, picks the second one and
            // saves a value. With A, B and C listed, index 1 is B. That B appears in the
            // FieldRules row checked below, although the field itself is mapped to C.
            Action<Form> regola = f =>
            {
                ComboBox cmb = Aiuto.Campo<ComboBox>(f, "cmbColonnaRegola");
                colonne = cmb.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                cmb.SelectedIndex = 1;
                Aiuto.Campo<TextBox>(f, "txtValore1").Text = "Cassa contanti";
                Aiuto.Chiama(f, "btnSalva_Click", null, EventArgs.Empty);
            };
            // A formula in the General format keeps its decimals; a longer .new left by an earlier
            // save is replaced, not overwritten in part.
            Aiuto.Modifica(Excel, wb => Aiuto.Formula(wb, "Bilancio 2023", 4, 2, "25340.5+0.25"));
            File.WriteAllBytes(Excel + ".new", new byte[100000]);
            using (Dialoghi dialoghi = new Dialoghi(null, regola))
            {
                FrmMain frm = Apri("n");
                TabPage tab = Aiuto.Mostra(frm, "Bilancio");
                Assert.Equal("1", Aiuto.Ctrl<TextBox>(tab, "txtNumeroRigheIntestazione").Text);
                // 25340.5+0.25 is 25340.75, and the grid shows it with a decimal comma in column
                // 2, row 4.
                Assert.Equal("25340,75", Aiuto.Griglia(frm)[2, 4].Value);
                // Column 0 goes onto field 20 and column 2 onto field 32. The Rules row checked
                // later shows that field 32 is Bilancio.ImportoSaldoFinale and that column 2 is
                // written as C.
                Aiuto.Trascina(frm, 0, Campo(frm, "20"));
                Aiuto.Trascina(frm, 2, Campo(frm, "32"));
                Aiuto.Ctrl<CheckBox>(tab, "chkSplitCodiceConto").Checked = true;
                // A field's rule button is found by the same suffix as the field and is expected
                // visible once the field is mapped.
                Button btnRegola = Aiuto.Ctrl<Button>(tab, "btnregola32");
                Assert.True(btnRegola.Visible);
                // The rule comes after a first save: the second save of the session must write it.
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Aiuto.VerificaZip(Excel);
                Aiuto.Chiama(frm, "btnRegola_Click", btnRegola, EventArgs.Empty);
                Assert.Equal(new[] { "A", "B", "C" }, colonne);
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                // Two saves give exactly two messages; adding the rule between them shows nothing
                // else.
                Assert.Equal(new[] { "Salvataggio terminato.", "Salvataggio terminato." }, dialoghi.Messaggi);
                frm.Dispose();

                Assert.Equal("salvato", File.ReadAllText(Path.Combine(_sCartella, "bilancio.txt")).Trim());
                List<string[]> regole = Aiuto.Leggi(Excel, "Rules");
                // The Rules header has eight columns. From column 4 on, row 1 holds the tab's
                // settings, which the reopened form below reads back with chkSplitCodiceConto
                // checked and chkInversioneSegnoDareAvere unchecked.
                Assert.Equal(8, regole[0].Length);
                Assert.Equal(new[] { "No", "1", "Si", "No" }, regole[1].Skip(4).ToArray());
                Assert.Contains(regole, r => r.Take(4).SequenceEqual(new[] { "2", "C", "Bilancio.ImportoSaldoFinale", "Bilancio 2023" }));
                // FieldRules row 1 joins the field's label and tag with the column picked in the
                // dialog, B, and the value typed there.
                Assert.Equal(new[] { "Saldo finale", "Bilancio.ImportoSaldoFinale", "B", "1", "=", "Cassa contanti", "", "", "" }, Aiuto.Leggi(Excel, "FieldRules")[1]);

                frm = Apri("m");
                tab = Aiuto.Mostra(frm, "Bilancio");
                Assert.Equal("A", Campo(frm, "20").Text);
                Assert.Equal("C", Campo(frm, "32").Text);
                Assert.True(Aiuto.Ctrl<CheckBox>(tab, "chkSplitCodiceConto").Checked);
                Assert.False(Aiuto.Ctrl<CheckBox>(tab, "chkInversioneSegnoDareAvere").Checked);
                // The rule button's Tag ends in |presente while a rule exists for the field. The
                // next test shows it turning to |assente.
                Assert.EndsWith("|presente", Aiuto.Ctrl<Button>(tab, "btnregola32").Tag.ToString());
                Assert.True(Aiuto.Ctrl<Button>(tab, "btnregola32").Visible);

                // Picking another sheet rebinds the grid to that sheet's DataTable and sets the
                // origin label to its name.
                Aiuto.Ctrl<ComboBox>(tab, "cmbSelFoglioBilancio").Text = "Note";
                Assert.Equal("Note", ((DataTable)Aiuto.Griglia(frm).DataSource).TableName);
                Assert.Equal("Note", Aiuto.Campo<Label>(frm, "lblStrutturaOrigine").Text);
                frm.Dispose();

                frm = Apri("v");
                Assert.Equal("C", Campo(frm, "32").Text);
                Aiuto.VerificaSolaLettura(frm);
                Assert.False(Aiuto.Ctrl<Button>(Aiuto.Mostra(frm, "Bilancio"), "btnsalvabilancio").Visible);
                // A rule saved in the dialog in view mode is not written: leaving neither asks nor saves.
                byte[] letto = File.ReadAllBytes(Excel);
                // The bytes read before this click are compared after exit, and the message count
                // stays at the two from the earlier saves.
                Aiuto.Chiama(frm, "btnRegola_Click", Aiuto.Ctrl<Button>(Aiuto.Tab(frm, "Bilancio"), "btnregola32"), EventArgs.Empty);
                Aiuto.Chiama(frm, "toolStripBtnEsci_Click", null, EventArgs.Empty);
                Assert.Equal(2, dialoghi.Messaggi.Count);
                Assert.Equal(letto, File.ReadAllBytes(Excel));
            }
        }

        [Fact]
        public void RegolaToltaDallUndicesimoCampoNeSpegneIlBottone()
        {
            // Eight more fields on row 3 give the eleventh field, index 10, the name "310".
            File.AppendAllLines(Path.Combine(_sCartella, "struttura_bilancio.txt"), Enumerable.Range(2, 8).Select(k => (k + 3) + ";BI;1;;;Bilancio.Campo" + k + ";;Bilancio;Campo " + k + ";testo;1-300" + k + ";;;Campo " + k));
            Action<Form> regola = f =>
            {
                Aiuto.Campo<ComboBox>(f, "cmbColonnaRegola").SelectedIndex = 1;
                Aiuto.Campo<TextBox>(f, "txtValore1").Text = "Cassa contanti";
                Aiuto.Chiama(f, "btnSalva_Click", null, EventArgs.Empty);
            };
            using (new Dialoghi(null, regola))
            {
                FrmMain frm = Apri("n");
                Aiuto.Mostra(frm, "Bilancio");
                // Column 1 goes onto the field with the three-digit suffix 310, and its buttons
                // are found by that same suffix.
                Aiuto.Trascina(frm, 1, Campo(frm, "310"));
                Button btnRegola = Aiuto.Ctrl<Button>(Aiuto.Tab(frm, "Bilancio"), "btnregola310");
                Aiuto.Chiama(frm, "btnRegola_Click", btnRegola, EventArgs.Empty);
                Assert.Equal("Bilancio.Campo9|presente", btnRegola.Tag);
                // Removing the mapping with the field's own button also turns the rule Tag from
                // |presente to |assente.
                Aiuto.Chiama(frm, "btnCampoStruttura_Click", Aiuto.Ctrl<Button>(Aiuto.Tab(frm, "Bilancio"), "btncampostruttura310"), EventArgs.Empty);
                Assert.Equal("Bilancio.Campo9|assente", btnRegola.Tag);
                frm.Dispose();
            }
        }

        [Fact]
        public void BilancioSenzaSaldoFinaleNonSalva()
        {
            using (Dialoghi dialoghi = new Dialoghi())
            {
                FrmMain frm = Apri("n");
                // Only field 21 is mapped, leaving field 32 out. The save then shows a single
                // message and writes no Rules sheet, so Leggi gives null.
                Aiuto.Trascina(frm, 1, Campo(frm, "21"));
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.Contains("Occorre mappare l'Importo saldo finale.", dialoghi.Messaggi.Single());
                Assert.Null(Aiuto.Leggi(Excel, "Rules"));
                frm.Dispose();
            }
        }
    }
}
