/*
 * Builds the tab pages of tabCtrlStruttura at run time, where spreadsheet columns are mapped onto
 * target fields. ConfiguraTabStrutturaModello770 clears the control and rebuilds it. It adds a
 * Parametri page with header and sheet-selection controls, then one page per distinct TabStruttura
 * value, each holding a DataGridView bound to a DataTable that Modello770.AssegnaDataSource loads
 * from one of two workbooks into dataSetExcel. AggiungiTabPageFissi does not clear anything: it
 * inserts an invoice-settings Parametri page and two association pages, for customers and
 * suppliers, among the pages already present. Both methods read sheet names from _dtSheetName,
 * wire the new controls to the form's event handlers and log each step through _Registratore. On
 * an exception they log it and return, keeping the pages built so far.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.XSSF.Util;
using NPOI.SS.Util;
using VelveDex;
using BorderStyle = System.Windows.Forms.BorderStyle;


namespace Mapper
{
    public partial class FrmMain : Form
    {

        /// <summary>
        /// Fields read here must be set before the call: _dtSheetName, _sNomeFoglioDatiModello770,
        /// _sTipoOperazione, _bPrimaRigaIntestazioni, _nNumeroRigheIntestazione and the workbook
        /// _wbModello770 or _wb. The result is tabCtrlStruttura holding Parametri first, then the
        /// structure pages in the order their names first appear in dtStruttura. It also leaves one
        /// new table per structure page in dataSetExcel.
        /// </summary>
        private void ConfiguraTabStrutturaModello770(DataTable dtStruttura)
        {
            try
            {
                _Registratore.Write("---------------------------------------------------------------------------------");
                // A null dtStruttura throws here, before the old pages are touched, and the catch
                // only logs it.
                _Registratore.Write("ConfiguraTabStrutturaModello770 entro righe "+ dtStruttura.Rows.Count.ToString());
                // All pages are removed and disposed first, so each call rebuilds Parametri and
                // the structure tabs from scratch.
                System.Collections.ArrayList tabVecchie = new System.Collections.ArrayList(tabCtrlStruttura.TabPages);
                tabCtrlStruttura.TabPages.Clear();
                // Disposing a page also disposes the child controls it holds, such as the grids
                // built by an earlier call.
                foreach (TabPage tabVecchia in tabVecchie) tabVecchia.Dispose();
                //---------------------------------------------------------
                // TAB DEI PARAMETRI
                //---------------------------------------------------------
                TabPage tabParametri = new TabPage("Parametri");
                tabParametri.Name = "Parametri";
                // The tab Tag is "00|" followed by the first sheet name. With no rows in
                // _dtSheetName, Rows[0] throws here, and the control stays empty because the old
                // pages are already gone.
                tabParametri.Tag = "00|" + _dtSheetName.Rows[0].ItemArray[0];
                tabParametri.Location = new System.Drawing.Point(4, 22);
                tabParametri.Padding = new System.Windows.Forms.Padding(3);
                tabParametri.Size = new System.Drawing.Size(937, 206);
                tabParametri.BorderStyle = BorderStyle.FixedSingle;
                tabParametri.BackColor = SystemColors.Control;
                tabParametri.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPage_Paint);

                // Parametri is inserted at index 0 and selected. Structure pages are appended
                // after it, so it stays first and the later loop reaches it before any grid page.
                tabCtrlStruttura.TabPages.Insert(0, tabParametri);
                tabCtrlStruttura.SelectedIndex = 0;
                _Registratore.Write("\t\t aggiungo il tab " + tabParametri.Name.ToString());
                
                //Controlli fissi Testata
                CheckBox chk = new CheckBox();
                chk.Name = "chkIntestazioneFoglio";
                chk.Text = "Intestazione foglio ";
                chk.Tag = "Presenza intestazione";
                chk.Size = new System.Drawing.Size(155, 20);
                chk.Location = new System.Drawing.Point(6,14);
                // CheckedChanged fires only when Checked actually changes. So the value assigned
                // in the page loop below reaches checkBox1_CheckedChanged only if it is true,
                // since a new box starts unchecked.
                chk.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
                chk.Click += new EventHandler(this.checkBox1_Click);

                tabParametri.Controls.Add(chk);
                _Registratore.Write("\t\t aggiungo la checkbox " + chk.Name + " al tab " + tabParametri.Name.ToString());

                //numero righe intestazione
                TextBox txt = new TextBox();
                txt.Name = "txtNumeroRigheIntestazione";
                txt.BorderStyle = BorderStyle.Fixed3D;
                txt.Size = new System.Drawing.Size(25, 20);
                txt.Location = new System.Drawing.Point(316, 14);
                txt.BackColor = System.Drawing.SystemColors.Window;
                // The row-count box and its label start hidden. Nothing in this method makes them
                // visible.
                txt.Visible = false;
                // The three appends build "facoltativo|numerorigheintestazione|", with an empty
                // last segment. Every text box in this file uses the same pipe-separated shape.
                txt.Tag = "facoltativo";
                txt.Tag += "|numerorigheintestazione";
                txt.Tag += "|";                
                tabParametri.Controls.Add(txt);
                _Registratore.Write("\t\t aggiungo il txt " + txt.Name + " al tab " + tabParametri.Name.ToString());

                Label lbl = new Label();
                lbl.Name = "lblNumeroRigheIntestazione";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Numero righe intestazione";
                lbl.Size = new System.Drawing.Size(155, 16);
                // The label starts at x 161 and is 155 wide, so it ends exactly where its text box
                // begins (161 + 155 = 316).
                lbl.Location = new System.Drawing.Point(161, 14);
                lbl.Visible = false;

                tabParametri.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabParametri.Name.ToString());
                //-----------------------------------------------------------------------            
                lbl = new Label();
                lbl.Name = "lblSelFoglioModello770";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Selezione foglio dati modello770";
                lbl.Size = new System.Drawing.Size(155, 16);
                lbl.Location = new System.Drawing.Point(6, 48);

                tabParametri.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabParametri.Name.ToString());

                //----------------------------------------------------------------------
                //combo seleziona foglio dati
                ComboBox cmb = new ComboBox();
                cmb.Name = "cmbSelFoglioModello770";
                // The items are the first column of each sheet row, in the order of _dtSheetName,
                // so index 0 matches Rows[0] used in the tab Tag.
                foreach (DataRow dr in _dtSheetName.Rows)
                {
                    cmb.Items.Add(dr.ItemArray[0].ToString());
                }
                cmb.AutoCompleteMode = AutoCompleteMode.Suggest;
                // DropDownList limits the user to the listed sheet names and disables free typing.
                cmb.DropDownStyle = ComboBoxStyle.DropDownList;
                cmb.Tag = "selezione foglio dati modello770";
                cmb.Click += new EventHandler(this.cmbFoglioModello770_Click);
                // Both handlers are attached before Text is assigned below. A Text that matches an
                // item can already move the selection and reach
                // cmbFoglioModello770_SelectedIndexChanged during the build.
                cmb.SelectedIndexChanged += new EventHandler(this.cmbFoglioModello770_SelectedIndexChanged);
                cmb.Size = new System.Drawing.Size(150, 23);
                cmb.Location = new System.Drawing.Point(165, 48);
                tabParametri.Controls.Add(cmb);
                _Registratore.Write("\t\t aggiungo la combobox " + cmb.Name + " al tab " + tabParametri.Name.ToString());

                // A remembered sheet name wins, otherwise the first sheet is shown. For sheets
                // "A","B" and a null _sNomeFoglioDatiModello770, the combo shows "A".
                if (_sNomeFoglioDatiModello770 != null)
                {
                    cmb.Text = _sNomeFoglioDatiModello770;
                }
                else
                {
                    cmb.Text = cmb.Items[0].ToString();
                }

                // One page is created per distinct TabStruttura value, in row order. ContainsKey
                // matches on page Name, so repeated values give a single page. A value of
                // "Parametri" adds nothing because that page already exists. Rows "X","X","Y" give
                // the pages Parametri, X, Y.
                foreach (DataRow dr in dtStruttura.Rows)
                {
                    //--------------------
                    //tabpages style
                    //--------------------
                    string NomeTab = dr["TabStruttura"].ToString();
                    bool bEsiste = tabCtrlStruttura.TabPages.ContainsKey(NomeTab);

                    if (!bEsiste)
                    {
                        TabPage tabPage = new TabPage(NomeTab);
                        tabPage.Name = NomeTab;
                        tabPage.Location = new System.Drawing.Point(4, 22);
                        tabPage.Padding = new System.Windows.Forms.Padding(3);
                        tabPage.Size = new System.Drawing.Size(937, 206);
                        tabPage.BorderStyle = BorderStyle.FixedSingle;
                        tabPage.BackColor = SystemColors.Control;
                        tabPage.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPage_Paint);
                        tabCtrlStruttura.TabPages.Add(tabPage);
                        _Registratore.Write("\t aggiungo il tab " + tabPage.Name.ToString());
                    }
                }
                // The second pass runs only after every page exists. It adds controls to the
                // pages, not pages to the collection, so iterating TabPages here is not disturbed.
                foreach (TabPage tabPage in tabCtrlStruttura.TabPages)
                {
                    // The check is case-insensitive through ToLower, so only the Parametri page
                    // takes the else branch.
                    if (!tabPage.Name.ToLower().Equals("parametri"))
                    {
                        //-----------------------------
                        //datagridview di struttura
                        //-----------------------------
                        DataGridView tmpDataGrid = new DataGridView();
                        // The grid is named "DataGridView" plus its page name; for page "X" that
                        // is "DataGridViewX".
                        tmpDataGrid.Name = "DataGridView" + tabPage.Name;
                        tmpDataGrid.Dock = DockStyle.Fill;
                        // AllowDrop together with the DragEnter and DragDrop handlers below makes
                        // each grid a drop target.
                        tmpDataGrid.AllowDrop = true;
                        tmpDataGrid.AllowUserToAddRows = false;
                        tmpDataGrid.AllowUserToDeleteRows = false;
                        tmpDataGrid.AllowUserToOrderColumns = false;
                        tmpDataGrid.RowHeadersVisible = false;
                        tmpDataGrid.ScrollBars = ScrollBars.Both;
                        tmpDataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
                        // This resize runs before any data source is set, so it works on an empty
                        // grid.
                        tmpDataGrid.AutoResizeColumns();
                        tmpDataGrid.BackgroundColor = Color.LightGray;
                        tmpDataGrid.BorderStyle = BorderStyle.Fixed3D;
                        tmpDataGrid.AutoGenerateColumns = true;
                        tmpDataGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
                        tmpDataGrid.MultiSelect = false;
                        // AutoSizeColumnsMode is assigned twice, and AllCells, the later value, is
                        // the one the grid keeps. Column widths therefore also account for header
                        // text.
                        tmpDataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                        tmpDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
                        tmpDataGrid.AllowUserToResizeColumns = false;
                        tmpDataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                        tmpDataGrid.AllowUserToResizeRows = false;
                        tmpDataGrid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;


                        //-------------------
                        //font personalizzato
                        //-------------------
                        tmpDataGrid.DefaultCellStyle.Font = new Font(tmpDataGrid.DefaultCellStyle.Font.FontFamily, 10, FontStyle.Regular);

                        tmpDataGrid.RowHeadersDefaultCellStyle.SelectionBackColor = System.Drawing.Color.Empty;
                        tmpDataGrid.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.White;
                        tmpDataGrid.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Black;
                        tmpDataGrid.RowHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Black;
                        
                        //--------------------------
                        //eventhandlers
                        //--------------------------
                        tmpDataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                        tmpDataGrid.DragEnter += new DragEventHandler(this.tmpDataGrid_DragEnter);
                        tmpDataGrid.DragDrop += new DragEventHandler(this.tmpDataGrid_DragDrop);
                        tmpDataGrid.MouseDown += new MouseEventHandler(this.tmpDataGrid_MouseDown);
                        tmpDataGrid.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.tmpDataGrid_DataBindingComplete);
                        tmpDataGrid.CellMouseDown += new DataGridViewCellMouseEventHandler(this.tmpDataGrid_CellMouseDown);

                        // DoEvents pumps pending messages so the form can repaint while workbooks
                        // are read. This also means user events can run in the middle of this
                        // rebuild.
                        Application.DoEvents();
                        // A _sTipoOperazione of "n" in any case reads from _wbModello770; any
                        // other value reads from _wb. A null value throws here.
                        if (_sTipoOperazione.ToLower().Equals("n"))
                        {
                            // Tables.Add rejects a table whose name is already in dataSetExcel,
                            // and this method removes no tables from it. The set must therefore
                            // not already hold tables with these names, or the exception ends the
                            // rebuild.
                            dataSetExcel.Tables.Add(Modello770.AssegnaDataSource(_wbModello770, tabPage.Name, _sTipoOperazione));
                        }
                        else
                        {
                            dataSetExcel.Tables.Add(Modello770.AssegnaDataSource(_wb, tabPage.Name, _sTipoOperazione));
                        }
                        // The lookup by page name finds the table only if its TableName equals the
                        // page name; otherwise the indexer returns null and the grid shows
                        // nothing. With AutoGenerateColumns on, columns come from the table's
                        // schema.
                        tmpDataGrid.DataSource = dataSetExcel.Tables[tabPage.Name];
                        Application.DoEvents();

                        // Suspending layout makes the docked grid lay out once, when ResumeLayout
                        // runs.
                        tabPage.SuspendLayout();
                        _Registratore.Write("--------------------------------------------------------------------------");
                        _Registratore.Write("aggiungo nel tab "+tabPage.Name.ToString()+" i seguenti controlli :");
                        tabPage.Controls.Add(tmpDataGrid);
                        _Registratore.Write("\t aggiungo la datagridview " + tmpDataGrid.Name.ToString());
                        tabPage.ResumeLayout();
                    }
                    else
                    {
                        // This branch restores the saved header flag and row count into the chk
                        // and txt created above. For _nNumeroRigheIntestazione = 2 the box gets
                        // the text "2".
                        chk.Checked = _bPrimaRigaIntestazioni;
                        txt.Text = _nNumeroRigheIntestazione.ToString();
                    }

                }
                _Registratore.Write("ConfiguraTabStrutturaModello770 esco");
                _Registratore.Write("---------------------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a caller cannot tell that the
                // rebuild stopped partway.
                _Registratore.Write(String.Format("ConfiguraTabStrutturaModello770 " + ex.ToString()));
            }
        }  
        //----------------------------------------------------------------
        // inserisce la Tabpage dei parametri, 
        // TabPage Associazioni clienti e Tabpage Associazioni fornitori
        //----------------------------------------------------------------
        private void AggiungiTabPageFissi()
        {
            try
            {
                _Registratore.Write("\t---------------------------------------------------------------------------------");
                _Registratore.Write("\tAggiungiTabPageFissi entro");
                //---------------------------------------------------------
                // TAB DEI PARAMETRI
                //---------------------------------------------------------
                TabPage tabParametri = new TabPage("Parametri");
                tabParametri.Name = "Parametri";
                // As in ConfiguraTabStrutturaModello770, the Tag uses the first sheet name, and an
                // empty _dtSheetName throws here before any page is inserted.
                tabParametri.Tag = "00|" + _dtSheetName.Rows[0].ItemArray[0];
                tabParametri.Location = new System.Drawing.Point(4, 22);
                tabParametri.Padding = new System.Windows.Forms.Padding(3);
                tabParametri.Size = new System.Drawing.Size(937, 206);
                tabParametri.BorderStyle = BorderStyle.FixedSingle;
                tabParametri.BackColor = SystemColors.Control;
                tabParametri.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPage_Paint);

                tabCtrlStruttura.TabPages.Insert(0, tabParametri);
                tabCtrlStruttura.SelectedIndex = 0;
                _Registratore.Write("\t\t aggiungo il tab " + tabParametri.Name.ToString());
                //Controlli fissi Testata
                Label lbl = new Label();
                lbl.Name = "lblTipoFattura";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Tipo fattura";
                lbl.Size = new System.Drawing.Size(145, 16);
                // This label at (6,14) sits over cmbTipoFattura, which is created at the end of
                // the method at (6,40).
                lbl.Location = new System.Drawing.Point(6, 14);

                tabParametri.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabParametri.Name.ToString());
                //-----------------------------------------------------------------------            
                lbl = new Label();
                lbl.Name = "lblSelFoglioDatiFatt";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Selezione foglio dati fatture";
                lbl.Size = new System.Drawing.Size(165, 16);
                lbl.Location = new System.Drawing.Point(161, 14);

                tabParametri.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabParametri.Name.ToString());
                //------------------------------------------------------------------
                //combo foglio dati fattura
                ComboBox cmbSelFoglioFatture = new ComboBox();
                cmbSelFoglioFatture.Name = "cmbSelFoglioFatture";
                foreach (DataRow dr in _dtSheetName.Rows)
                {
                    cmbSelFoglioFatture.Items.Add(dr.ItemArray[0].ToString());
                }
                cmbSelFoglioFatture.AutoCompleteMode = AutoCompleteMode.Suggest;
                cmbSelFoglioFatture.DropDownStyle = ComboBoxStyle.DropDownList;
                cmbSelFoglioFatture.Tag = "selezione foglio dati fatture";
                // This combo shares cmbTipoFattura_SelectedIndexChanged with the invoice type
                // combo, so that handler runs for either control.
                cmbSelFoglioFatture.SelectedIndexChanged += new EventHandler(cmbTipoFattura_SelectedIndexChanged);
                cmbSelFoglioFatture.Size = new System.Drawing.Size(165, 23);
                cmbSelFoglioFatture.Location = new System.Drawing.Point(161, 40);
                tabParametri.Controls.Add(cmbSelFoglioFatture);
                // Setting SelectedIndex raises that handler right away, while cmbTipoFattura does
                // not exist yet. With no sheet names, index 0 is out of range and throws.
                cmbSelFoglioFatture.SelectedIndex = 0;
                _Registratore.Write("\t\t aggiungo la combobox " + cmbSelFoglioFatture.Name + " al tab " + tabParametri.Name.ToString());

                //Controlli fissi Testata
                CheckBox chk = new CheckBox();
                chk.Name = "chkIntestazioneFoglio";
                chk.Text = "Intestazione foglio ";
                chk.Tag = "Presenza intestazione";
                chk.Size = new System.Drawing.Size(155, 20);
                // The checkbox at y 84 lines up with the row-count label placed at (161,84)
                // further down.
                chk.Location = new System.Drawing.Point(6, 84);
                chk.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
                chk.Click += new EventHandler(this.checkBox1_Click);

                tabParametri.Controls.Add(chk);
                _Registratore.Write("\t\t aggiungo la checkbox " + chk.Name + " al tab " + tabParametri.Name.ToString());

                // chk is reused for a second box. The first one stays on the page and can only be
                // reached by its name afterwards.
                chk = new CheckBox();
                chk.Name = "chkFattureMultirigo";
                chk.Text = "Fatture su piu' righe";
                chk.Tag = "Fattura su piu righe";
                chk.Size = new System.Drawing.Size(155, 20);
                chk.Location = new System.Drawing.Point(6, 134);
                chk.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
                chk.Click += new EventHandler(this.checkBox1_Click);
                chk.Visible = true;

                tabParametri.Controls.Add(chk);
                _Registratore.Write("\t\t aggiungo la checkbox " + chk.Name + " al tab " + tabParametri.Name.ToString());
                //-----------------------------------------------------------------------            
                lbl = new Label();
                lbl.Name = "lblColonneCheIdentificanoFatture";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Elementi che contraddistinguono ciascuna fattura all'interno del file";
                lbl.Size = new System.Drawing.Size(465, 16);
                // This hidden label starts at x 161, level with the multi-row checkbox at y 134,
                // above the identification boxes at y 165.
                lbl.Location = new System.Drawing.Point(161, 134);
                lbl.Visible = false;
                tabParametri.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabParametri.Name.ToString());


                //-----------------------------------------------------------------------            
                lbl = new Label();
                lbl.Name = "lblNumeroRigheIntestazione";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Numero righe intestazione";
                lbl.Size = new System.Drawing.Size(265, 16);
                lbl.Location = new System.Drawing.Point(161, 84);
                lbl.Visible = false;
                tabParametri.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabParametri.Name.ToString());
                //-----------------------------------------------------------------------            
                //numero righe intestazione
                TextBox txt = new TextBox();
                txt.Name = "txtNumeroRigheIntestazione";
                txt.BorderStyle = BorderStyle.Fixed3D;
                txt.Size = new System.Drawing.Size(115, 20);
                // The box sits at y 105, just under its label, which runs from y 84 to 100.
                txt.Location = new System.Drawing.Point(161, 105);
                txt.BackColor = System.Drawing.SystemColors.Window;
                txt.Visible = false;
                txt.Tag = "facoltativo";
                txt.Tag += "|numerorigheintestazione";
                txt.Tag += "|";
                tabParametri.Controls.Add(txt);
                _Registratore.Write("\t\t aggiungo il txt " + txt.Name + " al tab " + tabParametri.Name.ToString());
                //-----------------------------------------------------------------------
                //campo identificazione fattura 0, 1 , 2 , 3
                for (int i = 0; i < 4; i++)
                {
                    txt = new TextBox();
                    txt.Name = "txtcampoidentificazionefattura" + i.ToString();
                    txt.BorderStyle = BorderStyle.Fixed3D;
                    txt.Size = new System.Drawing.Size(115, 20);
                    txt.Location = new System.Drawing.Point(6 + (155 * (i + 1)), 165);
                    txt.AllowDrop = true;
                    // ReadOnly blocks typing, so the text arrives through the drag-and-drop
                    // handlers. KeyDown still fires on a read-only box, so
                    // txtCampoStruttura_KeyDown still gets keys.
                    txt.ReadOnly = true;
                    txt.BackColor = System.Drawing.SystemColors.Window;
                    txt.Visible = false;
                    txt.Tag = "facoltativo";
                    // For i = 2 the Tag reads "facoltativo|campoidentificazionefattura2|".
                    txt.Tag += "|campoidentificazionefattura"+i.ToString();
                    txt.Tag += "|";
                    txt.DragEnter += new DragEventHandler(this.txtcampostruttura_DragEnter);
                    txt.DragOver += new DragEventHandler(this.txtcampostruttura_DragOver);
                    txt.DragDrop += new DragEventHandler(this.txtcampostruttura_DragDrop);
                    txt.KeyDown += new KeyEventHandler(this.txtCampoStruttura_KeyDown);

                    tabParametri.Controls.Add(txt);
                    _Registratore.Write("\t\t aggiungo il txt " + txt.Name + " al tab " + tabParametri.Name.ToString());
                    //-----------------------------------------------------------------------            
                    Button btn = new Button();
                    // The button name shares its suffix with its text box, e.g.
                    // btncampoidentificazionefattura0 with txtcampoidentificazionefattura0.
                    btn.Name = "btncampoidentificazionefattura" + i.ToString(); ;
                    btn.FlatAppearance.BorderSize = 0;
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.ImageList = imgList;
                    // Button x = 125 + 155*(i+1), which is the box x plus 119: the 115-wide box
                    // plus a 4-pixel gap. For i = 0 that is 280 against the box at 161.
                    btn.Location = new System.Drawing.Point(125 + (155 * (i + 1)), 165);
                    btn.Size = new System.Drawing.Size(17, 20);
                    btn.UseVisualStyleBackColor = true;
                    btn.BackColor = System.Drawing.SystemColors.Control;
                    btn.Visible = false;
                    // Every such button, here and on the association pages, shares
                    // btnCampoStruttura_Click. They all start hidden.
                    btn.Click += new EventHandler(btnCampoStruttura_Click);

                    tabParametri.Controls.Add(btn);
                    _Registratore.Write("\t\t aggiungo il btn " + btn.Name + " al tab " + tabParametri.Name.ToString());

                    //-----------------------------------------------------------------------
                }
                //TabPage Associazione Clienti
                TabPage tabAssColl = new TabPage("Associazione Clienti");
                // Unlike the suppliers page below, this page gets no Tag.
                tabAssColl.Name = "Associazione Clienti";

                tabAssColl.Location = new System.Drawing.Point(4, 22);
                tabAssColl.Padding = new System.Windows.Forms.Padding(3);
                tabAssColl.Size = new System.Drawing.Size(937, 206);
                tabAssColl.BorderStyle = BorderStyle.FixedSingle;
                tabAssColl.BackColor = SystemColors.Control;
                tabAssColl.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPage_Paint);

                // Index 3 counts Parametri at 0, so the customers page lands after the first two
                // pages that were already present.
                tabCtrlStruttura.TabPages.Insert(3, tabAssColl);
                tabCtrlStruttura.SelectedIndex = 0;
                _Registratore.Write("\t\t aggiungo il tab " + tabAssColl.Name.ToString());

                //etichetta della descrizione
                lbl = new Label();
                // The names lbldescrizione, lblpartitaiva and lblcodicefiscale are reused on the
                // suppliers page. A search by name across the whole tab control can return both
                // copies.
                lbl.Name = "lbldescrizione";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Dati anagrafici su foglio separato - Campi di chiave del foglio con i dati delle fatture";
                lbl.Size = new System.Drawing.Size(545, 16);
                lbl.Location = new System.Drawing.Point(6, 15);
                tabAssColl.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabAssColl.Name.ToString());

                lbl = new Label();
                lbl.Name = "lblpartitaiva";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Partita IVA";
                lbl.Size = new System.Drawing.Size(145, 16);
                lbl.Location = new System.Drawing.Point(6, 44);

                tabAssColl.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabAssColl.Name.ToString());
                //-----------------------------------------------------------------------            
                lbl = new Label();
                lbl.Name = "lblcodicefiscale";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Codice fiscale";
                lbl.Size = new System.Drawing.Size(145, 16);
                lbl.Location = new System.Drawing.Point(161, 44);

                tabAssColl.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabAssColl.Name.ToString());

                //-----------------------------------------------------------------------   
                for (int i = 0; i < 2; i++)
                {
                    //campo di nuova struttura associazione clienti
                    txt = new TextBox();
                    txt.Name = "txtcampoassociazioneclienti" + i.ToString();
                    txt.BorderStyle = BorderStyle.Fixed3D;
                    txt.Size = new System.Drawing.Size(115, 20);
                    txt.Location = new System.Drawing.Point(6 + (155 * i), 65);
                    txt.AllowDrop = true;
                    txt.ReadOnly = true;
                    txt.BackColor = System.Drawing.SystemColors.Window;
                    // These boxes are visible from the start, unlike the identification boxes,
                    // while their buttons stay hidden.
                    txt.Visible = true;
                    txt.Tag = "facoltativo";
                    txt.Tag += "|campoassociazioneclienti"+i.ToString();
                    txt.Tag += "|";
                    txt.DragEnter += new DragEventHandler(this.txtcampostruttura_DragEnter);
                    txt.DragOver += new DragEventHandler(this.txtcampostruttura_DragOver);
                    txt.DragDrop += new DragEventHandler(this.txtcampostruttura_DragDrop);
                    txt.KeyDown += new KeyEventHandler(this.txtCampoStruttura_KeyDown);

                    tabAssColl.Controls.Add(txt);
                    _Registratore.Write("\t\t aggiungo il txt " + txt.Name + " al tab " + tabAssColl.Name.ToString());

                    Button btn = new Button();
                    btn.Name = "btncampoassociazioneclienti" + i.ToString(); ;
                    btn.FlatAppearance.BorderSize = 0;
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.ImageList = imgList;
                    btn.Location = new System.Drawing.Point(125 + (155 * i), 65);
                    btn.Size = new System.Drawing.Size(17, 20);
                    btn.UseVisualStyleBackColor = true;
                    btn.BackColor = System.Drawing.SystemColors.Control;
                    btn.Visible = false;
                    btn.Click += new EventHandler(btnCampoStruttura_Click);

                    tabAssColl.Controls.Add(btn);
                    _Registratore.Write("\t\t aggiungo il btn " + btn.Name + " al tab " + tabAssColl.Name.ToString());

                    //-----------------------------------------------------------------------
                }
                //-----------------------------------------------------------------------

                //tabpage associazione fornitori
                tabAssColl = new TabPage("Associazione Fornitori");
                tabAssColl.Name = "Associazione Fornitori";
                // The Tag takes the second sheet name when there is more than one sheet, otherwise
                // the first. Sheets "A","B","C" give "00|B"; just "A" gives "00|A".
                if (_dtSheetName.Rows.Count > 1)
                    tabAssColl.Tag = "00|" + _dtSheetName.Rows[1].ItemArray[0];
                else
                    tabAssColl.Tag = "00|" + _dtSheetName.Rows[0].ItemArray[0];
                tabAssColl.Location = new System.Drawing.Point(4, 22);
                tabAssColl.Padding = new System.Windows.Forms.Padding(3);
                tabAssColl.Size = new System.Drawing.Size(937, 206);
                tabAssColl.BorderStyle = BorderStyle.FixedSingle;
                tabAssColl.BackColor = SystemColors.Control;
                tabAssColl.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPage_Paint);

                // Index 4 puts the suppliers page directly after the customers page inserted at 3.
                tabCtrlStruttura.TabPages.Insert(4, tabAssColl);
                tabCtrlStruttura.SelectedIndex = 0;
                _Registratore.Write("\t\t aggiungo il tab " + tabAssColl.Name.ToString());

                //etichetta della descrizione
                lbl = new Label();
                // This page repeats the customers page's control names. Only the page each control
                // sits on tells them apart.
                lbl.Name = "lbldescrizione";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Dati anagrafici su foglio separato - Campi di chiave del foglio con i dati delle fatture";
                lbl.Size = new System.Drawing.Size(545, 16);
                lbl.Location = new System.Drawing.Point(6, 15);
                tabAssColl.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabAssColl.Name.ToString());

                lbl = new Label();
                lbl.Name = "lblpartitaiva";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Partita IVA";
                lbl.Size = new System.Drawing.Size(145, 16);
                lbl.Location = new System.Drawing.Point(6, 44);

                tabAssColl.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabAssColl.Name.ToString());
                //-----------------------------------------------------------------------            
                lbl = new Label();
                lbl.Name = "lblcodicefiscale";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Codice fiscale";
                lbl.Size = new System.Drawing.Size(145, 16);
                lbl.Location = new System.Drawing.Point(161, 44);

                tabAssColl.Controls.Add(lbl);
                _Registratore.Write("\t\t aggiungo la label " + lbl.Name + " al tab " + tabAssColl.Name.ToString());
                //-----------------------------------------------------------------------   
                for (int i = 0; i < 2; i++)
                {
                    //campo di nuova struttura associazione fornitori
                    txt = new TextBox();
                    txt.Name = "txtcampoassociazionefornitori" + i.ToString();
                    txt.BorderStyle = BorderStyle.Fixed3D;
                    txt.Size = new System.Drawing.Size(115, 20);
                    txt.Location = new System.Drawing.Point(6 + (155 * i), 65);
                    txt.AllowDrop = true;
                    txt.ReadOnly = true;
                    txt.BackColor = System.Drawing.SystemColors.Window;
                    txt.Visible = true;
                    txt.Tag = "facoltativo";
                    txt.Tag += "|campoassociazionefornitori" + i.ToString();
                    txt.Tag += "|";
                    txt.DragEnter += new DragEventHandler(this.txtcampostruttura_DragEnter);
                    txt.DragOver += new DragEventHandler(this.txtcampostruttura_DragOver);
                    txt.DragDrop += new DragEventHandler(this.txtcampostruttura_DragDrop);
                    txt.KeyDown += new KeyEventHandler(this.txtCampoStruttura_KeyDown);

                    tabAssColl.Controls.Add(txt);
                    _Registratore.Write("\t\t aggiungo il txt " + txt.Name + " al tab " + tabAssColl.Name.ToString());

                    Button btn = new Button();
                    btn.Name = "btncampoassociazionefornitori" + i.ToString(); ;
                    btn.FlatAppearance.BorderSize = 0;
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.ImageList = imgList;
                    btn.Location = new System.Drawing.Point(125 + (155 * i), 65);
                    btn.Size = new System.Drawing.Size(17, 20);
                    btn.UseVisualStyleBackColor = true;
                    btn.BackColor = System.Drawing.SystemColors.Control;
                    btn.Visible = false;
                    btn.Click += new EventHandler(btnCampoStruttura_Click);

                    tabAssColl.Controls.Add(btn);
                    _Registratore.Write("\t\t aggiungo il btn " + btn.Name + " al tab " + tabAssColl.Name.ToString());

                    //-----------------------------------------------------------------------
                }

                //imposto al tipo fattura ad acquisti come default 
                ComboBox cmbTipoFattura = new ComboBox();
                cmbTipoFattura.Name = "cmbTipoFattura";     
                cmbTipoFattura.Items.Add("Acquisti");
                cmbTipoFattura.Items.Add("Vendite");         
                cmbTipoFattura.Size = new System.Drawing.Size(121, 23);
                cmbTipoFattura.Location = new System.Drawing.Point(6, 40);
                cmbTipoFattura.Tag = "selezione tipo fattura";
                cmbTipoFattura.AutoCompleteMode = AutoCompleteMode.Suggest;
                cmbTipoFattura.DropDownStyle = ComboBoxStyle.DropDownList;
                // Only this combo gets a Click handler, cmbTipoFattura_Click. Both combos share
                // the SelectedIndexChanged handler.
                cmbTipoFattura.Click += new EventHandler(this.cmbTipoFattura_Click);
                cmbTipoFattura.SelectedIndexChanged += new EventHandler(cmbTipoFattura_SelectedIndexChanged);

                tabParametri.Controls.Add(cmbTipoFattura);
                // SelectedIndex 0 selects "Acquisti" and raises
                // cmbTipoFattura_SelectedIndexChanged. Unlike the call from cmbSelFoglioFatture
                // earlier, every control and page built here already exists at this point.
                cmbTipoFattura.SelectedIndex = 0;
                _Registratore.Write("\t\t aggiungo la combobox " + cmbTipoFattura.Name + " al tab " + tabParametri.Name.ToString());


                _Registratore.Write("\tAggiungiTabPageFissi esco");
                _Registratore.Write("\t---------------------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                // The exception is logged and the method returns; pages inserted before the
                // failure stay in tabCtrlStruttura.
                _Registratore.Write(String.Format("AggiungiTabPageFissi " + ex.ToString()));
            }

        }

    }

}
