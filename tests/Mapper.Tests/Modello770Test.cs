/*
 * Tests the 770 map, which takes two workbooks: modello770.xlsx holds the data, and quadri770.xlsx
 * holds one sheet per quadro, passed where the other kinds pass a structure file. Each quadro
 * becomes a tab with its own grid. A mapping is a source column dropped on a row of that grid and
 * written in its column 9. Saving writes the mapped quadro sheets and a Rules sheet into the data
 * workbook, and the tests check that the quadri workbook gets no Rules sheet. Reopening with "m"
 * or "v" shows only the quadri that have mappings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Mapper.Tests
{
    public class Modello770Test
    {
        readonly string _sCartella = Aiuto.Cartella();
        string Dati { get { return Path.Combine(_sCartella, "modello770.xlsx"); } }
        string Quadri { get { return Path.Combine(_sCartella, "quadri770.xlsx"); } }

        public Modello770Test()
        {
            Aiuto.Esempio(_sCartella, "modello770.xlsx");
            Aiuto.Esempio(_sCartella, "quadri770.xlsx");
        }

        /// <summary>
        /// Shows the quadro's tab and returns the grid named DataGridView plus the tab name, for
        /// example DataGridViewQuadro SY.
        /// </summary>
        static DataGridView Quadro(FrmMain frm, string sQuadro)
        {
            return Aiuto.Ctrl<DataGridView>(Aiuto.Mostra(frm, sQuadro), "DataGridView" + sQuadro);
        }

        [Fact]
        public void MappaturaQuadriNuovaModificataEVisualizzata()
        {
            using (Dialoghi dialoghi = new Dialoghi(m => DialogResult.Yes))
            {
                FrmMain frm = Aiuto.Apri(Dati, Quadri, "n", "modello770");
                // _wbModello770 is a static on FrmMain, expected to be set once a new map is
                // opened.
                Assert.NotNull(FrmMain._wbModello770);
                string[] tabs = Aiuto.Campo<TabControl>(frm, "tabCtrlStruttura").TabPages.Cast<TabPage>().Select(t => t.Name).ToArray();
                Assert.Equal(new[] { "Parametri", "Quadro SY", "Quadro ST" }, tabs);

                DataGridView sy = Quadro(frm, "Quadro SY");
                Assert.Equal("MAPPATURA", sy[9, 0].Value);
                // This overload drops a column on a grid row. Column 0 on row 1 shows A and turns
                // the row light green, and the source column turns light blue.
                Aiuto.Trascina(frm, 0, sy, 1);
                Aiuto.Trascina(frm, 1, sy, 2);
                Assert.Equal("A", sy[9, 1].Value);
                Assert.Equal(Color.LightGreen, sy.Rows[1].DefaultCellStyle.BackColor);
                Assert.Equal(Color.LightBlue, Aiuto.Griglia(frm).Columns[0].DefaultCellStyle.BackColor);

                Aiuto.Trascina(frm, 2, sy, 0);
                // Row 0 holds the MAPPATURA heading, so dropping there is refused with a message.
                Assert.Equal("Trascinare su una cella della colonna MAPPATURA.", dialoghi.Messaggi.Single());
                // A longer ".new" left from an earlier save must be replaced whole, not overwritten.
                File.WriteAllBytes(Dati + ".new", new byte[1 << 20]);
                Aiuto.Chiama(frm, "toolStripBtnSalva_Click", null, EventArgs.Empty);
                Assert.Equal("Salvataggio terminato.", dialoghi.Messaggi.Last());
                frm.Dispose();

                Assert.Equal("salvato", File.ReadAllText(Path.Combine(_sCartella, "modello770.txt")).Trim());
                Assert.False(File.Exists(Dati + ".new"));
                Aiuto.VerificaZip(Dati);
                List<string[]> quadro = Aiuto.Leggi(Dati, "Quadro SY");
                Assert.Equal(new[] { "MAPPATURA", "" }, quadro[0].Skip(9).ToArray());
                // Columns 9 and 10 of the saved quadro hold the letter and the source column
                // index: A with 0, B with 1.
                Assert.Equal(new[] { "A", "0" }, quadro[1].Skip(9).ToArray());
                Assert.Equal(new[] { "B", "1" }, quadro[2].Skip(9).ToArray());
                // Quadro ST had no mapping and gets no sheet. From column 3, Rules row 1 holds
                // compensi, No and 0.
                Assert.Null(Aiuto.Leggi(Dati, "Quadro ST"));
                Assert.Equal(new[] { "compensi", "No", "0" }, Aiuto.Leggi(Dati, "Rules")[1].Skip(3).Take(3).ToArray());
                Assert.Null(Aiuto.Leggi(Quadri, "Rules"));

                foreach (string sOperazione in new[] { "m", "v" })
                {
                    frm = Aiuto.Apri(Dati, Quadri, sOperazione, "modello770");
                    tabs = Aiuto.Campo<TabControl>(frm, "tabCtrlStruttura").TabPages.Cast<TabPage>().Select(t => t.Name).ToArray();
                    // Reopening lists only Quadro SY, the one quadro saved with mappings.
                    Assert.Equal(new[] { "Parametri", "Quadro SY" }, tabs);
                    sy = Quadro(frm, "Quadro SY");
                    Assert.Equal("A", sy[9, 1].Value);
                    Assert.Equal(Color.LightGreen, sy.Rows[1].DefaultCellStyle.BackColor);
                    Assert.Equal("Compensi", Aiuto.Ctrl<ComboBox>(Aiuto.Tab(frm, "Parametri"), "cmbSelFoglioModello770").Text);
                    // Only "m" enables the grid and shows the save button.
                    Assert.Equal(sOperazione == "m", Aiuto.Griglia(frm).Enabled);
                    Assert.Equal(sOperazione == "m", Aiuto.Campo<ToolStripButton>(frm, "toolStripBtnSalva").Visible);
                    if (sOperazione == "v")
                    {
                        // View mode offers no "Elimina Mappatura" menu, so nothing can be deleted and saved.
                        Aiuto.Chiama(frm, "tmpDataGrid_CellMouseDown", sy, new DataGridViewCellMouseEventArgs(9, 1, 2, 2, new MouseEventArgs(MouseButtons.Right, 1, 2, 2, 0)));
                        Assert.Null(sy.Rows[1].ContextMenuStrip);
                    }
                    frm.Dispose();
                }

                // "Elimina Mappatura" alone is a change: leaving asks to save it. The row is mapped
                // from the Quadro SY sheet and deleted with Compensi shown, which has no column I.
                frm = Aiuto.Apri(Dati, Quadri, "m", "modello770");
                ComboBox foglio = Aiuto.Ctrl<ComboBox>(Aiuto.Tab(frm, "Parametri"), "cmbSelFoglioModello770");
                foglio.Text = "Quadro SY";
                sy = Quadro(frm, "Quadro SY");
                Aiuto.Trascina(frm, 8, sy, 2);
                // Column index 8 is I, counting A as 0.
                Assert.Equal("I", sy[9, 2].Value);
                foglio.Text = "Compensi";
                // Row 1 too: a quadro left with no mapping is written again, so the deletion is saved.
                foreach (int nRiga in new[] { 2, 1 })
                {
                    Rectangle cella = sy.GetCellDisplayRectangle(9, nRiga, false);
                    // The right click lands 2 pixels inside the row's mapping cell. The menu it
                    // attaches is closed before the delete handler is called directly.
                    Aiuto.Chiama(frm, "tmpDataGrid_CellMouseDown", sy, new DataGridViewCellMouseEventArgs(9, nRiga, 2, 2, new MouseEventArgs(MouseButtons.Right, 1, cella.X + 2, cella.Y + 2, 0)));
                    sy.Rows[nRiga].ContextMenuStrip.Close();
                    Aiuto.Chiama(frm, "mnuEliminaMappatura_Click", null, EventArgs.Empty);
                }
                Assert.Equal("", sy[9, 2].Value);
                Aiuto.Chiama(frm, "toolStripBtnEsci_Click", null, EventArgs.Empty);
                // Skip(2) drops the drop warning and the first save's message, since the "m" and
                // "v" openings added none. The Yes answer on leaving saves both deletions.
                Assert.Equal(new[] { "Vuoi salvare le modifiche ?", "Salvataggio terminato." }, dialoghi.Messaggi.Skip(2));
                quadro = Aiuto.Leggi(Dati, "Quadro SY");
                Assert.Equal(new[] { "", "" }, quadro[1].Skip(9).ToArray());
                Assert.Equal(new[] { "", "" }, quadro[2].Skip(9).ToArray());
            }
        }

        [Fact]
        public void FormuleERigheVuoteLetteComeNelFoglio()
        {
            // Formulas in the General format keep their decimals; a blank row in a quadro does
            // not hide the rows after it.
            Aiuto.Modifica(Dati, wb => Aiuto.Formula(wb, "Compensi", 1, 3, "20001/2"));
            Aiuto.Modifica(Quadri, wb =>
            {
                // ShiftRows(2, 3, 1) moves rows 2 and 3 down one, leaving row 2 blank. The Nome
                // cell and the 41/2 formula therefore both sit on row 4, which the grid is
                // expected to show as row 4.
                wb.GetSheet("Quadro SY").ShiftRows(2, 3, 1);
                Aiuto.Formula(wb, "Quadro SY", 4, 7, "41/2");
            });
            using (new Dialoghi())
            {
                FrmMain frm = Aiuto.Apri(Dati, Quadri, "n", "modello770");
                // 20001/2 is 10000.5, shown as 10000,5 in column 3, row 1. 41/2 is 20.5, shown as
                // 20,5 in column 7 of the quadro grid.
                Assert.Equal("10000,5", Aiuto.Griglia(frm)[3, 1].Value);
                DataGridView sy = Quadro(frm, "Quadro SY");
                Assert.Equal("Nome", sy[3, 4].Value);
                Assert.Equal("20,5", sy[7, 4].Value);
                frm.Dispose();
            }
        }
    }
}
