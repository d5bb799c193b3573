/*
 * Event handlers of the main form that pick the workbook sheets for invoice data and customer
 * data, choose between sales and purchase invoices, and map Excel columns onto mapping grids by
 * drag and drop. One selection handler serves several combo boxes and branches on each combo's Tag
 * text. It loads a sheet into dataSetExcel the first time it is chosen, shows it in
 * dataGridViewExcel and writes "prefix|sheet" into tab Tags. Choosing sales or purchases removes
 * the supplier or customer tabs and keeps them in fields, so they can be put back at positions 1
 * and 2 later. A right-click on a mapped cell remembers its grid in _TmpGridSelezionata, and
 * mnuEliminaMappatura_Click uses that grid to clear the mapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using VelveDex;
using System.Xml.Linq;
using NPOI.Util;

namespace Mapper
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Shared by the sheet and invoice-type combo boxes. The sender must be a ComboBox placed
        /// directly on a TabPage whose Tag is not null, and the clienti branch also needs that Tag
        /// to have at least two '|' parts. Any exception is caught and logged at the end, so a
        /// failure part-way leaves the tabs and grid as far as they got.
        /// </summary>
        private void cmbTipoFattura_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The combo's parent is cast to TabPage; with any other parent the cast throws and
                // the handler only logs the error.
                TabPage TP = (TabPage)((System.Windows.Forms.ComboBox)sender).Parent;
                // The tab Tag holds "prefix|sheet": for "X|Foglio1", sTmp[0] is "X" and sTmp[1] is
                // "Foglio1".
                string[] sTmp = TP.Tag.ToString().Split('|');
                // The branch is picked from the combo's Tag, compared in lower case; CompareTo
                // returning 0 means the strings are equal.
                if (((System.Windows.Forms.ComboBox)sender).Tag.ToString().ToLower().CompareTo("selezione foglio dati fatture") == 0)
                {
                    // All'inizio il DataGrid non è selezionato
                    dataGridViewExcel.DataSource = dataSetExcel.Tables[((System.Windows.Forms.ComboBox)sender).Text];
                    // Each sheet is read from the workbook only the first time it is chosen, then
                    // the table already in dataSetExcel is reused. This relies on the new table
                    // being named after the sheet, otherwise the lookup just below stays null.
                    if (dataGridViewExcel.DataSource == null)
                    {
                        DataTable dt = new System.Data.DataTable();
                        // The sheet is read from the file at _sPathFileExcel using the already
                        // open workbook _wb.
                        dt = Function.LeggiFoglioExcelDatiFatture(_sPathFileExcel, ((System.Windows.Forms.ComboBox)sender).Text, _wb);
                        dataSetExcel.Tables.Add(dt);
                        dataGridViewExcel.DataSource = dataSetExcel.Tables[((System.Windows.Forms.ComboBox)sender).Text];
                    }
                    dataGridViewExcel.Refresh();
                    // Stored in lower case so it can be compared with _sNomeFoglioDatiClienti,
                    // which is also lowercased, further down.
                    _sNomeFoglioDatiFatture = ((System.Windows.Forms.ComboBox)sender).Text.ToLower();
                    lblStrutturaOrigine.Text = ((System.Windows.Forms.ComboBox)sender).Text;

                    // Every tab except the two data tabs for customers and suppliers gets the same
                    // Tag: the prefix of the combo's own tab plus the chosen sheet, e.g.
                    // "X|Foglio2".
                    foreach (TabPage Tp in tabCtrlStruttura.TabPages)
                    {
                        // Eccezioni(se ci sono)
                        if (Tp.Name.ToLower().CompareTo("dati fornitori") == 0 ||
                            Tp.Name.ToLower().CompareTo("dati clienti") == 0) continue;

                        Tp.Tag = sTmp[0] + "|" + ((System.Windows.Forms.ComboBox)sender).Text;
                    }
                }
                else if (((System.Windows.Forms.ComboBox)sender).Tag.ToString().ToLower().CompareTo("selezione foglio dati clienti") == 0)
                {
                    // All'inizio il DataGrid non è selezionato
                    dataGridViewExcel.DataSource = dataSetExcel.Tables[((System.Windows.Forms.ComboBox)sender).Text];
                    // Same lazy loading as the invoice branch: the sheet is read with the same
                    // reader only when no table of that name is in dataSetExcel yet.
                    if (dataGridViewExcel.DataSource == null)
                    {
                        DataTable dt = new System.Data.DataTable();
                        dt = Function.LeggiFoglioExcelDatiFatture(_sPathFileExcel, ((System.Windows.Forms.ComboBox)sender).Text, _wb);
                        dataSetExcel.Tables.Add(dt);
                        dataGridViewExcel.DataSource = dataSetExcel.Tables[((System.Windows.Forms.ComboBox)sender).Text];
                    }
                    dataGridViewExcel.Refresh();
                    _sNomeFoglioDatiClienti = ((System.Windows.Forms.ComboBox)sender).Text.ToLower();
                    // Only the combo's own tab is retagged, and only when the stored sheet
                    // differs; both names are lowercased, so a change in case alone does not
                    // count.
                    if (!sTmp[1].ToLower().Equals(_sNomeFoglioDatiClienti))
                    {
                        TP.Tag = sTmp[0] + "|" + ((System.Windows.Forms.ComboBox)sender).Text;
                    }
                    lblStrutturaOrigine.Text = ((System.Windows.Forms.ComboBox)sender).Text;
                }
                else if (((System.Windows.Forms.ComboBox)sender).Tag.ToString().ToLower().CompareTo("selezione tipo fattura") == 0)
                {
                    // Any text other than "vendite" is treated as purchases.
                    if (((System.Windows.Forms.ComboBox)sender).Text.ToLower().CompareTo("vendite") == 0)
                    {
                        _sTipoFattura = "vendite";
                        // Rimozione di tab non necessaria
                        foreach (TabPage Tp in tabCtrlStruttura.TabPages)
                        {
                            if (Tp.Name.ToLower().CompareTo("dati fornitori") == 0)
                            {
                                // The removed page is kept in a field so the purchases branch can
                                // insert it again.
                                _TabPageDatiFornitore = Tp;
                                tabCtrlStruttura.TabPages.Remove(Tp);
                            }
                            if (Tp.Name.ToLower().CompareTo("associazione fornitori") == 0)
                            {
                                _TabPageAssociazioneFornitore = Tp;
                                tabCtrlStruttura.TabPages.Remove(Tp);
                            }
                        }
                        // Pages removed by an earlier purchases choice go back at indexes 1 and 2,
                        // just after the first tab; on the first choice the fields are still null
                        // and nothing is inserted.
                        if (_TabPageDatiCliente != null)
                        {
                            tabCtrlStruttura.TabPages.Insert(1, _TabPageDatiCliente);
                        }
                        if (_TabPageAssociazioneCliente != null)
                        {
                            tabCtrlStruttura.TabPages.Insert(2, _TabPageAssociazioneCliente);
                        }
                    }
                    else
                    {
                        // Mirror of the sales branch: customer pages are removed and stored, and
                        // stored supplier pages return at 1 and 2.
                        _sTipoFattura = "acquisti";
                        // Rimozione di tab non necessaria
                        foreach (TabPage Tp in tabCtrlStruttura.TabPages)
                        {
                            if (Tp.Name.ToLower().CompareTo("dati clienti") == 0)
                            {
                                _TabPageDatiCliente = Tp;
                                tabCtrlStruttura.TabPages.Remove(Tp);

                            }
                            if (Tp.Name.ToLower().CompareTo("associazione clienti") == 0)
                            {
                                _TabPageAssociazioneCliente = Tp;
                                tabCtrlStruttura.TabPages.Remove(Tp);
                            }
                        }
                        if (_TabPageDatiFornitore != null)
                        {
                            tabCtrlStruttura.TabPages.Insert(1, _TabPageDatiFornitore);
                        }
                        if (_TabPageAssociazioneFornitore != null)
                        {
                            tabCtrlStruttura.TabPages.Insert(2, _TabPageAssociazioneFornitore);
                        }
                    }
                }
                // Con AGGIUNTA "Bilancio - Tipo Fattura acquisti" (cambio foglio non modifica gli schemi delle tab successive)
                if (_sNomeFoglioDatiClienti != null)
                {
                    // A single row in _dtSheetName, or the same sheet for customers and invoices,
                    // means no separate association step is needed, so both association tabs are
                    // removed and kept. Contains matches any page name that includes the text.
                    if (_dtSheetName.Rows.Count == 1 || _sNomeFoglioDatiClienti.Equals(_sNomeFoglioDatiFatture))
                    {
                        // Rimozione di tab non necessaria - Foglio per i dati dei clienti/fornitori
                        foreach (TabPage Tp in tabCtrlStruttura.TabPages)
                        {
                            if (Tp.Name.ToLower().Contains("associazione clienti"))
                            {
                                _TabPageAssociazioneCliente = Tp;
                                tabCtrlStruttura.TabPages.Remove(Tp);
                            }
                            if (Tp.Name.ToLower().Contains("associazione fornitori"))
                            {
                                _TabPageAssociazioneFornitore = Tp;
                                tabCtrlStruttura.TabPages.Remove(Tp);
                            }
                        }

                        // FORSE FORZATURA!
                        if (_bFattureSuPiuRighe && _sNomeFoglioDatiClienti.Equals(_sNomeFoglioDatiFatture))
                        {
                            // When invoices span several rows and customer data share the invoice
                            // sheet, the first/last row selector and its label on the combo's own
                            // tab become visible; both are found by their Tag text.
                            foreach (Control Ctrl in TP.Controls)
                            {
                                if (Ctrl is ComboBox && ((System.Windows.Forms.ComboBox)Ctrl).Tag != null)
                                {
                                    if (((System.Windows.Forms.ComboBox)Ctrl).Tag.ToString().ToLower().CompareTo("selezione primo ultimo rigo") == 0)
                                    {
                                        ((System.Windows.Forms.ComboBox)Ctrl).Visible = true;
                                    }
                                }
                                if (Ctrl is Label && ((System.Windows.Forms.Label)Ctrl).Tag != null)
                                {
                                    if (((System.Windows.Forms.Label)Ctrl).Tag.ToString().ToLower().CompareTo("selprimoultimorigo") == 0)
                                    {
                                        ((System.Windows.Forms.Label)Ctrl).Visible = true;
                                    }
                                }
                            }
                        }
                    }
                    else if (!_sNomeFoglioDatiClienti.Equals(_sNomeFoglioDatiFatture))
                    {
                        // Ricostruzione dei tab
                        if (_sTipoFattura != null)
                        {
                            // ContainsKey looks up by page Name, so the stored page is inserted
                            // only once; index 2 puts it after the data tab at index 1.
                            if (_sTipoFattura.Equals("vendite") && _TabPageAssociazioneCliente != null
                                && !tabCtrlStruttura.TabPages.ContainsKey("Associazione clienti"))
                            {
                                // Layout is suspended around the insertion and the control
                                // repainted afterwards.
                                tabCtrlStruttura.SuspendLayout();
                                tabCtrlStruttura.TabPages.Insert(2, _TabPageAssociazioneCliente);
                                tabCtrlStruttura.ResumeLayout();
                                tabCtrlStruttura.Refresh();
                            }
                            if (_sTipoFattura.Equals("acquisti") && _TabPageAssociazioneFornitore != null
                                && !tabCtrlStruttura.TabPages.ContainsKey("Associazione fornitori"))
                            {
                                tabCtrlStruttura.SuspendLayout();
                                tabCtrlStruttura.TabPages.Insert(2, _TabPageAssociazioneFornitore);
                                tabCtrlStruttura.ResumeLayout();
                                tabCtrlStruttura.Refresh();
                            }
                        }
                        // FORSE FORZATURA!
                        if (_bFattureSuPiuRighe)
                        {
                            // Reverses the earlier step: the row selector and its label are hidden
                            // on this tab, found by the same Tag texts.
                            foreach (Control Ctrl in TP.Controls)
                            {
                                if (Ctrl is ComboBox && ((System.Windows.Forms.ComboBox)Ctrl).Tag != null)
                                {
                                    if (((System.Windows.Forms.ComboBox)Ctrl).Tag.ToString().ToLower().CompareTo("selezione primo ultimo rigo") == 0)
                                    {
                                        ((System.Windows.Forms.ComboBox)Ctrl).Visible = false;
                                    }
                                }
                                if (Ctrl is Label && ((System.Windows.Forms.Label)Ctrl).Tag != null)
                                {
                                    if (((System.Windows.Forms.Label)Ctrl).Tag.ToString().ToLower().CompareTo("selprimoultimorigo") == 0)
                                    {
                                        ((System.Windows.Forms.Label)Ctrl).Visible = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // Processes pending window messages before the handler returns, so the tab changes
                // are handled at once.
                Application.DoEvents();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                // Errors are not rethrown; the handler name and the full exception text go to the
                // log.
                _Registratore.Write(string.Format("cmbTipoFattura_SelectedIndexChanged " + ex.ToString()));
            }
        }


        /// <summary>
        /// Handler with an empty body; the event has no effect here.
        /// </summary>
        private void FrmMain_Activated(System.Object sender, System.EventArgs e)
        {

        }

        private void FrmMain_Shown(System.Object sender, System.EventArgs e)
        {

        }

        private void toolStrip1_ItemClicked(System.Object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
        {

        }

        private void dataGridViewExcel_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void button1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {

        }

        private void tmpDataGrid_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Handles a drop onto a mapping grid. The dragged data must be a string "column|value",
        /// and the grid's Parent name must be a table in dataSetExcel.
        /// </summary>
        private void tmpDataGrid_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // GetData returns null when the drag carries no string, and that case returns at once
            // just below.
            string str = e.Data.GetData(typeof(string)) as string;
            // Only the "column|value" text of a grid column is taken; a file or other text is not.
            if (str == null || str.IndexOf('|') < 0) return;
            // strpar[0] is the Excel column name and strpar[1] its value; any further '|' parts
            // are ignored.
            string[] strpar = str.Split('|');
            // DragEventArgs coordinates are screen coordinates, so they are turned into grid
            // coordinates before the hit test.
            Point point = ((System.Windows.Forms.DataGridView)sender).PointToClient(new Point(e.X, e.Y));
            System.Windows.Forms.DataGridView.HitTestInfo hitTestInfo = ((System.Windows.Forms.DataGridView)sender).HitTest(point.X, point.Y);
            // An index of -1 means the drop fell on a header or an empty area, and nothing
            // happens.
            if (hitTestInfo.ColumnIndex != -1
                && hitTestInfo.RowIndex != -1)
            {
                // Only the second-to-last column, the mapping column, is accepted, and not row 0:
                // in a 4-column grid only column 2 from row 1 down.
                if (hitTestInfo.ColumnIndex != ((System.Windows.Forms.DataGridView)sender).ColumnCount - 2
                    || hitTestInfo.RowIndex == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Trascinare su una cella della colonna MAPPATURA.", "Mapper",
                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                else
                {
                    ((System.Windows.Forms.DataGridView)sender)[hitTestInfo.ColumnIndex, hitTestInfo.RowIndex].Value = strpar[0];
                    ((System.Windows.Forms.DataGridView)sender)[hitTestInfo.ColumnIndex, hitTestInfo.RowIndex].Tag = strpar[1];
                    // The value is written to the next column, the last one, of the matching row
                    // in the table named after the grid's parent. Grid and table indexes must
                    // therefore match row for row and column for column.
                    dataSetExcel.Tables[((System.Windows.Forms.DataGridView)sender).Parent.Name].Rows[hitTestInfo.RowIndex][hitTestInfo.ColumnIndex + 1] = strpar[1];
                    ((System.Windows.Forms.DataGridView)sender).Rows[hitTestInfo.RowIndex].DefaultCellStyle.BackColor = System.Drawing.Color.LightGreen;
                    // The bound uses Rows[0], so dataGridViewExcel must have at least one row. The
                    // first Excel column whose name matches is coloured light blue.
                    for (int i = 0; i < dataGridViewExcel.Rows[0].Cells.Count; i++)
                    {
                        if (dataGridViewExcel.Columns[i].Name.ToString().CompareTo(strpar[0]) == 0)
                        {
                            dataGridViewExcel.Columns[i].DefaultCellStyle.BackColor = System.Drawing.Color.LightBlue;
                            break;
                        }
                    }
                    // _bModificato marks that the mapping has changes; the log records each
                    // change.
                    _bModificato = true;
                    _Registratore.Write("Modificato impostazione mappa 770");
                }
            }
        }

        private void tmpDataGrid_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Every drag is accepted as a copy; the content is checked only on drop.
            e.Effect = DragDropEffects.Copy;
        }

        private void tmpDataGrid_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Windows.Forms.DataGridView.HitTestInfo hitTestInfo = tmpDataGrid.HitTest(e.X, e.Y);
        }

        /// <summary>
        /// A right-click on a filled mapping cell opens a menu to delete that mapping. This does
        /// not happen in mode "V", and requires _sTipoOperazione not to be null.
        /// </summary>
        private void tmpDataGrid_CellMouseDown(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
            // In view mode "V" no mapping can be deleted, so no menu is offered.
            if (e.ColumnIndex != -1 && e.RowIndex != -1 && _sTipoOperazione.ToUpper().CompareTo("V") != 0)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    if (e.ColumnIndex == (sender as DataGridView).ColumnCount - 2)
                    {
                        // A mapping cell holding an empty string has nothing to delete, so no menu
                        // is shown.
                        if ((sender as DataGridView).Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString().Equals(""))
                            return;

                        // The clicked cell is made current and selected because the delete handler
                        // works on SelectedRows[0]. Selecting the cell fills SelectedRows only
                        // when the grid selects whole rows.
                        System.Windows.Forms.DataGridViewCell CellSelezionata = (sender as DataGridView)[e.ColumnIndex, e.RowIndex];

                        //Select the clicked cell, for instance.
                        if (!CellSelezionata.Selected)
                        {
                            CellSelezionata.DataGridView.ClearSelection();
                            CellSelezionata.DataGridView.CurrentCell = CellSelezionata;
                            CellSelezionata.Selected = true;
                        }
                        // A new context menu is built on every right-click and attached to the
                        // row, in place of the old one, which is disposed. The grid clicked is
                        // remembered for mnuEliminaMappatura_Click.
                        if ((sender as DataGridView).Rows[e.RowIndex].ContextMenuStrip != null)
                            (sender as DataGridView).Rows[e.RowIndex].ContextMenuStrip.Dispose();
                        System.Windows.Forms.ContextMenuStrip mnuStrip = new System.Windows.Forms.ContextMenuStrip();
                        (sender as DataGridView).Rows[e.RowIndex].ContextMenuStrip = mnuStrip;
                        // The menu item uses the first image of imgList as its icon.
                        mnuStrip.Items.Add("&Elimina Mappatura", imgList.Images[0], new EventHandler(mnuEliminaMappatura_Click));
                        // The menu opens at the mouse pointer, converted to grid coordinates.
                        mnuStrip.Show((DataGridView)sender, ((DataGridView)sender).PointToClient(Cursor.Position));
                        _TmpGridSelezionata = (DataGridView)sender;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the mapping on the selected row of the grid last right-clicked. It empties the
        /// last two columns and turns the row white. It then resets the colour of the mapped Excel
        /// column.
        /// </summary>
        void mnuEliminaMappatura_Click(Object sender, EventArgs e)
        {
            // The mapped column name is read before the cell is cleared, because it is needed
            // afterwards to find the Excel column to recolour.
            string sCampoOrigine = _TmpGridSelezionata.Rows[_TmpGridSelezionata.SelectedRows[0].Index].Cells[_TmpGridSelezionata.ColumnCount - 2].Value.ToString();
            _TmpGridSelezionata.Rows[_TmpGridSelezionata.SelectedRows[0].Index].Cells[_TmpGridSelezionata.ColumnCount - 2].Value = "";
            _TmpGridSelezionata.Rows[_TmpGridSelezionata.SelectedRows[0].Index].Cells[_TmpGridSelezionata.ColumnCount - 1].Value = "";
            _TmpGridSelezionata.Rows[_TmpGridSelezionata.SelectedRows[0].Index].DefaultCellStyle.BackColor = System.Drawing.Color.White;
            _bModificato = true;
            // The Excel column is looked up by the mapped name; the sheet shown now may lack it.
            if (dataGridViewExcel.Columns[sCampoOrigine] != null)
                dataGridViewExcel.Columns[sCampoOrigine].DefaultCellStyle.BackColor = System.Drawing.Color.White;
        }
    }
}
