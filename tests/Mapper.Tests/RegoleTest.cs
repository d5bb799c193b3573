/*
 * Runs FrmMain end to end over a sample workbook and structure file, checking that a field rule
 * can be created, saved to the FieldRules sheet, read back and deleted. The regola callback
 * handles every rule form in one of two ways, depending on whether btnElimina is visible. It
 * either fills in and saves a new rule, or records the values shown and deletes the rule. The
 * first session maps columns and adds the rule, then exits to save. The second session reopens the
 * same workbook, deletes the rules and checks that only the header row is left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Mapper.Tests
{
    public class RegoleTest
    {
        [Fact]
        public void RegolaNuovaSalvataRilettaEdEliminata()
        {
            string sCartella = Aiuto.Cartella();
            string sExcel = Aiuto.Esempio(sCartella, "fatture.xlsx");
            string sStruttura = Aiuto.Esempio(sCartella, "struttura_fattura.txt");
            // Set only on the delete path, to the group title, column, first condition and first
            // value that the form shows.
            string[] letta = null;
            Action<Form> regola = f =>
            {
                // A visible delete button means the form opened on a rule that already exists.
                if (Aiuto.Campo<Button>(f, "btnElimina").Visible)
                {
                    letta = new[] { Aiuto.Campo<GroupBox>(f, "grpRegola").Text, Aiuto.Campo<ComboBox>(f, "cmbColonnaRegola").Text, Aiuto.Campo<ComboBox>(f, "cmbCondizione1").Text, Aiuto.Campo<TextBox>(f, "txtValore1").Text };
                    Aiuto.Chiama(f, "btnElimina_Click", null, EventArgs.Empty);
                    return;
                }
                // Index 6 is the column later saved as "Aliquota IVA", with index 6, in the
                // FieldRules row.
                Aiuto.Campo<ComboBox>(f, "cmbColonnaRegola").SelectedIndex = 6;
                Aiuto.Campo<ComboBox>(f, "cmbCondizione1").Text = ">";
                Aiuto.Campo<TextBox>(f, "txtValore1").Text = "10";
                Aiuto.Chiama(f, "btnSalva_Click", null, EventArgs.Empty);
            };
            // Every message and form in both sessions goes through dialoghi, which is given a
            // callback answering Yes, so the exits and the delete confirmation go ahead.
            using (Dialoghi dialoghi = new Dialoghi(m => DialogResult.Yes, regola))
            {
                FrmMain frm = Aiuto.Apri(sExcel, sStruttura, "n", "fattura");
                TabPage parametri = Aiuto.Mostra(frm, "Parametri");
                Aiuto.Ctrl<CheckBox>(parametri, "chkFattureMultirigo").Checked = true;
                foreach (int[] campo in new[] { new[] { 2, 0 }, new[] { 3, 1 } })
                    Aiuto.Trascina(frm, campo[0], Aiuto.Ctrl<TextBox>(Aiuto.Tab(frm, "Dati Fornitori"), "txtcampostruttura1" + campo[1]));
                foreach (int[] campo in new[] { new[] { 0, 0 }, new[] { 1, 1 }, new[] { 7, 2 } })
                    Aiuto.Trascina(frm, campo[0], Aiuto.Ctrl<TextBox>(Aiuto.Tab(frm, "Testata"), "txtcampostruttura1" + campo[1]));
                TabPage corpo = Aiuto.Mostra(frm, "Corpo");
                // Once columns are on the body fields, btnregola11 shows, and its tag suffix
                // "|assente" marks a field with no rule yet.
                Aiuto.Trascina(frm, 6, Aiuto.Ctrl<TextBox>(corpo, "txtcampostruttura12"));
                Aiuto.Trascina(frm, 5, Aiuto.Ctrl<TextBox>(corpo, "txtcampostruttura11"));
                Button btnRegola = Aiuto.Ctrl<Button>(corpo, "btnregola11");
                Assert.True(btnRegola.Visible);
                Assert.EndsWith("|assente", btnRegola.Tag.ToString());

                // Saving through the callback turns the tag into the field's full tag plus
                // "|presente" and sets the static forced-save flag.
                Aiuto.Chiama(frm, "btnRegola_Click", btnRegola, EventArgs.Empty);
                Assert.Equal("FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.PrezzoTotale|presente", btnRegola.Tag);
                Assert.True(FrmMain._bForzaSalvataggio);
                // The supplier panel's rule lists the sheet chosen on that panel, here the invoice sheet.
                Aiuto.Chiama(frm, "btnRegola_Click", Aiuto.Ctrl<Button>(Aiuto.Mostra(frm, "Dati Fornitori"), "btnregola10"), EventArgs.Empty);

                Aiuto.Chiama(frm, "toolStripBtnEsci_Click", null, EventArgs.Empty);
                // The only message on exit is the save confirmation.
                Assert.Equal(new[] { "Salvataggio terminato." }, dialoghi.Messaggi);
                List<string[]> regole = Aiuto.Leggi(sExcel, "FieldRules");
                Assert.Equal(new[] { "Nome Campo", "Tag", "Colonna Regola", "Indice Colonna Regola", "Condizione1", "Valore1", "Operatore Logico", "Condizione2", "Valore2" }, regole[0]);
                // The logical operator and the second condition stay empty because the callback
                // fills only the first condition.
                Assert.Equal(new[] { "Imponibile", "FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.PrezzoTotale", "Aliquota IVA", "6", ">", "10", "", "", "" }, regole[1]);

                frm = Aiuto.Apri(sExcel, sStruttura, "m", "fattura");
                Aiuto.Chiama(frm, "btnRegola_Click", Aiuto.Ctrl<Button>(Aiuto.Mostra(frm, "Dati Fornitori"), "btnregola10"), EventArgs.Empty);
                // The supplier rule form opened with delete visible, so the callback read its
                // values and then deleted that rule.
                Assert.Equal(new[] { "Partita IVA fornitore", "Aliquota IVA", ">", "10" }, letta);
                btnRegola = Aiuto.Ctrl<Button>(Aiuto.Mostra(frm, "Corpo"), "btnregola11");
                Assert.True(btnRegola.Visible);
                Assert.EndsWith("|presente", btnRegola.Tag.ToString());
                Aiuto.Chiama(frm, "btnRegola_Click", btnRegola, EventArgs.Empty);
                Assert.Equal(new[] { "Imponibile", "Aliquota IVA", ">", "10" }, letta);
                // Deleting the body rule asks for confirmation, and that prompt is the last
                // message.
                Assert.Equal("Vuoi eliminare la regola ?", dialoghi.Messaggi.Last());
                Assert.EndsWith("|assente", btnRegola.Tag.ToString());

                Aiuto.Chiama(frm, "toolStripBtnEsci_Click", null, EventArgs.Empty);
                // After both deletions and the save on exit, FieldRules keeps just its header row.
                Assert.Single(Aiuto.Leggi(sExcel, "FieldRules"));
            }
        }
    }
}
