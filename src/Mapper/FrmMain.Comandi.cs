/*
 * Links a mapping structure, shown as tab pages of tagged TextBoxes and ComboBoxes, to the sheets
 * of an Excel workbook shown in dataGridViewExcel. Each field control carries a Tag split on '|':
 * the first segment picks the red or blue border drawn in tabPage_Paint, and the second is the key
 * matched against mapping rows in the Compila methods and shown on F1. ComboBox handlers pick the
 * sheet whose DataTable is bound to the grid, loading it into dataSetExcel on first use, and write
 * the sheet name into the tab Tags. Change handlers set _bModificato, which the exit path reads to
 * decide whether to ask before calling the save handler. Saving branches on _sContenutoFile and
 * renames the saved sheet through Function when a branch reports success. Both the form-closing
 * handler and the Escape key route to the same exit path, which ends the application.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using VelveDex;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Mapper
{
    public partial class FrmMain : Form
    {
        #region Metodi

        /// <summary>
        /// Compila l'intestazione di mappatura dell'estratto conto
        /// </summary>
        /// <param name="dtValori"></param>
        private void CompilaTextBoxStrutturaEstrattoConto(DataTable dtValori)
        {

            // Rows of dtValori are read by position: column 0 is a grid column index as text ("-1"
            // means unmapped), column 1 is the text written into the TextBox, and column 2 is
            // matched against the second '|' segment of the TextBox Tag. Any exception stops the
            // fill at that point and is only logged, so TextBoxes after it keep their old text.
            // Causes include a Tag without '|', a non-numeric column 0, or an index past the
            // grid's columns.
            try
            {
                _Registratore.Write("---------------------------------------------------------------------------------");
                _Registratore.Write("CompilaTextBoxStrutturaEstrattoConto ENTRO valori da scrivere " + dtValori.Rows.Count.ToString());

                foreach (TabPage tabPage in this.tabCtrlStruttura.TabPages)
                {
                    // Tab pages named "parametri", in any letter case, are skipped; on every other
                    // tab only TextBoxes that have a Tag take part.
                    if (tabPage.Name.ToLower().CompareTo("parametri") != 0)
                    {
                        _Registratore.Write("\t Valorizzo i dati presenti nel tab " + tabPage.Name.ToString());
                        foreach (Control control in tabPage.Controls)
                        {
                            if (control is TextBox && ((TextBox)control).Tag != null)
                            {
                                string valoreTag = ((TextBox)control).Tag.ToString();
                                string[] valoriTag = valoreTag.Split('|');
                                foreach (DataRow riga in dtValori.Rows)
                                {
                                    // Rows marked "-1" in column 0 never fill a TextBox. Example:
                                    // Tag "obbligatorio|Totale" and row ("4", "Importo", "Totale")
                                    // give the TextBox the text "Importo" and, with a single
                                    // sheet, colour grid column 4.
                                    if (riga.ItemArray[0].ToString().CompareTo("-1") != 0 && riga.ItemArray[2].ToString().CompareTo(valoriTag[1]) == 0)
                                    {
                                        ((TextBox)control).Text = riga.ItemArray[1].ToString();
                                        ((TextBox)control).Refresh();
                                        _Registratore.Write("\t\t 2 Assegno valore " + riga.ItemArray[1].ToString() + " a " + ((TextBox)control).Name.ToString() + " tab " + tabPage.Name.ToString());
                                        // The button name is "btn" plus the TextBox name without
                                        // its first three characters, so "txtTotale" gives
                                        // "btnTotale"; a TextBox name shorter than three
                                        // characters throws here.
                                        string nomeBottone = "btn" + ((TextBox)control).Name.Substring(3);
                                        //Cerco il bottone associato alla textbox e imposto l'immagine per dare un feedback che il campo è mappato
                                        if (tabPage.Controls.ContainsKey(nomeBottone))
                                        {
                                            Button buttonRif = (Button)tabPage.Controls[nomeBottone];
                                            // The first ImageList image marks the field as mapped.
                                            // The button is made visible only in operation mode
                                            // "M"; in other modes its visibility is left as it
                                            // was.
                                            buttonRif.Image = imgList.Images[0];
                                            if (_sTipoOperazione.ToUpper().CompareTo("M") == 0)
                                            {
                                                buttonRif.Visible = true;
                                                _Registratore.Write("\t\t 2 visualizzo " + buttonRif.Name.ToString());
                                            }
                                            //COLORO LA COLONNA DEL DATAGRIDVIEW SOLO SE IL FILE HA UN SOLO FOGLIO
                                            if (_dtSheetName.Rows.Count == 1)
                                            {
                                                // Column 0 must hold a number to convert. A negative
                                                // value other than "-1" passes the earlier check but
                                                // leaves the grid uncoloured.
                                                int nNumeroColonnaDaColorare = Convert.ToInt32(riga.ItemArray[0]);
                                                if (nNumeroColonnaDaColorare >= 0)
                                                { 
                                                    // The index is used directly on the bound grid's
                                                    // columns, so it must be below the column count of
                                                    // the sheet being shown.
                                                    dataGridViewExcel.Columns[nNumeroColonnaDaColorare].DefaultCellStyle.BackColor = Color.LightBlue;
                                                    _Registratore.Write("\t\t 2 Colorata colonna " + nNumeroColonnaDaColorare.ToString());
                                                }
                                            }
                                        }
                                        // Deleting the matched row and leaving the row loop at
                                        // once means each TextBox takes at most one row, the first
                                        // match in table order. The loop is left right away
                                        // because the row collection is being enumerated.
                                        riga.Delete();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                _Registratore.Write("CompilaTextBoxStrutturaEstrattoConto ESCO");
                _Registratore.Write("---------------------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                _Registratore.Write(String.Format("CompilaTextBoxStrutturaEstrattoConto " + ex.ToString()));
            }

        }

        /// <summary>
        /// Compila l'intestazione di mappatura del bilancio
        /// </summary>
        /// <param name="dtValori"></param>
        private void CompilaTextBoxStrutturaBilancio(DataTable dtValori)
        {

            // Same matching as CompilaTextBoxStrutturaEstrattoConto, with only the log text
            // differing. Rows are read by position (column index, value, key), and a row whose key
            // equals the TextBox's second Tag segment fills it unless its column 0 is "-1". Any
            // exception ends the fill and is only logged.
            try
            {
                _Registratore.Write("---------------------------------------------------------------------------------");
                _Registratore.Write("CompilaTextBoxStrutturaBilancio ENTRO valori da scrivere " + dtValori.Rows.Count.ToString());

                foreach (TabPage tabPage in this.tabCtrlStruttura.TabPages)
                {
                    if (tabPage.Name.ToLower().CompareTo("parametri") != 0)
                    {
                        _Registratore.Write("\t Valorizzo i dati presenti nel tab " + tabPage.Name.ToString());
                        foreach (Control control in tabPage.Controls)
                        {
                            if (control is TextBox && ((TextBox)control).Tag != null)
                            {
                                string valoreTag = ((TextBox)control).Tag.ToString();
                                string[] valoriTag = valoreTag.Split('|');
                                foreach (DataRow riga in dtValori.Rows)
                                {
                                    if (riga.ItemArray[0].ToString().CompareTo("-1") != 0 && riga.ItemArray[2].ToString().CompareTo(valoriTag[1]) == 0)
                                    {
                                        ((TextBox)control).Text = riga.ItemArray[1].ToString();
                                        ((TextBox)control).Refresh();
                                        _Registratore.Write("\t\t 2 Assegno valore " + riga.ItemArray[1].ToString() + " a " + ((TextBox)control).Name.ToString() + " tab " + tabPage.Name.ToString());
                                        // The paired button is found by swapping the first three
                                        // characters of the TextBox name for "btn".
                                        string nomeBottone = "btn" + ((TextBox)control).Name.Substring(3);
                                        //Cerco il bottone associato alla textbox e imposto l'immagine per dare un feedback che il campo è mappato
                                        if (tabPage.Controls.ContainsKey(nomeBottone))
                                        {
                                            Button buttonRif = (Button)tabPage.Controls[nomeBottone];
                                            buttonRif.Image = imgList.Images[0];
                                            if (_sTipoOperazione.ToUpper().CompareTo("M") == 0)
                                            {
                                                buttonRif.Visible = true;
                                                _Registratore.Write("\t\t 2 visualizzo " + buttonRif.Name.ToString());
                                            }
                                            //COLORO LA COLONNA DEL DATAGRIDVIEW SOLO SE IL FILE HA UN SOLO FOGLIO
                                            if (_dtSheetName.Rows.Count == 1)
                                            {
                                                // Column 0 must convert to an int; only indices of 0
                                                // and up colour a grid column, in light blue.
                                                int nNumeroColonnaDaColorare = Convert.ToInt32(riga.ItemArray[0]);
                                                if (nNumeroColonnaDaColorare >= 0)
                                                {
                                                    dataGridViewExcel.Columns[nNumeroColonnaDaColorare].DefaultCellStyle.BackColor = Color.LightBlue;
                                                    _Registratore.Write("\t\t 2 Colorata colonna " + nNumeroColonnaDaColorare.ToString());
                                                }
                                            }
                                        }
                                        // The matched row is deleted and the loop left, so no
                                        // TextBox takes more than one row.
                                        riga.Delete();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                _Registratore.Write("CompilaTextBoxStrutturaBilancio ESCO");
                _Registratore.Write("---------------------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                _Registratore.Write(String.Format("CompilaTextBoxStrutturaBilancio " + ex.ToString()));
            }

        }

        #endregion

        #region Events

        /// <summary>
        /// Intercetta l'evento di paint dei tabPage:
        /// aggiorna il bordo dei controlli tabpage (Textbox) con il giusto colore in base al tipo di campo:
        /// rosso per i campi obbligatori
        /// blu per i campi alternativi
        /// nessuno aggiornamento dei bordi per i campi facoltativi
        /// </summary>
        public void tabPage_Paint(object sender, PaintEventArgs e)
        {
            // The sender must be a TabPage. Borders are drawn on the tab page's own surface around
            // each tagged TextBox, and they are redrawn on every repaint of that page.
            try
            {
                Rectangle rectangleControl = new Rectangle();
                foreach (Control control in ((TabPage)sender).Controls)
                {
                    if (control is TextBox && ((TextBox)control).Tag != null)
                    {
                        string valoreTag = ((TextBox)control).Tag.ToString();
                        string[] valoriTag = valoreTag.Split('|');
                        // Only the first Tag segment is read here, so a Tag without '|' still
                        // works. "obbligatorio" gives red, "alternativo" gives blue, and any other
                        // text draws nothing; the comparison is case-sensitive.
                        rectangleControl = control.Bounds;

                        //DISEGNO IL BORDO IN BASE ALLA TIPOLOGIA DEL CONTROLLO
                        if (valoriTag[0].CompareTo("obbligatorio") == 0)
                        {
                            // Inflate(3, 3) widens the rectangle by 3 pixels on each side, so
                            // bounds at (10, 20) sized 100×20 become (7, 17) sized 106×26 and the
                            // border sits just outside the TextBox.
                            rectangleControl.Inflate(3, 3);
                            ControlPaint.DrawBorder(e.Graphics, rectangleControl, Color.Red, ButtonBorderStyle.Solid);
                            Application.DoEvents();
                        }
                        else if (valoriTag[0].CompareTo("alternativo") == 0)
                        {
                            rectangleControl.Inflate(3, 3);
                            ControlPaint.DrawBorder(e.Graphics, rectangleControl, Color.Blue, ButtonBorderStyle.Solid);
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                // A failure is logged, and the remaining TextBoxes of the tab get no border on
                // this repaint.
                _Registratore.Write(String.Format("tabPage_Paint " + excp.ToString()));
            }
        }

        private void tabCtrlStruttura_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Intercetta il disegno dei TabPage scrivendo in grassetto il titolo di quello selezionato
        /// </summary>
        private void tabCtrlStruttura_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The event is raised only when the TabControl's DrawMode is owner-drawn. Each header
            // text is drawn in black, 3 pixels right of and below the top-left of its bounds. Only
            // the header whose index equals SelectedIndex uses a bold copy of the control's font.
            try
            {
                if (e.Index == this.tabCtrlStruttura.SelectedIndex)
                {
                    // The bold Font is disposed once the title is drawn.
                    using (Font fontGrassetto = new Font(tabCtrlStruttura.Font, FontStyle.Bold))
                        e.Graphics.DrawString(tabCtrlStruttura.TabPages[e.Index].Text,
                            fontGrassetto, Brushes.Black, new PointF(e.Bounds.X + 3, e.Bounds.Y + 3));
                }
                else
                {
                    e.Graphics.DrawString(tabCtrlStruttura.TabPages[e.Index].Text,
                        tabCtrlStruttura.Font, Brushes.Black, new PointF(e.Bounds.X + 3, e.Bounds.Y + 3));
                }
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                _Registratore.Write(String.Format("tabCtrlStruttura_DrawItem " + ex.ToString()));
            }

        }

        /// <summary>
        /// Intercetta il click sul TabPage mostrando il datagridview correlato al tabPage selezionato
        /// </summary>
        private void tabCtrlStruttura_Click(object sender, EventArgs e)
        {

            try
            {
                // For ECONTI, BILANCIO and MODELLO770 content the click leaves the grid and the
                // source label untouched.
                if (_sContenutoFile.Equals(ECONTI) || _sContenutoFile.Equals(BILANCIO) || _sContenutoFile.Equals(MODELLO770))
                {
                    return;
                }

                // The sender must be the structure TabControl with at least two tabs: tab 0 holds
                // the ComboBox tagged for the invoice sheet and tab 1 the one tagged for the
                // clients sheet. With fewer tabs the lookup throws and the click is only logged.
                int activeTab = ((TabControl)sender).SelectedIndex;
                TabPage selectedTab = ((TabControl)sender).SelectedTab;

                string sourceSheet = String.Empty, sFoglioFatture = String.Empty;

                //Ricavo il nome del foglio di lavoro originale
                TabPage TabFatture = ((TabControl)sender).TabPages[0];
                string tag;
                // The ComboBox is found by its Tag, compared in lower case, and its displayed Text
                // is taken as the sheet name. If no ComboBox matches, the name stays empty.
                foreach (Control control in TabFatture.Controls)
                {
                    tag = "selezione foglio dati fatture";
                    if (control is ComboBox && ((ComboBox)control).Tag != null && ((ComboBox)control).Tag.ToString().ToLower().CompareTo(tag) == 0)
                    {
                        sFoglioFatture = ((ComboBox)control).Text.ToString();
                        break;
                    }
                }

                //Ricavo il nome del foglio di lavoro dei clienti
                string sFoglioClienti = string.Empty;
                TabPage TabClienti = ((TabControl)sender).TabPages[1];
                foreach (Control control in TabClienti.Controls)
                {
                    tag = "selezione foglio dati clienti";
                    if (control is ComboBox && ((ComboBox)control).Tag != null && ((ComboBox)control).Tag.ToString().ToLower().CompareTo(tag) == 0)
                    {
                        sFoglioClienti = ((ComboBox)control).Text.ToString();
                        break;
                    }
                }

                // Tab 1 shows the clients sheet; every other tab, tab 0 included, shows the
                // invoice sheet.
                if (activeTab == 1)
                {
                    //Se gestisco l'intestazione dei clienti mostro l'origine mappata
                    sourceSheet = sFoglioClienti;
                    bool bVisibile = false;
                    // The first/last row ComboBox and its label are shown only when
                    // _bFattureSuPiuRighe is set and both tabs name the same sheet; in every other
                    // case they are hidden. For example, invoices on "Foglio1" and clients on
                    // "Foglio2" hide them.
                    if (_bFattureSuPiuRighe)
                    {
                        if (sFoglioClienti.Equals(sFoglioFatture))
                        {
                            bVisibile = true;
                        }                    
                    }

                    foreach (Control control in selectedTab.Controls)
                    {
                        if (control is ComboBox && ((ComboBox)control).Tag != null && ((ComboBox)control).Tag.ToString().ToLower().CompareTo("selezione primo ultimo rigo") == 0)
                        {
                            ((ComboBox)control).Visible = bVisibile;
                        }
                        if (control is Label && ((Label)control).Tag != null && ((Label)control).Tag.ToString().ToLower().CompareTo("selprimoultimorigo") == 0)
                        {
                            ((Label)control).Visible = bVisibile;
                        }
                    }
                }
                else
                {
                    sourceSheet = sFoglioFatture;
                }

                // The grid is bound to the dataSetExcel table named after the chosen sheet. A name
                // with no matching table yields null, which clears the grid, while the label still
                // shows the name.
                dataGridViewExcel.DataSource = dataSetExcel.Tables[sourceSheet];
                dataGridViewExcel.Refresh();
                this.lblStrutturaOrigine.Text = sourceSheet;
            }
            catch (Exception ex)
            {
                _Registratore.Write(String.Format("tabCtrlStruttura_Click " + ex.ToString()));
            }
        }

        private void toolStripBtnImpostazioni_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Esce dalla maschera
        /// </summary>
        private void toolStripBtnEsci_Click(object sender, EventArgs e)
        {
            // When a save is forced, it runs without asking. Otherwise the user is asked only if
            // something changed. In both cases the application exits afterwards, whatever the save
            // outcome. In view mode "V" nothing is saved, as the hidden Save buttons say.
            if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                _Registratore.Write("Visualizzazione: non salvo");
            else if (_bForzaSalvataggio)
            {
                this.toolStripBtnSalva_Click(sender, e);
                _Registratore.Write("Salvo configurazione per modifica regole campi");
            }
            else
            {
                // With nothing modified, the application exits without a prompt; answering No
                // leaves the changes unsaved.
                if (_bModificato)
                {
                    //Indico se voglio salvare la situazione corrente
                    DialogResult dlrRes = MessageBox.Show("Vuoi salvare le modifiche ?", "Mapper", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dlrRes.Equals(DialogResult.Yes))
                    {
                        this.toolStripBtnSalva_Click(sender, e);
                        _Registratore.Write("Salvo configurazione");
                    }
                }
            }

            _Registratore.Write("ESCO dal mapper");
            // Application.Exit closes the forms with CloseReason.ApplicationExitCall, so
            // FrmMain_FormClosing does not route back into this method.
            Application.Exit();
        }

        /// <summary>
        /// Salva la struttura e le eventuali regole scritte sul datagridview
        /// </summary>
        private void toolStripBtnSalva_Click(object sender, EventArgs e)
        {
            try
            {

                // bCheck turns true only when a branch reports a completed save, and it alone
                // decides whether the saved sheet is renamed at the end. Content types not listed
                // below fall through with bCheck false and nothing written.
                bool bCheck = false;
                Cursor.Current = Cursors.WaitCursor;
                string sPathFileSalvato = string.Empty;
                _Registratore.Write("---------------------------------------------------------------------------------");
                _Registratore.Write("toolStripBtnSalva entro salvataggio");
                if (_sContenutoFile.Equals(FATTURE))
                {
                    // PreparaDatiDaSalvare builds the mapping from the tabs and the grid. A null
                    // result ends the save without any message.
                    DataTable dtPerSalvataggio = Function.PreparaDatiDaSalvare(this.tabCtrlStruttura, this.dataGridViewExcel, this.dataSetExcel);

                    if (dtPerSalvataggio != null)
                    {
                        //Esco se non è stato mappato neanche un campo
                        string sFiltro = "NumeroColonna >= 0";
                        // The filter keeps rows whose NumeroColonna is 0 or more, that is, fields
                        // bound to a grid column. With none, the user is asked whether to save an
                        // incomplete map.
                        DataRow[] drFoglieArray = dtPerSalvataggio.Select(sFiltro);
                        if (drFoglieArray.Length > 0)
                        {
                            int nControlloRes = Function.ControlloCampiObbligatori(dtPerSalvataggio);

                            // Only results 3 and 1 lead to a save, writing "salvato" and
                            // "salvatoincompleto" into the result file respectively. Any other
                            // value from ControlloCampiObbligatori saves nothing and shows no
                            // message here.
                            if (nControlloRes == 3 || nControlloRes == 1)
                            {
                                //Scrivo il foglio delle regole nel file excel specificato
                                bool bRes = Function.ScriviFoglioRegole(this._sPathFileExcel, dtPerSalvataggio, _dtRegoleCampi, _wb);
                                if (bRes)
                                {
                                    // The result file is overwritten, not appended to. It, the
                                    // completion message and the reset of the modified flag
                                    // follow only a rules sheet written successfully.
                                    StreamWriter srw = new StreamWriter(_sPathFileEsito, false);
                                    if (nControlloRes == 3)
                                    {
                                        srw.WriteLine("salvato");
                                    }
                                    else
                                    {
                                        srw.WriteLine("salvatoincompleto");
                                    }
                                    srw.Flush();
                                    srw.Close();
                                    MessageBox.Show("Salvataggio terminato.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    _bModificato = false;
                                    bCheck = true;
                                }
                                else
                                    MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }                          
                        }
                        else
                        {
                            string sMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n" +
                                          "Occorre mappare la Partita Iva oppure il Codice Fiscale nei dati anagrafici.\n" +
                                          "Si desidera salvare comunque ?\n\n" +
                                          "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; " +
                                          "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n" +
                                          "Con \"No\" la mappa non viene salvata.";

                            // No is the default button, so pressing Enter leaves the map unsaved.
                            DialogResult dlrRes = MessageBox.Show(sMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                            if (dlrRes == DialogResult.Yes)
                            {
                                //Scrivo il foglio delle regole nel file excel specificato
                                if (Function.ScriviFoglioRegole(this._sPathFileExcel, dtPerSalvataggio, _dtRegoleCampi, _wb))
                                {
                                    // On this path the result file always reads
                                    // "salvatoincompleto", and unlike the path above no completion
                                    // message is shown.
                                    StreamWriter srw = new StreamWriter(_sPathFileEsito, false);
                                    srw.WriteLine("salvatoincompleto");
                                    srw.Flush();
                                    srw.Close();
                                    _bModificato = false;
                                    bCheck = true;
                                }
                                else
                                    MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
                else if (_sContenutoFile.Equals(ECONTI))
                {
                    //Prelevo il numero di righe di intestazione del titolo estratto conto
                    foreach (Control control in this.tabCtrlStruttura.TabPages["Movimenti"].Controls)
                    {
                        // The TextBox is found by its name on the tab keyed "Movimenti". If no
                        // such TextBox exists, _nNumeroRigheIntestazione keeps its previous value.
                        if (control is TextBox && control.Name.Equals("txtNumeroRigheIntestazione"))
                        {
                            // The header row count is read from a TextBox on the named tab. An
                            // empty box (header unticked) counts as 0; other text that is not a
                            // number throws, and the catch then skips the save with a message.
                            _nNumeroRigheIntestazione = control.Text.Length == 0 ? 0 : Convert.ToInt32(control.Text);
                            break;
                        }
                    }
                    bCheck = SalvaEstrattoConto();
                }

                else if (_sContenutoFile.Equals(BILANCIO))
                {
                    //Prelevo il numero di righe di intestazione del bilancio
                    foreach (Control control in this.tabCtrlStruttura.TabPages["Bilancio"].Controls)
                    {
                        // Same header-row read as in the estratto conto branch, taken from the tab
                        // keyed "Bilancio".
                        if (control is TextBox && control.Name.Equals("txtNumeroRigheIntestazione"))
                        {
                            _nNumeroRigheIntestazione = control.Text.Length == 0 ? 0 : Convert.ToInt32(control.Text);
                            break;
                        }
                    }
                    bCheck = SalvaBilancio();
                }
                else if (_sContenutoFile.Equals(MODELLO770))
                {
                    if (this._sTipoOperazione.ToUpper().Equals("N"))
                    {
                        sPathFileSalvato = _sPathFileXMLFepa.Substring(0, _sPathFileXMLFepa.LastIndexOf('.'));
                        sPathFileSalvato += "_map.xlsx";
                    }
                    else
                    {
                        sPathFileSalvato = _sPathFileXMLFepa;
                    }

                    //Prelevo numero di righe di intestazione del modello770
                    foreach (Control control in this.tabCtrlStruttura.TabPages["Parametri"].Controls)
                    {
                        // For modello 770 the header row count comes from the tab keyed
                        // "Parametri", and the save is given _sPathFileExcel.
                        if (control is TextBox && control.Name.Equals("txtNumeroRigheIntestazione"))
                        {
                            _nNumeroRigheIntestazione = control.Text.Length == 0 ? 0 : Convert.ToInt32(control.Text);
                            break;
                        }
                    }
                    bCheck = SalvaModello770(this._sPathFileExcel);
                }
                else if (_sContenutoFile.Equals(RAGGIVA))
                {
                     //Prelevo il numero di righe di intestazione dei raggruppamenti iva 
                    foreach (Control control in this.tabCtrlStruttura.TabPages["Dati Raggiva"].Controls)
                    {
                        // Raggruppamenti IVA take the header row count from the tab keyed "Dati
                        // Raggiva".
                        if (control is TextBox && control.Name.Equals("txtNumeroRigheIntestazione"))
                        {
                            _nNumeroRigheIntestazione = control.Text.Length == 0 ? 0 : Convert.ToInt32(control.Text);
                            break;
                        }
                    }
                    bCheck = SalvaRaggruppamentiIva();
                }

                // The cursor is restored here on the normal path; after an exception the catch
                // restores it instead.
                Cursor.Current = Cursors.Default;
                //Se il salvataggio è andato a buon fine rinomino il foglio per evidenziare il salvataggio
                if (bCheck)
                {
                    // Modello 770 is renamed through both _wb and _wbModello770; every other
                    // content type renames the saved sheet in _wb alone.
                    if (_sContenutoFile.Equals(MODELLO770))
                    {
                        Function.RinominaMappatura770(this._sPathFileExcel, _wb, _wbModello770);
                    }
                    else
                    {
                        Function.RinominaFoglioSalvato(this._sPathFileExcel, _wb);
                    }
                }
    
                _Registratore.Write("toolStripBtnSalva ESCO");
                _Registratore.Write("---------------------------------------------------------------------------------");

            }
            catch (Exception excp)
            {
                // Any exception is logged and the user sees the generic save error, and no rename
                // follows. Causes include non-numeric header text or a failed write of the result
                // file.
                _Registratore.Write(String.Format("toolStripBtnSalva_Click " + excp.ToString()));
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Visualizza il nome del campo del file xml associato
        /// </summary>
        private void txtCampoStruttura_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 shows the second '|' segment of the sender TextBox's Tag. There is no try block
            // here, so a null Tag or one without '|' throws out of the handler.
            if (e.KeyCode == Keys.F1)
            {
                //Prelevo variabile tag del campo controllo su cui ho premuto il tasto
                string valoreTag = ((TextBox)sender).Tag.ToString();
                string[] valoriTag = valoreTag.Split('|');
                MessageBox.Show(valoriTag[1], "Campo XMLFepaAssociato", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Intercetta la chiusura del file tramite il tasto X o cn il tasto ESC
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes started by the user, such as the X button, go through the exit path.
            // Closes from Application.Exit carry another reason and pass straight through, and the
            // close is never cancelled here.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.toolStripBtnEsci_Click(sender, e);
            }
        }

        /// <summary>
        /// Intercetta la pressione di un tasto sul form
        /// </summary>
        private void FrmMain_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape reaches this form-level handler while a child control has focus only if the
            // form's KeyPreview is on.
            if (e.KeyCode == Keys.Escape)
            {
                this.toolStripBtnEsci_Click(sender, e);
            }
        }

        /// <summary>
        /// Specifica che è avvenuta una modifica nel campo dell'intestazione della fattura
        /// </summary>
        private void checkBox1_Click(object sender, EventArgs e)
        {
            // _bModificato is read by toolStripBtnEsci_Click to decide whether to ask about
            // saving, and a completed fatture save clears it.
            _bModificato = true;
        }

        /// <summary>
        /// Specifica che è avvenuta una modifica nel campo dell'intestazione della fattura
        /// </summary>
        private void cmbTipoFattura_Click(object sender, EventArgs e)
        {
            // Any click on the ComboBox counts as a change, even if the selection stays the same.
            _bModificato = true;
        }

        /// <summary>
        /// Specifica che è avvenuta una modifica nel campo del foglio dati del bilancio
        /// </summary>
        private void cmbFoglioBilancio_Click(object sender, EventArgs e)
        {
            // A click alone marks a change; the sheet switch itself is handled in
            // cmbFoglioBilancio_SelectedIndexChanged.
            _bModificato = true;
        }

        /// <summary>
        /// Specifica che è avvenuta una modifica nel campo del foglio dati del modello770
        /// </summary>
        private void cmbFoglioModello770_Click(object sender, EventArgs e)
        {
            // A click alone marks a change; the sheet switch is handled in
            // cmbFoglioModello770_SelectedIndexChanged.
            _bModificato = true;
        }

        /// <summary>
        /// Cambio della combobox dei fogli dati del bilancio
        /// </summary>
        private void cmbFoglioBilancio_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The ComboBox must sit directly on a TabPage with a non-null Tag and must have a Tag
            // itself. Otherwise the cast or ToString throws and the change is only logged.
            try
            {
                //Prelevo variabile tag del tab che contiene la combobox
                TabPage tabPage = (TabPage)((ComboBox)sender).Parent;
                string valoreTag = tabPage.Tag.ToString();
                string[] valoriTag = valoreTag.Split('|');

                // Se è stato mappato correttamente il campo di ricerca, effettuo la mappatura dei dati sul datagridview e la copia nei controlli
                if (((ComboBox)sender).Tag.ToString().ToLower().CompareTo("selezione foglio dati bilancio") == 0)
                {
                    // The grid is first bound to the dataSetExcel table named after the selected
                    // sheet. When there is none yet, the sheet is read from the workbook, added to
                    // the set and bound again, so later picks of the same sheet reuse it.
                    this.dataGridViewExcel.DataSource = dataSetExcel.Tables[((ComboBox)sender).Text];
                    if (dataGridViewExcel.DataSource == null)
                    {
                        DataTable dtDatiCompletiFoglio = new DataTable();
                        //Leggo il contenuto del foglio excel corrente
                        dtDatiCompletiFoglio = Function.LeggiFoglioExcelDatiFatture(_sPathFileExcel, ((ComboBox)sender).Text, _wb);
                        // The table read from the workbook is found again by name only if it
                        // carries the sheet name as its table name.
                        dataSetExcel.Tables.Add(dtDatiCompletiFoglio);
                        this.dataGridViewExcel.DataSource = dataSetExcel.Tables[((ComboBox)sender).Text];
                    }
                    dataGridViewExcel.Refresh();
                    // The sheet name is kept in lower case, while the label keeps the displayed
                    // case.
                    _sNomeFoglioDatiBilancio = ((ComboBox)sender).Text.ToLower();
                    this.lblStrutturaOrigine.Text = ((ComboBox)sender).Text;

                    foreach (TabPage item in tabCtrlStruttura.TabPages)
                    {
                        // Every tab except "dati fornitori" and "dati clienti" (names in any case)
                        // gets the containing tab's first Tag segment joined to the sheet name,
                        // the containing tab included. With tab Tag "bil|Foglio1" and "Foglio2"
                        // chosen, each such tab gets "bil|Foglio2".
                        if  (item.Name.ToLower().CompareTo("dati fornitori") != 0 &&
                             item.Name.ToLower().CompareTo("dati clienti") != 0)
                        {
                            item.Tag = valoriTag[0] + "|" + ((ComboBox)sender).Text;
                        }                      
                    }                  
                }
               
                // Pending window messages are processed twice before returning, whether or not the
                // ComboBox Tag matched.
                Application.DoEvents();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                _Registratore.Write(String.Format("cmbFoglioBilancio_SelectedIndexChanged " + ex.ToString()));
            }
        }

        /// <summary>
        /// Cambio della combobox dei fogli dati del modello770
        /// </summary>
        private void cmbFoglioModello770_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Mirrors cmbFoglioBilancio_SelectedIndexChanged for the modello 770 sheet ComboBox,
            // with the same requirements on the parent TabPage Tag and the ComboBox Tag.
            try
            {
                //Prelevo variabile tag del tab che contiene la combobox
                TabPage tabPage = (TabPage)((ComboBox)sender).Parent;
                string valoreTag = tabPage.Tag.ToString();
                string[] valoriTag = valoreTag.Split('|');

                // Se è stato mappato correttamente il campo di ricerca, effettuo la mappatura dei dati sul datagridview e la copia nei controlli
                if (((ComboBox)sender).Tag.ToString().ToLower().CompareTo("selezione foglio dati modello770") == 0)
                {
                    // A sheet table already in dataSetExcel is reused; otherwise it is read from
                    // _wb with the same reader used for invoice sheets and cached in the set.
                    this.dataGridViewExcel.DataSource = dataSetExcel.Tables[((ComboBox)sender).Text];
                    if (dataGridViewExcel.DataSource == null)
                    {
                        DataTable dtDatiCompletiFoglio = new DataTable();
                        //Leggo il contenuto del foglio excel corrente
                        dtDatiCompletiFoglio = Function.LeggiFoglioExcelDatiFatture(_sPathFileExcel, ((ComboBox)sender).Text, _wb);
                        dataSetExcel.Tables.Add(dtDatiCompletiFoglio);
                        this.dataGridViewExcel.DataSource = dataSetExcel.Tables[((ComboBox)sender).Text];
                    }
                    dataGridViewExcel.Refresh();
                    // The sheet name is stored lower-cased in _sNomeFoglioDatiModello770, while
                    // the label keeps its displayed case.
                    _sNomeFoglioDatiModello770 = ((ComboBox)sender).Text.ToLower();
                    this.lblStrutturaOrigine.Text = ((ComboBox)sender).Text;

                    foreach (TabPage item in tabCtrlStruttura.TabPages)
                    {
                        if (item.Name.ToLower().CompareTo("dati fornitori") != 0 &&
                             item.Name.ToLower().CompareTo("dati clienti") != 0)
                        {
                            // Every tab other than "dati fornitori" and "dati clienti" has its Tag
                            // rewritten with the containing tab's first segment and the sheet just
                            // chosen.
                            item.Tag = valoriTag[0] + "|" + ((ComboBox)sender).Text;
                        }
                    }
                }

                Application.DoEvents();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                _Registratore.Write(String.Format("cmbFoglioModello770_SelectedIndexChanged " + ex.ToString()));
            }
        }

        #endregion
    }
}
