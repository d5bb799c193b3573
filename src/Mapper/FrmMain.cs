/*
 * Shows a spreadsheet in a read-only grid and lets the user map its columns onto the fields of a
 * target structure by dragging a column onto a textbox on the structure tabs. The caller sets the
 * paths, the operation code, the content type and the log through the setters before the form
 * loads. FrmMain_Load then picks the sheet from the content type and the code, puts the table in
 * dataSetExcel, binds it to dataGridViewExcel and builds the structure tabs. A failed FATTURE
 * read, or any exception during loading, ends the application. Pressing a grid cell stores a
 * "label|sample" string in valueFromMouseDown and a drag box in dragBoxFromMouseDown; moving out
 * of that box starts the drag, and txtcampostruttura_DragDrop splits the string, checks the sample
 * against the field format held in the textbox Tag, writes the label and colours the source
 * column. _nNumeroRigheIntestazione, _dtSheetName and _sContenutoFile are read by several
 * handlers, and a successful drop sets _bModificato.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Mapper
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// InitializeComponent must run first, because it creates dataGridViewExcel, which
        /// InitializeDataGridView then configures and hooks its handlers to.
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();
            InitializeDataGridView();
        }

        /// <summary>
        /// Path of the workbook to map. FrmMain_Load reads every sheet from it and also derives the
        /// result file path from it.
        /// </summary>
        public void SetPathFileDaMappare(string sPathFileExcel)
        {
            _sPathFileExcel = sPathFileExcel;
        }

        /// <summary>
        /// For MODELLO770 this path goes to FrmWait as a second workbook name. For FATTURE, ECONTI,
        /// RAGGIVA and BILANCIO it is passed to the matching mapping reader.
        /// </summary>
        public void SetPathFileXMLFepa(string sPathFileXMLFepa)
        {
            _sPathFileXMLFepa = sPathFileXMLFepa;
        }

        /// <summary>
        /// Holds "M", "N" or "V". FrmMain_Load and the drag handlers compare it after ToUpper, so
        /// lower-case codes behave the same.
        /// </summary>
        public void SetTipoOperazione(string sTipoOperazione)
        {
            _sTipoOperazione = sTipoOperazione;
        }

        /// <summary>
        /// Compared with Equals against FATTURE, ECONTI, RAGGIVA, BILANCIO and MODELLO770. A value
        /// that matches none of them makes FrmMain_Load skip every branch, which leaves the grid
        /// unbound.
        /// </summary>
        public void SetContenutoFile(string sContenutoFile)
        {
            _sContenutoFile = sContenutoFile;
        }

        /// <summary>
        /// The same log is handed to the static helpers, whose catch blocks write to it.
        /// </summary>
        public void SetLog(VelveDex.Log registratore)
        {
            // Kept for this form's own catch blocks. SetLog must be called before the form loads,
            // because FrmMain_Load writes to _Registratore before anything else.
            _Registratore = registratore;
            Function.SetLog(registratore);
            Bilancio.SetLog(registratore);
            Modello770.SetLog(registratore);
        }

        /// <summary>
        /// Loads the spreadsheet and the target structure according to _sContenutoFile (FATTURE,
        /// ECONTI, RAGGIVA, BILANCIO, MODELLO770) and _sTipoOperazione ("M", "N" or "V"). Any
        /// exception is written to the log and shown as "Errore nella lettura del file", then the
        /// program exits.
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            try
            {

                // The wait cursor is reset to Default on the FATTURE paths and in the catch. The
                // other branches return without resetting it here.
                Cursor.Current = Cursors.WaitCursor;
                _Registratore.Write("FrmMain " + Text);

                // ShowDialog blocks until FrmWait closes, so everything below runs after the wait
                // form has finished with the workbook name or names given to it.
                FrmWait frmWait = new FrmWait();
                frmWait.SetNomeFileExcel(_sPathFileExcel);
                // Only MODELLO770 gets a second workbook name. Every other content type passes an
                // empty string.
                if (this._sContenutoFile.Equals(MODELLO770))
                {
                    frmWait.SetNomeFileExcelModello770(_sPathFileXMLFepa);
                }
                else
                {
                    frmWait.SetNomeFileExcelModello770("");
                }
                frmWait.SetLog(_Registratore);
                frmWait.ShowDialog();

                // The result path swaps the extension for "txt". For example, "C:\in\dati.xlsx"
                // has its last '.' at index 10, so the first 11 characters are kept and the path
                // becomes "C:\in\dati.txt". A path with no '.' gives LastIndexOf -1, so the path
                // is just "txt".
                _sPathFileEsito = _sPathFileExcel.Substring(0, _sPathFileExcel.LastIndexOf('.') + 1) + "txt";
                // With append false, any earlier result file is overwritten and reduced to one
                // empty line. It is closed right away and only its path stays in _sPathFileEsito.
                StreamWriter fileEsitoLavorazione = new StreamWriter(_sPathFileEsito, false);
                fileEsitoLavorazione.WriteLine("");
                fileEsitoLavorazione.Flush();
                fileEsitoLavorazione.Close();

                // Shared by every branch below. nomefoglio stays empty, and dtRegole stays null,
                // for any operation code that a branch does not handle.
                String nomefoglio = String.Empty;
                DataTable dtRegole = null;

                // The sheet list is read before any branch runs, because "N" always takes the
                // first sheet and FATTURE takes the second sheet for customers. An empty workbook
                // makes Rows[0] throw, and the catch below reports it and exits.
                _dtSheetName = Function.NomeFogli(_sPathFileExcel, _wb);

                // Lets pending window messages, such as repaints, run after the sheet list is
                // read.
                Application.DoEvents();

                DataTable dati = new DataTable();
                if (this._sContenutoFile.Equals(FATTURE))
                {
                    // Legge il nome del foglio dalla regola
                    if (this._sTipoOperazione.ToUpper().Equals("M"))
                    {
                        // With "M", the rules sheet names the invoice sheet in its first row, at
                        // column COL_NOME_FOGLIO_FATTURE.
                        dtRegole = new DataTable();
                        dtRegole = Function.LeggiFoglioExcelRegole(_sPathFileExcel, _wb);
                        nomefoglio = dtRegole.Rows[0].ItemArray[COL_NOME_FOGLIO_FATTURE].ToString(); // foglio fatture
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("N")) // caso nuova struttura su foglio excel senza regole
                    {
                        // With "N" there is no rules sheet, so the first sheet in the workbook
                        // holds the invoices. For "V", nomefoglio stays String.Empty when the
                        // invoice sheet is read.
                        nomefoglio = _dtSheetName.Rows[0].ItemArray[0].ToString();
                    }

                    // Legge foglio fatture
                    dati = Function.LeggiFoglioExcelDatiFatture(_sPathFileExcel, nomefoglio, _wb);
                    // A null table means the invoice sheet could not be read. The else branch at
                    // the end reports this and exits.
                    if (dati != null)
                    {
                        // Carica dati in dataSetExcel
                        dataSetExcel.Tables.Clear();
                        // The DataSet is emptied first, so the invoice table is the only table
                        // before the customer table is added.
                        dataSetExcel.Tables.Add(dati);

                        // Resetting to null lets null mean "no customer sheet". "M" takes the name
                        // from the rules, and the other codes take it only when the workbook has a
                        // second sheet.
                        nomefoglio = null;
                        if (this._sTipoOperazione.ToUpper().Equals("M"))
                        {
                            nomefoglio = dtRegole.Rows[0].ItemArray[COL_NOME_FOGLIO_CLIENTI].ToString(); // foglio clienti
                        }
                        else if (_dtSheetName.Rows.Count > 1)
                        {
                            nomefoglio = _dtSheetName.Rows[1].ItemArray[0].ToString();
                        }
                        if (nomefoglio != null)
                        {
                            // Legge foglio clienti
                            DataTable tblClienti = new DataTable();
                            // The customer table is optional: if it is null, loading goes on with
                            // the invoices alone.
                            tblClienti = Function.LeggiFoglioExcelDatiClienti(_sPathFileExcel, nomefoglio, _wb);
                            if (tblClienti != null)
                            {
                                // DataTableCollection.Add throws on a duplicate table name, so the
                                // customer table is added only when no table with that sheet name
                                // is already there.
                                if (!dataSetExcel.Tables.Contains(nomefoglio))
                                {
                                    // Carica dati in dataSetExcel
                                    dataSetExcel.Tables.Add(tblClienti);
                                }
                            }
                        }

                        // Legge il file XML con la struttura delle fatture Elettroniche
                        DataTable tblFile = new DataTable();
                        // A null structure table leads to the "file di parametrizzazione" error
                        // and exit below.
                        tblFile = Function.LeggiFileMappingXMLFepa(_sPathFileXMLFepa);
                        if (tblFile != null)
                        {
                            // Configura il tabContole Struttura
                            this.ConfiguraTabStruttura(tblFile, false);

                            // The field rules are read for every operation code. Only the "M" path
                            // below uses them to update the rule buttons, and only when they are
                            // not null.
                            _dtRegoleCampi = Function.LeggiFoglioExcelCampiRegole(_sPathFileExcel, _wb);

                            // Assegna le regole al tabControl 
                            if (this._sTipoOperazione.ToUpper().CompareTo("M") == 0)
                            {
                                if (dtRegole != null)
                                {
                                    // Fills the structure textboxes from the rules, so that a
                                    // mapping saved earlier appears before any drag.
                                    this.CompilaTextBoxStruttura(dtRegole);

                                    if (_dtRegoleCampi != null)
                                        this.AggiornaStatoBottoniRegole();
                                    this.tabCtrlStruttura.SelectTab(0);
                                }
                                else
                                {
                                    // Application.Exit returns to this method. The grid binding
                                    // after this if therefore still runs before the application
                                    // closes.
                                    Cursor.Current = Cursors.Default;
                                    frmWait.Hide();
                                    frmWait.Close();
                                    Application.DoEvents();
                                    MessageBox.Show("Errore nella lettura del foglio regole.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    Application.Exit();
                                }
                            }

                            // The table is looked up by its own name in the DataSet. Binding
                            // raises DataBindingComplete, which sizes and caps the columns.
                            dataGridViewExcel.DataSource = dataSetExcel.Tables[dati.TableName];
                            this.lblStrutturaOrigine.Text = dati.TableName;

                            // Only after the grid is bound are the cursor reset and the wait form
                            // closed.
                            Cursor.Current = Cursors.Default;
                            frmWait.Hide();
                            frmWait.Close();
                            Application.DoEvents();
                        }
                        else
                        {
                            Cursor.Current = Cursors.Default;
                            frmWait.Hide();
                            frmWait.Close();
                            Application.DoEvents();
                            MessageBox.Show("Errore nella lettura del file di parametrizzazione.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Application.Exit();
                        }
                    }
                    else
                    {
                        Cursor.Current = Cursors.Default;
                        frmWait.Hide();
                        frmWait.Close();
                        Application.DoEvents();
                        // Shown when the invoice sheet itself returned null.
                        MessageBox.Show("Errore nella lettura del file " + _sPathFileExcel, "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Application.Exit();
                    }
                }
                else if (this._sContenutoFile.Equals(ECONTI))
                {
                    // Legge il nome del foglio dalla regola
                    if (this._sTipoOperazione.ToUpper().Equals("M"))
                    {
                        dtRegole = new DataTable();
                        // For ECONTI, "M" and "V" read the same rules, and the sheet name is in
                        // the second row, fourth column, of the rules table.
                        dtRegole = Function.LeggiFoglioExcelRegoleEstrattoConto(_sPathFileExcel, _wb);
                        nomefoglio = dtRegole.Rows[1].ItemArray[3].ToString();
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("N")) // caso nuova struttura su foglio excel senza regole
                    {
                        // With "N", the first sheet in the workbook is read.
                        nomefoglio = _dtSheetName.Rows[0].ItemArray[0].ToString();
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("V"))
                    {
                        dtRegole = new DataTable();
                        dtRegole = Function.LeggiFoglioExcelRegoleEstrattoConto(_sPathFileExcel, _wb);
                        nomefoglio = dtRegole.Rows[1].ItemArray[3].ToString();
                    }

                    // Legge foglio econto
                    dati = Function.LeggiFoglioExcelEstrattoConto(_sPathFileExcel, nomefoglio, _wb, this._sTipoOperazione);
                    // Unlike FATTURE, a null table or a null structure table here shows no message
                    // and leaves the grid unbound.
                    if (dati != null)
                    {
                        // Carica dati in dataSetExcel
                        dataSetExcel.Tables.Clear();
                        dataSetExcel.Tables.Add(dati);

                        // Legge il file XML con la struttura degli Estratti Conto
                        DataTable tblFile = new DataTable();
                        tblFile = Function.LeggiFileMappingEstrattiConto(_sPathFileXMLFepa);
                        if (tblFile != null)
                        {
                            // Configura il tabContole Struttura
                            this.ConfiguraTabStruttura(tblFile, true);

                            // Here the grid is bound before the textboxes are filled from the
                            // rules, which is the reverse of the FATTURE order.
                            dataGridViewExcel.DataSource = dataSetExcel.Tables[dati.TableName];

                            // "M" and "V" both show the saved mapping. "N" starts with empty
                            // textboxes.
                            if ((this._sTipoOperazione.ToUpper().CompareTo("M") == 0) || (this._sTipoOperazione.ToUpper().CompareTo("V") == 0))
                            {
                                if (dtRegole != null)
                                {
                                    this.CompilaTextBoxStrutturaEstrattoConto(dtRegole);
                                    this.tabCtrlStruttura.SelectTab(0);
                                }
                            }

                            if ((this._sTipoOperazione.ToUpper().CompareTo("V") == 0))
                            {
                                // "V" is view-only: the disabled grid gets no MouseDown, so no
                                // drag can start, and the save button is hidden.
                                dataGridViewExcel.Enabled = false;
                                this.toolStripBtnSalva.Visible = false;
                            }

                            this.lblStrutturaOrigine.Text = dati.TableName;
                        }
                    }
                }
                else if (this._sContenutoFile.Equals(RAGGIVA))
                {
                    // Legge il nome del foglio dalla regola
                    if (this._sTipoOperazione.ToUpper().Equals("M"))
                    {
                        // RAGGIVA goes through the same steps as ECONTI. It uses the same rules
                        // reader, sheet reader and mapping reader, and finds the sheet name at the
                        // same rules cell.
                        dtRegole = new DataTable();
                        dtRegole = Function.LeggiFoglioExcelRegoleEstrattoConto(_sPathFileExcel, _wb);
                        nomefoglio = dtRegole.Rows[1].ItemArray[3].ToString();
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("N")) // caso nuova struttura su foglio excel senza regole
                    {
                        nomefoglio = _dtSheetName.Rows[0].ItemArray[0].ToString();
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("V"))
                    {
                        dtRegole = new DataTable();
                        dtRegole = Function.LeggiFoglioExcelRegoleEstrattoConto(_sPathFileExcel, _wb);
                        nomefoglio = dtRegole.Rows[1].ItemArray[3].ToString();
                    }

                    // Legge foglio raggiva
                    dati = Function.LeggiFoglioExcelEstrattoConto(_sPathFileExcel, nomefoglio, _wb, this._sTipoOperazione);
                    if (dati != null)
                    {
                        // Carica dati in dataSetExcel
                        dataSetExcel.Tables.Clear();
                        dataSetExcel.Tables.Add(dati);

                        // Legge il file XML con la struttura degli Estratti Conto
                        DataTable tblFile = new DataTable();
                        tblFile = Function.LeggiFileMappingEstrattiConto(_sPathFileXMLFepa);
                        if (tblFile != null)
                        {
                            // Configura il tabContole Struttura
                            this.ConfiguraTabStruttura(tblFile, true);

                            dataGridViewExcel.DataSource = dataSetExcel.Tables[dati.TableName];

                            if ((this._sTipoOperazione.ToUpper().CompareTo("M") == 0) || (this._sTipoOperazione.ToUpper().CompareTo("V") == 0))
                            {
                                if (dtRegole != null)
                                {
                                    this.CompilaTextBoxStrutturaEstrattoConto(dtRegole);
                                    this.tabCtrlStruttura.SelectTab(0);
                                }
                            }

                            // As for ECONTI, "V" disables dragging and hides the save button.
                            if ((this._sTipoOperazione.ToUpper().CompareTo("V") == 0))
                            {
                                dataGridViewExcel.Enabled = false;
                                this.toolStripBtnSalva.Visible = false;
                            }

                            this.lblStrutturaOrigine.Text = dati.TableName;
                        }
                    }
                }
                else if (this._sContenutoFile.Equals(BILANCIO))
                {
                    // _bBilancio makes txtcampostruttura_DragDrop show the rule button of a field
                    // after each drop.
                    _bBilancio = true;

                    // Legge il nome del foglio dalla regola
                    if (this._sTipoOperazione.ToUpper().Equals("M"))
                    {
                        dtRegole = new DataTable();
                        // The balance rules table also gives the sheet name in its second row,
                        // fourth column.
                        dtRegole = Function.LeggiFoglioExcelRegoleBilancio(_sPathFileExcel, _wb);
                        nomefoglio = dtRegole.Rows[1].ItemArray[3].ToString();
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("N")) // caso nuova struttura su foglio excel senza regole
                    {
                        nomefoglio = _dtSheetName.Rows[0].ItemArray[0].ToString();
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("V"))
                    {
                        dtRegole = new DataTable();
                        dtRegole = Function.LeggiFoglioExcelRegoleBilancio(_sPathFileExcel, _wb);
                        nomefoglio = dtRegole.Rows[1].ItemArray[3].ToString();
                    }

                    // Legge foglio bilancio
                    dati = Bilancio.LeggiFoglioExcelBilancio(_sPathFileExcel, nomefoglio, _wb, this._sTipoOperazione);
                    if (dati != null)
                    {
                        // Carica dati in dataSetExcel
                        dataSetExcel.Tables.Clear();
                        dataSetExcel.Tables.Add(dati);

                        // Legge il file XML 
                        DataTable tblFile = new DataTable();
                        // The structure comes from the path in _sPathFileXMLFepa, through the
                        // Bilancio reader.
                        tblFile = Bilancio.LeggiFileMappingBilancio(_sPathFileXMLFepa);
                        if (tblFile != null)
                        {
                            // Configura il tabContole Struttura
                            this.ConfiguraTabStruttura(tblFile, false);

                            dataGridViewExcel.DataSource = dataSetExcel.Tables[dati.TableName];

                            // The field rules are read after binding. Both "M" and "V" then update
                            // the rule buttons when the rules exist.
                            _dtRegoleCampi = Function.LeggiFoglioExcelCampiRegole(_sPathFileExcel, _wb);

                            // Assegna le regole al tabControl 
                            if ((this._sTipoOperazione.ToUpper().CompareTo("M") == 0) || (this._sTipoOperazione.ToUpper().CompareTo("V") == 0))
                            {
                                if (dtRegole != null)
                                {
                                    this.CompilaTextBoxStrutturaBilancio(dtRegole);

                                    if (_dtRegoleCampi != null)
                                        this.AggiornaStatoBottoniRegole();

                                    this.tabCtrlStruttura.SelectTab(0);
                                }
                            }

                            if ((this._sTipoOperazione.ToUpper().CompareTo("V") == 0))
                            {
                                dataGridViewExcel.Enabled = false;
                                this.toolStripBtnSalva.Visible = false;
                            }

                            this.lblStrutturaOrigine.Text = dati.TableName;
                        }
                    }
                }
                else if (this._sContenutoFile.Equals(MODELLO770))
                {
                    // Legge il nome del foglio dalla regola
                    if (this._sTipoOperazione.ToUpper().Equals("M"))
                    {
                        dtRegole = new DataTable();
                        // The rules are read, but the sheet name is not taken from them.
                        dtRegole = Function.LeggiFoglioExcelRegoleModello770(_sPathFileExcel, _wb);
                        // For MODELLO770 "M" and "V", the rules are read but the sheet is still the
                        // first sheet in the workbook.
                        nomefoglio = _dtSheetName.Rows[0].ItemArray[0].ToString();
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("N")) // caso nuova struttura su foglio excel senza regole
                    {
                        nomefoglio = _dtSheetName.Rows[0].ItemArray[0].ToString();
                    }
                    else if (this._sTipoOperazione.ToUpper().Equals("V"))
                    {
                        dtRegole = new DataTable();
                        dtRegole = Function.LeggiFoglioExcelRegoleModello770(_sPathFileExcel, _wb);
                        nomefoglio = _dtSheetName.Rows[0].ItemArray[0].ToString();
                    }

                    // Legge foglio Modello 770
                    dati = Modello770.LeggiFoglioExcelModello770(_sPathFileExcel, nomefoglio, _wb, this._sTipoOperazione);
                    if (dati != null)
                    {
                        // Carica dati in dataSetExcel
                        dataSetExcel.Tables.Clear();
                        dataSetExcel.Tables.Add(dati);

                        // Legge il file XML 
                        DataTable tblFile = new DataTable();
                        // With "N" the structure is read from _wbModello770. With "M" and "V" it
                        // is read from _wb, the same workbook object that holds the data.
                        if (this._sTipoOperazione.ToUpper().Equals("N"))
                        {
                            tblFile = Modello770.LeggiFileMappingModello770(_wbModello770);
                        }
                        else
                        {
                            tblFile = Modello770.LeggiFileMappingModello770(_wb);
                        }
                        if (tblFile != null)
                        {
                            // Binding happens before ConfiguraTabStrutturaModello770, unlike the
                            // ECONTI and BILANCIO order.
                            dataGridViewExcel.DataSource = dataSetExcel.Tables[dati.TableName];

                            // Configura il tabContole Struttura
                            this.ConfiguraTabStrutturaModello770(tblFile);

                            if ((this._sTipoOperazione.ToUpper().CompareTo("V") == 0))
                            {
                                dataGridViewExcel.Enabled = false;
                                this.toolStripBtnSalva.Visible = false;
                            }

                            this.lblStrutturaOrigine.Text = dati.TableName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception above lands here, including a missing Rows index on an empty rules
                // table or sheet list. It is logged in full, reported with the workbook path and
                // the application closes.
                Cursor.Current = Cursors.Default;
                _Registratore.Write("FrmMain_Load " + ex.ToString());
                MessageBox.Show("Errore nella lettura del file " + _sPathFileExcel, "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        /// <summary>
        /// Makes the grid a read-only source of drags: no row adding, deleting or column
        /// reordering, one cell selected at a time, and no user resizing. It attaches the four
        /// handlers once; calling it again would attach them twice.
        /// </summary>
        private void InitializeDataGridView()
        {
            try
            {
                dataGridViewExcel.BackgroundColor = Color.LightGray;
                dataGridViewExcel.BorderStyle = BorderStyle.Fixed3D;
                dataGridViewExcel.AllowUserToAddRows = false;
                dataGridViewExcel.AllowUserToDeleteRows = false;
                dataGridViewExcel.AllowUserToOrderColumns = false;

                // Columns must be generated from whichever DataTable FrmMain_Load binds, because
                // the sheet layout differs by content type.
                dataGridViewExcel.AutoGenerateColumns = true;
                dataGridViewExcel.ReadOnly = true;
                dataGridViewExcel.SelectionMode = DataGridViewSelectionMode.CellSelect;
                dataGridViewExcel.MultiSelect = false;

                // AllCells sizes each column to its widest value. DataBindingComplete then caps
                // very wide columns.
                dataGridViewExcel.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                dataGridViewExcel.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
                dataGridViewExcel.AllowUserToResizeColumns = false;
                dataGridViewExcel.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dataGridViewExcel.AllowUserToResizeRows = false;
                dataGridViewExcel.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;

                // The cell style keeps this Font, so it is not disposed here.
                dataGridViewExcel.DefaultCellStyle.Font = new Font(
                    dataGridViewExcel.DefaultCellStyle.Font.FontFamily,
                    10,
                    FontStyle.Regular);
                dataGridViewExcel.RowHeadersDefaultCellStyle.SelectionBackColor = Color.Empty;
                // Headers use white text on black.
                dataGridViewExcel.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
                dataGridViewExcel.ColumnHeadersDefaultCellStyle.BackColor = Color.Black;
                dataGridViewExcel.RowHeadersDefaultCellStyle.BackColor = Color.Black;

                dataGridViewExcel.CellFormatting += new DataGridViewCellFormattingEventHandler(dataGridViewExcel_CellFormatting);
                dataGridViewExcel.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(dataGridViewExcel_DataBindingComplete);
                dataGridViewExcel.MouseMove += new MouseEventHandler(dataGridViewExcel_MouseMove);
                dataGridViewExcel.MouseDown += new MouseEventHandler(dataGridViewExcel_MouseDown);
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("InitializeDataGridView " + ex.ToString()));
            }
        }

        /// <summary>
        /// Colours and fonts are set while each cell is drawn, so changing
        /// _nNumeroRigheIntestazione changes which rows look like headers the next time the grid
        /// repaints.
        /// </summary>
        private void dataGridViewExcel_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Rows above _nNumeroRigheIntestazione are header rows and are drawn bold at 12pt. The
            // Font is created on the first formatting call and kept for the later ones.
            if (e.RowIndex < _nNumeroRigheIntestazione)
            {
                if (_fontIntestazione == null)
                    _fontIntestazione = new Font(
                        dataGridViewExcel.DefaultCellStyle.Font.FontFamily,
                        12,
                        FontStyle.Bold);
                e.CellStyle.Font = _fontIntestazione;
            }
        }

        /// <summary>
        /// Makes the columns not sortable and caps their width after each binding.
        /// </summary>
        private void dataGridViewExcel_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            try
            {
                // Mono sizes AllCells columns before the bound values are in; sizing them again
                // here changes nothing on Windows.
                dataGridViewExcel.AutoResizeColumns();
                foreach (DataGridViewColumn c in dataGridViewExcel.Columns)
                {
                    // Sorting is disabled so rows keep their sheet order; MouseDown reads labels
                    // and samples from fixed row indexes such as Rows[0] and Rows[1].
                    c.SortMode = DataGridViewColumnSortMode.NotSortable;

                    // AutoSizeMode is set to None before Width is set, because an AllCells column
                    // would otherwise have its width recomputed.
                    if (c.Width > COL_MAX_WIDTH_DATAGRIDVIEW) // ridimensiono la larghezza
                    {
                        c.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                        c.Width = COL_MAX_WIDTH_DATAGRIDVIEW;
                    }
                }
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("dataGridViewExcel_DataBindingComplete " + ex.ToString()));
            }
        }

        /// <summary>
        /// Handles binding of another grid, the sender, which shows stored mappings. Its
        /// second-to-last column holds the name of a source column, and that name is used to mark
        /// the matching column in dataGridViewExcel.
        /// </summary>
        private void tmpDataGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            try
            {
                ((System.Windows.Forms.DataGridView)sender).AutoResizeColumns();
                foreach (DataGridViewColumn c in ((System.Windows.Forms.DataGridView)sender).Columns)
                {
                    c.SortMode = DataGridViewColumnSortMode.NotSortable;

                    // Wide columns here are capped at a fixed 450, not at
                    // COL_MAX_WIDTH_DATAGRIDVIEW.
                    if (c.Width > COL_MAX_WIDTH_DATAGRIDVIEW) // ridimensiono la larghezza
                    {
                        c.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                        c.Width = 450;
                    }
                }

                ((System.Windows.Forms.DataGridView)sender).Rows[0].DefaultCellStyle.ForeColor = Color.Blue;

                // The last column is hidden. A grid with no columns gives index -1, which throws,
                // and the catch logs it.
                int col = (((System.Windows.Forms.DataGridView)sender).ColumnCount - 1);

                ((System.Windows.Forms.DataGridView)sender).Columns[col].Visible = false;

                foreach (DataGridViewRow _r in ((System.Windows.Forms.DataGridView)sender).Rows)
                {

                    col = (((System.Windows.Forms.DataGridView)sender).ColumnCount - 2);
                    // Rows with an empty name or with "MAPPATURA" in any letter case are skipped.
                    // For example, a row holding "Importo" turns light green, and a
                    // dataGridViewExcel column named "Importo" turns light blue. A null cell value
                    // throws here, so the rows after it are left uncoloured.
                    if (!_r.Cells[col].Value.ToString().Equals("") && !_r.Cells[col].Value.ToString().ToUpper().Equals("MAPPATURA"))
                    {
                        _r.DefaultCellStyle.BackColor = Color.LightGreen;
                        // A stored name that matches no source column colours nothing.
                        if (dataGridViewExcel.Columns[_r.Cells[col].Value.ToString()] != null)
                            dataGridViewExcel.Columns[_r.Cells[col].Value.ToString()].DefaultCellStyle.BackColor = Color.LightBlue;
                    }
                }
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("tmpDataGrid_DataBindingComplete " + ex.ToString()));
            }
        }

        /// <summary>
        /// Starts the drag only while the left button is held and the pointer has left the box set
        /// in MouseDown. The payload is the string MouseDown built.
        /// </summary>
        private void dataGridViewExcel_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The bit test still passes when other buttons are held together with the left
                // one.
                if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
                {
                    // If the mouse moves outside the rectangle, start the drag.
                    if (dragBoxFromMouseDown != Rectangle.Empty &&
                        !dragBoxFromMouseDown.Contains(e.X, e.Y))
                    {
                        // DoDragDrop blocks until the drop ends or is cancelled. Copy is the only
                        // effect offered, and the textbox handlers always ask for Copy.
                        dataGridViewExcel.DoDragDrop(
                             valueFromMouseDown,
                            DragDropEffects.Copy);
                    }
                }

            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("dataGridViewExcel_MouseMove " + ex.ToString()));
            }
        }

        private void dataGridViewExcel_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // With UseDefaultCursors false, WinForms does not swap in its drag cursors, and this
            // handler sets no cursor itself.
            e.UseDefaultCursors = false;
        }

        /// <summary>
        /// Builds the drag payload as "label|sample". ECONTI and BILANCIO give "ColumnName|",
        /// MODELLO770 gives "ColumnName|index", FATTURE gives "row0|row1", and other content gives
        /// "row0|" or the blank-first-cell form.
        /// </summary>
        private void dataGridViewExcel_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Get the index of the item the mouse is below.
                DataGridView.HitTestInfo info = dataGridViewExcel.HitTest(e.X, e.Y);
                // HitTest returns -1 for header cells and for empty grid space, so a press there
                // clears the drag box.
                if ((info.RowIndex != -1) && (info.ColumnIndex != -1))
                {
                    if ((this._sContenutoFile.Equals(ECONTI)) || (this._sContenutoFile.Equals(BILANCIO)) || (this._sContenutoFile.Equals(MODELLO770)))
                    {
                        // For these content types the label is the DataTable column name, not a
                        // cell value.
                        valueFromMouseDown = dataGridViewExcel.Columns[info.ColumnIndex].Name;

                        valueFromMouseDown += "|";
                        if (this._sContenutoFile.Equals(MODELLO770))
                        {
                            // For 770 the column index is added as the sample. A column already
                            // coloured light blue, that is already mapped, gives a null payload,
                            // and the drag box is reset below.
                            valueFromMouseDown += info.ColumnIndex.ToString();
                            if (dataGridViewExcel.Columns[info.ColumnIndex].DefaultCellStyle.BackColor == Color.LightBlue)
                            {
                                valueFromMouseDown = null;
                            }
                        }
                    }
                    else
                    {
                        // For invoices with a blank first cell, the first non-blank cell from the
                        // top is the label. The sample is the next non-blank cell at or past the
                        // header rows. An all-blank column runs past the last row and throws, and
                        // then no drag starts.
                        if (dataGridViewExcel.Rows[0].Cells[info.ColumnIndex].Value.ToString().Equals(""))
                        {
                            int i = 0;
                            while (dataGridViewExcel.Rows[i].Cells[info.ColumnIndex].Value.ToString().Equals(""))
                            {
                                i++;
                            }

                            valueFromMouseDown = dataGridViewExcel.Rows[i].Cells[info.ColumnIndex].Value;
                            i++;
                            // Example with _nNumeroRigheIntestazione = 3 and the label at row 1:
                            // the scan starts at row 2 and stops at the first non-blank row with
                            // index 3 or more.
                            while (dataGridViewExcel.Rows[i].Cells[info.ColumnIndex].Value.ToString().Equals("") || i < _nNumeroRigheIntestazione)
                            {
                                i++;
                            }

                            valueFromMouseDown += "|" + dataGridViewExcel.Rows[i].Cells[info.ColumnIndex].Value;

                        }
                        else
                        {
                            // For FATTURE the sample is always row 1, whatever
                            // _nNumeroRigheIntestazione holds. A grid with one row throws at
                            // Rows[1], and the catch clears the drag box.
                            valueFromMouseDown = dataGridViewExcel.Rows[0].Cells[info.ColumnIndex].Value;

                            if (_sContenutoFile.Equals(FATTURE))
                            {
                                valueFromMouseDown += "|" + dataGridViewExcel.Rows[1].Cells[info.ColumnIndex].Value;
                            }
                            else
                            {
                                // Other content types send an empty sample, so the format check in
                                // DragDrop receives "".
                                valueFromMouseDown += "|";
                            }
                        }
                    }

                    // Remember the point where the mouse down occurred. 
                    // The DragSize indicates the size that the mouse can move 
                    // before a drag event should be started.                
                    if (valueFromMouseDown != null)
                    {
                        Size dragSize = SystemInformation.DragSize;

                        // Create a rectangle using the DragSize, with the mouse position being
                        // at the center of the rectangle.
                        dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2),
                                                                    e.Y - (dragSize.Height / 2)), dragSize);
                    }
                    else
                    {
                        // No payload, no drag: a box left from an earlier press must not start one.
                        dragBoxFromMouseDown = Rectangle.Empty;
                    }
                }
                else
                {
                    // Reset the rectangle if the mouse is not over a cell.
                    dragBoxFromMouseDown = Rectangle.Empty;
                }
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("dataGridViewExcel_MouseDown " + ex.ToString()));
                // A press that built no payload starts no drag.
                dragBoxFromMouseDown = Rectangle.Empty;
            }
        }

        private void txtcampostruttura_DragEnter(object sender, DragEventArgs e)
        {
            // Any dragged data is accepted on entry. The type and format checks happen in
            // txtcampostruttura_DragDrop.
            e.Effect = DragDropEffects.Copy;
        }

        private void txtcampostruttura_DragOver(object sender, DragEventArgs e)
        {
            // The effect is set again on every move so that it stays Copy over the whole textbox.
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Writes the dragged label into the target textbox when the sample fits the field format,
        /// then updates that field's buttons. Also used by the RAGGIVA, ECONTI and BILANCIO tabs,
        /// since the sender is cast rather than fixed to one textbox.
        /// </summary>
        private void txtcampostruttura_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // The mouse locations are relative to the screen, so they must be 
                // converted to client coordinates.
                Point p = txtCampoStruttura.PointToClient(new Point(e.X, e.Y));

                if (e.Effect == DragDropEffects.Copy)
                {
                    // A non-string payload gives null here, and Split then throws into the catch,
                    // which only logs it.
                    string text = e.Data.GetData(typeof(string)) as string;

                    String[] sText = text.Split('|');

                    // Formato valore campo
                    string sTag = ((TextBox)sender).Tag.ToString();
                    // The Tag is split on '|'. Index 1 is compared with a field path below, and
                    // index 3, when present, is the format that the sample is checked against.
                    string[] sTagDati = sTag.Split('|');

                    // A Tag with fewer than four parts skips the format check, so any sample is
                    // accepted.
                    bool bFormato = true;
                    if (sTagDati.Length >= 4)
                    {
                        bFormato = Function.VerificaFormatoDatoTrascinato(sText[1], sTagDati[3]);
                    }

                    if (bFormato)
                    {
                        ((TextBox)sender).Text = sText[0];
                        // The textbox's parent is cast to TabPage, so the structure textboxes must
                        // sit directly on a tab page.
                        Control ctrlTabPage = ((TextBox)sender).Parent;
                        string sCtrlName = ((TextBox)sender).Name;
                        // The status button is found by name: for example, "txtImporto12" becomes
                        // "btnImporto12", which gets the first image of imgList and is made
                        // visible.
                        sCtrlName = "btn" + sCtrlName.Substring(3);
                        if (((TabPage)ctrlTabPage).Controls.ContainsKey(sCtrlName))
                        {
                            Button btnImmagine = (Button)((TabPage)ctrlTabPage).Controls[sCtrlName];
                            btnImmagine.Image = imgList.Images[0];
                            btnImmagine.Visible = true;
                        }

                        int nOut;
                        // The rule button takes the numeric suffix of the name. For
                        // "btnImporto123", "123" parses and gives "btnregola123". For
                        // "btnImporto12", "o12" fails, so the last two characters give
                        // "btnregola12".
                        bool bValido = int.TryParse(sCtrlName.Substring(sCtrlName.Length - 3), out nOut);
                        if (bValido)
                        {
                            sCtrlName = "btnregola" + sCtrlName.Substring(sCtrlName.Length - 3);
                        }
                        else
                        {
                            sCtrlName = "btnregola" + sCtrlName.Substring(sCtrlName.Length - 2);
                        }

                        if (((TabPage)ctrlTabPage).Controls.ContainsKey(sCtrlName))
                        {
                            Button btnImmagine = (Button)((TabPage)ctrlTabPage).Controls[sCtrlName];

                            // The rule button appears only when one of these two flags is true.
                            // Otherwise an existing button keeps its current visibility.
                            if ((_bFattureSuPiuRighe) || (_bBilancio))
                            {
                                btnImmagine.Visible = true;
                            }
                        }

                        // Applies only to a workbook with a single sheet and a tab not named
                        // "parametri". The matching source column turns light blue, and MouseDown
                        // then refuses to drag that column for MODELLO770.
                        if ((_dtSheetName.Rows.Count == 1) && (((TabPage)ctrlTabPage).Name.ToLower().CompareTo("parametri") != 0)) // caso nuova struttura su foglio excel senza regole
                        {
                            for (int iColumn = 0; iColumn < dataGridViewExcel.Rows[0].Cells.Count; iColumn++)
                            {
                                // FATTURE matches the label against row 0 values and the other
                                // types match it against column names, in the same way MouseDown
                                // built the label.
                                if (this._sContenutoFile.ToLower().Equals(FATTURE))
                                {
                                    if (dataGridViewExcel.Rows[0].Cells[iColumn].Value.ToString().CompareTo(sText[0]) == 0)
                                    {
                                        dataGridViewExcel.Columns[iColumn].DefaultCellStyle.BackColor = Color.LightBlue;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (dataGridViewExcel.Columns[iColumn].Name.ToString().CompareTo(sText[0]) == 0)
                                    {
                                        dataGridViewExcel.Columns[iColumn].DefaultCellStyle.BackColor = Color.LightBlue;
                                        break;
                                    }
                                }
                            }
                        }
                        // A registration date drop is also copied into the next-numbered textbox.
                        // For example, "txtCampo105" becomes "txtCampo106", and "txtCampo05" fails
                        // the three-character parse, so 05 + 1 gives "txtCampo6".
                        if (sTagDati[1].Equals("EstrattoConto.Movimenti.DataRegistrazioneContabile"))
                        {
                            sCtrlName = ((TextBox)sender).Name;
                            bool bValido1 = int.TryParse(sCtrlName.Substring(sCtrlName.Length - 3), out nOut);
                            if (bValido1)
                            {
                                int nSuffisso = Convert.ToInt32(sCtrlName.Substring(sCtrlName.Length - 3, 3));
                                sCtrlName = sCtrlName.Substring(0, sCtrlName.Length - 3) + (nSuffisso + 1).ToString();
                            }
                            else
                            {
                                int nSuffisso = Convert.ToInt32(sCtrlName.Substring(sCtrlName.Length - 2, 2));
                                sCtrlName = sCtrlName.Substring(0, sCtrlName.Length - 2) + (nSuffisso + 1).ToString();
                            }

                            if (((TabPage)ctrlTabPage).Controls.ContainsKey(sCtrlName))
                            {
                                TextBox txtTextBox = (TextBox)((TabPage)ctrlTabPage).Controls[sCtrlName];
                                txtTextBox.Text = sText[0];

                                // The button for the copied field follows the same "txt" to "btn"
                                // rule, so it shows the mapped image as well.
                                sCtrlName = "btn" + sCtrlName.Substring(3);
                                if (((TabPage)ctrlTabPage).Controls.ContainsKey(sCtrlName))
                                {
                                    Button btnImmagine = (Button)((TabPage)ctrlTabPage).Controls[sCtrlName];
                                    btnImmagine.Image = imgList.Images[0];
                                    btnImmagine.Visible = true;
                                }

                            }
                        }

                        // Set only after a drop passes the format check; a rejected drop leaves it
                        // unchanged.
                        _bModificato = true;
                    }
                    else
                    {
                        // The message quotes the rejected sample, sText[1].
                        string sMessaggio = "Il dato " + sText[1] + " non e' compatibile con il formato del campo !!!";
                        MessageBox.Show(sMessaggio, "Controllo formato campo", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("txtcampostruttura_DragDrop " + ex.ToString()));
            }

        }

        /// <summary>
        /// A right click shows the button's name in a message box. A left click does nothing in
        /// this handler.
        /// </summary>
        private void btnRegola_MouseDown(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Right:
                    {
                        MessageBox.Show(((System.Windows.Forms.Button)sender).Name, "btnRegola_MouseDown", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    }
                case MouseButtons.Left:
                    {
                        break;
                    }
            }
        }
    }
}
