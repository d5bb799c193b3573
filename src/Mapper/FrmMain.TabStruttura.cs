/*
 * Builds and saves the structure-mapping tabs of the main form, where each field of a record
 * layout gets a label, a read-only drop-target text box and two small buttons.
 * ConfiguraTabStruttura creates one tab per distinct TabStruttura value and lays out the controls
 * on a row/column grid decoded from OrdineText. Each control's Tag carries '|'-separated data that
 * later code splits, so the Tag layouts must stay in step. AggiornaStatoBottoniRegole is meant to
 * run after the tabs exist: it finds each text box's rule button by rebuilding the button name
 * from the text box name and marks it when a matching row is in _dtRegoleCampi.
 * SalvaRaggruppamentiIva writes the rules sheet, then an outcome file, then the template sheet.
 */
using System;
using System.IO;      
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using VelveDex;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using BorderStyle = System.Windows.Forms.BorderStyle;

namespace Mapper
{
    public partial class FrmMain : Form
    {
        #region Funzioni di utilita'
        /// <summary>
        /// Returns true only when the data was prepared, at least one row was mapped and the rules
        /// sheet was written; each failure path returns false, and only a successful save clears
        /// _bModificato.
        /// </summary>
        private bool SalvaRaggruppamentiIva()
        {
            bool bEsito = false;

            try
            {
                DataTable dtStruttura;
                string sCondition;
                DataRow[] drStruttura;

                // A null table makes the method return false with no message shown from here, so
                // any user message for that case comes from the preparing call.
                dtStruttura = Function.PreparaDatiDaSalvareRaggruppamentoIva(tabCtrlStruttura, dataGridViewExcel, dataSetExcel);
                if (dtStruttura != null)
                {
                    // controlla che sia mappato almeno la data operazione o data valuta
                    sCondition = "NumeroColonna >= 0";
                    // DataTable.Select with this filter keeps only rows whose NumeroColonna is
                    // zero or more, that is, rows assigned to an Excel column; an empty result
                    // leads to the "not mapped" warning below.
                    drStruttura = dtStruttura.Select(sCondition);
                    if (drStruttura.Length > 0)
                    {
                        int iOkControlloCampiObbligatori;

                        // With the value set to 3 the condition holds and the file below receives
                        // "salvato"; a value of 1 would still save but write "salvatoincompleto".
                        iOkControlloCampiObbligatori = 3;
                        if (iOkControlloCampiObbligatori == 3 || iOkControlloCampiObbligatori == 1)
                        {
                            // The rules sheet is written first, so the outcome file reports a save
                            // only after it has been written.
                            if (Function.ScriviFoglioRegoleEstrattiConti(_sPathFileExcel, dtStruttura, _wb) == false)
                            {
                                MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }

                            // scrive un file (il percorso è passato da riga di comando) in cui sarà scritto salvataggio effettuato
                            StreamWriter SWEsito = new StreamWriter(_sPathFileEsito, false);
                            if (iOkControlloCampiObbligatori == 3)
                            {
                                SWEsito.WriteLine("salvato");
                            }
                            else
                            {
                                SWEsito.WriteLine("salvatoincompleto");
                            }
                            SWEsito.Flush();
                            SWEsito.Close();

                            //**** estendo le regole di mappatura del template a tutte le regole salvate sul foglio ****
                            Function.ScriviFoglioTemplateRegoleEstrattiConti(_sPathFileExcel, dtStruttura);
                            // This message follows the template-sheet write, whose return value is
                            // not checked, so it is shown whatever that call returned.
                            MessageBox.Show("Salvataggio terminato.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            // Clearing the modified flag here, after every write has been done,
                            // means a failed save leaves the form marked as changed.
                            _bModificato = false;
                            bEsito = true;
                        }
                    }
                    else
                    {
                        string strMessaggio;
                        // Reached when no row in the prepared table has a non-negative
                        // NumeroColonna.
                        strMessaggio = "Campi obbligatori non mappati!\n";
                        strMessaggio += "Occorre mappare la Data operazione oppure la Data valuta.\n";
                        MessageBox.Show(strMessaggio, "ATTENZIONE!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        bEsito = false;
                    }
                }
                else
                {
                    // No prepared table: nothing is written and the outcome file is left
                    // untouched.
                    bEsito = false;
                }

                return bEsito;
            }
            catch (Exception ex)
            {
                // The exception is logged and shown; callers see only the false result.
                _Registratore.Write(String.Format("SalvaEstrattoConto " + ex.ToString()));
                MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        // funzione di utilità che serve a aggiornare lo stato dei bottoni che visualizza e cancella le regole
        // a fine caricamento dello stato della struttura
        private void AggiornaStatoBottoniRegole()
        {
            try
            {
                _Registratore.Write("---------------------------------------------------------------------------------");
                _Registratore.Write("AggiornaStatoBottoniRegole ENTRO righe " + _dtRegoleCampi.Rows.Count.ToString());

                // Every text box with a Tag on every tab is checked against every row of
                // _dtRegoleCampi; the rule button next to it is found by name, so the naming used
                // in ConfiguraTabStruttura ("txtcampostruttura" and "btnregola" plus the same
                // suffix) must be kept.
                foreach (TabPage TabCorrente in tabCtrlStruttura.TabPages)
                {
                    foreach (Control C in TabCorrente.Controls)
                    {
                        if (C is TextBox)       // solo i controlli TextBox
                        {
                            if (((TextBox)C).Tag != null)       // solo i controlli con Tag definito
                            {
                                string sCampoTxt = ((TextBox)C).Tag.ToString();
                                // Index 1 is the second Tag part, which ConfiguraTabStruttura
                                // fills with column 0 of the structure row; it is compared with
                                // column 1 of each rule row.
                                string[] arContenutoCampoTxt = sCampoTxt.Split('|');
                                // With no rule rows the inner loop would not run, so this branch
                                // is needed to still reset every button to the "assente" state.
                                if (_dtRegoleCampi.Rows.Count > 0)
                                {
                                    foreach (DataRow drRiga in _dtRegoleCampi.Rows)                 // ciclo tutte le righe di dtRegoleCampi per confrontarle con arContenutoCampoTxt
                                    {
                                        // determino il nome del bottone associato al controllo di testo corrente
                                        // il nome dipende se il numero di colonna xls corrente è mono o bi-cifra
                                        string sNomeTextCorrente = ((TextBox)C).Name.ToString();
                                        int iInizio = ((TextBox)C).Name.Length;

                                        string sSuffissoBottone;
                                        int iColonnaXls;
                                        // The suffix is the row digit plus the field index: for
                                        // "txtcampostruttura15" the last three characters "a15" do
                                        // not parse, so the two-character "15" gives
                                        // "btnregola15"; for "txtcampostruttura112" the last
                                        // three, "112", parse and are used.
                                        bool bConversione = int.TryParse(sNomeTextCorrente.Substring(iInizio - 3), out iColonnaXls);
                                        if (bConversione)
                                        {
                                            sSuffissoBottone = sNomeTextCorrente.Substring(iInizio - 3);
                                        }
                                        else
                                        {
                                            sSuffissoBottone = sNomeTextCorrente.Substring(iInizio - 2);
                                        }

                                        // per aggiornare lo stato di un bottone occorre trovare "il giusto" nel dt di confronto
                                        Button BtnRegola = (Button)(TabCorrente.Controls["btnregola" + sSuffissoBottone]);
                                        // The button may be missing from this tab, for instance
                                        // for text boxes not built by ConfiguraTabStruttura; such
                                        // boxes are then skipped.
                                        if (BtnRegola != null)
                                        {
                                            // Modifica del tag del bottone e dell'immagine in funzione dell'eventuale regola presente sulla colonna
                                            if (drRiga.ItemArray[1].ToString().CompareTo(arContenutoCampoTxt[1]) == 0)
                                            {
                                                // A match turns the Tag into "<value>|presente",
                                                // shows the "rule present" image and makes the
                                                // button visible; no later rule row can undo this
                                                // because of the break below.
                                                BtnRegola.Tag = arContenutoCampoTxt[1] + "|presente";
                                                BtnRegola.Image = imgList.Images[2];
                                                BtnRegola.Visible = true;

                                                _Registratore.Write("\t nome del text box struttura " + sNomeTextCorrente);
                                                _Registratore.Write("\t bottone associato al text box struttura " + BtnRegola.Name);
                                                _Registratore.Write("\t tag del bottone " + BtnRegola.Tag.ToString());
                                                // Leaves the rule loop for this text box only; the
                                                // outer loops go on with the next control.
                                                break;      // passa al prossimo controllo del primo foreach
                                            }
                                            else
                                            {
                                                // A row that does not match only resets the image,
                                                // so after a full pass with no match the button
                                                // shows image 1 and keeps its current Tag and
                                                // visibility.
                                                BtnRegola.Image = imgList.Images[1];
                                            }
                                        }
                                    }           // fine foreach dt regole campi
                                }
                                else
                                {
                                    // in questo caso segnala che non ci sono regole e quindi il bottone associato al controllo è impostato "senza regole"
                                    string sNomeTextCorrente = ((TextBox)C).Name.ToString();
                                    int iInizio = ((TextBox)C).Name.Length;
                                    // Same three-or-two suffix logic as when rules exist.
                                    int iColonnaXls;
                                    string sSuffissoBottone = sNomeTextCorrente.Substring(int.TryParse(sNomeTextCorrente.Substring(iInizio - 3), out iColonnaXls) ? iInizio - 3 : iInizio - 2);
                                    Button BtnRegola = (Button)(TabCorrente.Controls["btnregola" + sSuffissoBottone]);
                                    if (BtnRegola != null)
                                    {
                                        // Modifica del tag del bottone e dell'immagine in funzione dell'eventuale regola presente sulla colonna
                                        BtnRegola.Tag = arContenutoCampoTxt[1]+ "|assente";
                                        // Only the Tag and image are reset here; the button's
                                        // visibility is left as it was.
                                        BtnRegola.Image = imgList.Images[1];
                                     }
                                }
                            }
                        }
                    }
                }
                _Registratore.Write("AggiornaStatoBottoniRegole ESCO");
                _Registratore.Write("---------------------------------------------------------------------------------");

                return;
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the buttons handled before the exception keep their
                // new state and the rest keep the old one.
                _Registratore.Write(String.Format("AggiornaStatoBottoniRegole " + ex.ToString()));
            }
        }

        /// <summary>
        /// Rebuilds the whole tab control from dtStruttura; bEstrattoConto picks the wider column
        /// widths and, in view mode, makes the field text boxes read-only to the user. Errors are
        /// logged and leave the tabs as far as they were built.
        /// </summary>
        private void ConfiguraTabStruttura(DataTable dtStruttura, bool bEstrattoConto)
        {
            try
            {
                _Registratore.Write("---------------------------------------------------------------------------------");
                _Registratore.Write("ConfiguraTabStruttura entro righe " + dtStruttura.Rows.Count.ToString());

                // ordina dtStruttura per "OrdineTab"
                if (dtStruttura.Rows.Count > 0)
                {
                    // Sorting by OrdineTab first makes tabs appear in that order, since each tab
                    // is added when its first row is met in the loop below.
                    DataView dv = dtStruttura.DefaultView;
                    dv.Sort = "OrdineTab";
                    dtStruttura = dv.ToTable();
                }

                // prima azzera per evitare sovrapposizioni, poi libera le pagine tolte
                System.Collections.ArrayList tabVecchie = new System.Collections.ArrayList(tabCtrlStruttura.TabPages);
                // The old pages are copied to a list before Clear so they can still be disposed
                // once removed, freeing their controls and handles instead of letting them pile up
                // across reloads.
                tabCtrlStruttura.TabPages.Clear();
                foreach (TabPage tabVecchia in tabVecchie) tabVecchia.Dispose();

                foreach (DataRow drRigaCorrente in dtStruttura.Rows)
                {
                    string sTabCorrente = drRigaCorrente["TabStruttura"].ToString();
                    // ContainsKey looks up by page Name, which is set to the TabStruttura text, so
                    // rows sharing a tab name share one page.
                    bool bEsisteTabCorrente = tabCtrlStruttura.TabPages.ContainsKey(sTabCorrente);
                    if (!bEsisteTabCorrente)     // inserisce il tab corrente se non esiste
                    {
                        TabPage NewTab = new TabPage(sTabCorrente);
                        NewTab.Name = sTabCorrente;
                        // The Tag is "OrdineTab|first sheet name"; reading Rows[0] requires
                        // _dtSheetName to hold at least one row whenever a tab is created.
                        NewTab.Tag = drRigaCorrente["OrdineTab"].ToString() + "|" + _dtSheetName.Rows[0].ItemArray[0];
                        NewTab.Location = new System.Drawing.Point(4, 22);
                        NewTab.Padding = new System.Windows.Forms.Padding(3);
                        NewTab.Size = new System.Drawing.Size(937, 206);
                        NewTab.BorderStyle = BorderStyle.FixedSingle;
                        NewTab.BackColor = System.Drawing.SystemColors.Control;
                        NewTab.Paint += new PaintEventHandler(tabPage_Paint);
                        tabCtrlStruttura.TabPages.Add(NewTab);
                        _Registratore.Write("\t aggiungo il tab " + NewTab.Name.ToString());
                    }
                }

                foreach (TabPage TabCorrente in tabCtrlStruttura.TabPages)
                {
                    //
                    // PARTE COMUNE VALIDA PER TUTTI I TIPI DI TRACCIATO
                    // TUTTI i controlli che mappano i tab delle diverse strutture dipendono dai record presenti nel foglio 'StrutturaTracciati'
                    // la colonna 'SheetName' contiene il 'pattern' che fa riferimento alla struttura corrente
                    //

                    Int32 nRigheSalt = 0;
                    // The two personal-data tabs get extra selector controls at the top;
                    // nRigheSalt = 2 pushes every field row down two grid rows (110 pixels) to
                    // leave room for them.
                    if (TabCorrente.Name.ToString().ToLower().CompareTo("dati fornitori") == 0 || TabCorrente.Name.ToString().ToLower().CompareTo("dati clienti") == 0)
                    {

                        // il valore di nRigheSalt è utilizzata per mappare correttamente il controllore textbox
                        // in base alle righe dei controlli che vengono aggregati al tab in esame 
                        nRigheSalt = 2;
                        
                        // comando per la scelta del foglio excel in cui sono contenuti i dati anagrafici legati ai nominativi dei clienti
                        Label lblAnagrafica = new Label();

                        lblAnagrafica.Name = "lblSelFoglioDatiFatt";
                        lblAnagrafica.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
                        lblAnagrafica.Text = "Selezione foglio dati anagrafici";
                        lblAnagrafica.Size = new System.Drawing.Size(295, 16);
                        lblAnagrafica.Location = new System.Drawing.Point(6, 14);

                        TabCorrente.Controls.Add(lblAnagrafica);
                        _Registratore.Write("\t\t aggiungo la label " + lblAnagrafica.Name + " al tab " + TabCorrente.Name.ToString());

                        // cmbTipoFattura is a form field, so after this block it refers to the
                        // last combo box created, the hidden row selector of the last such tab.
                        cmbTipoFattura = new ComboBox();
                        cmbTipoFattura.Name = "cmbSelFoglioClienti";

			            foreach (DataRow drSheetName in _dtSheetName.Rows)
	    	                cmbTipoFattura.Items.Add(drSheetName.ItemArray[0].ToString());

                        cmbTipoFattura.AutoCompleteMode = AutoCompleteMode.Suggest;
                        cmbTipoFattura.DropDownStyle = ComboBoxStyle.DropDownList;
                        cmbTipoFattura.Click += new EventHandler(cmbTipoFattura_Click);
                        cmbTipoFattura.SelectedIndexChanged += new EventHandler(cmbTipoFattura_SelectedIndexChanged);
                        cmbTipoFattura.Tag = "selezione foglio dati clienti";
                        cmbTipoFattura.Size = new System.Drawing.Size(165, 23);
                        cmbTipoFattura.Location = new System.Drawing.Point(6, 40);

                        TabCorrente.Controls.Add(cmbTipoFattura);
                        if (_sTipoOperazione.ToUpper().Equals("N"))     // nel caso di nuovo tracciato imposto di default il primo foglio
                        {
                            // In new mode the first sheet is preselected; this needs at least one
                            // item, which the Rows[0] access above already requires.
                            cmbTipoFattura.SelectedIndex = 0;
                        }
                        _Registratore.Write("\t\t aggiungo la combobox " + cmbTipoFattura.Name + " al tab " + TabCorrente.Name.ToString());

                        // comando per la scelta riga (su 'dati fornitore') su cui sono riportati i dati anagrafici del fornitore
                        lblAnagrafica = new Label();

                        lblAnagrafica.Name = "lblDatiAnagrafici";
                        lblAnagrafica.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
                        lblAnagrafica.Text = "Dati anagrafici";
                        lblAnagrafica.Size = new System.Drawing.Size(295, 16);
                        lblAnagrafica.Location = new System.Drawing.Point(6, 100);

                        TabCorrente.Controls.Add(lblAnagrafica);
                        _Registratore.Write("\t\t aggiungo la label " + lblAnagrafica.Name + " al tab " + TabCorrente.Name.ToString());

                        lblAnagrafica = new Label();

                        lblAnagrafica.Name = "lblSelPrimoUltimoRigo";
                        lblAnagrafica.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
                        lblAnagrafica.Text = "Selezionare il rigo sul quale sono indicati i dati anagrafici";
                        lblAnagrafica.Size = new System.Drawing.Size(495, 16);
                        lblAnagrafica.Location = new System.Drawing.Point(316 ,14);
                        // The row-selector label and combo box start hidden; showing them is left
                        // to other code.
                        lblAnagrafica.Visible = false;
                        lblAnagrafica.Tag = "SelPrimoUltimoRigo";

                        TabCorrente.Controls.Add(lblAnagrafica);
                        _Registratore.Write("\t\t aggiungo la label " + lblAnagrafica.Name + " al tab " + TabCorrente.Name.ToString());

                        cmbTipoFattura = new ComboBox();
                        cmbTipoFattura.Name = "cmbSelPrimoUltimoRigo";
                        cmbTipoFattura.Items.Add("Primo rigo");
                        cmbTipoFattura.Items.Add("Ultimo rigo");
                        // "Primo rigo" is preselected before the event handlers are attached, so
                        // setting it raises no SelectedIndexChanged here.
                        cmbTipoFattura.SelectedIndex = 0;
                        cmbTipoFattura.AutoCompleteMode = AutoCompleteMode.Suggest;
                        cmbTipoFattura.DropDownStyle = ComboBoxStyle.DropDownList;
                        cmbTipoFattura.Click += new EventHandler(cmbTipoFattura_Click);
                        cmbTipoFattura.SelectedIndexChanged += new EventHandler(cmbTipoFattura_SelectedIndexChanged);
                        cmbTipoFattura.Tag = "selezione primo ultimo rigo";
                        cmbTipoFattura.Size = new System.Drawing.Size(165, 23);
                        cmbTipoFattura.Location = new System.Drawing.Point(316 ,40);
                        cmbTipoFattura.Visible = false;

                        TabCorrente.Controls.Add(cmbTipoFattura);
                        _Registratore.Write("\t\t aggiungo la combobox " + cmbTipoFattura.Name + " al tab " + TabCorrente.Name.ToString());
                    }
 
                    // Single quotes in the tab name are doubled so the DataTable filter expression
                    // stays a valid string literal.
                    string sCondition = "TabStruttura = '" + TabCorrente.Name.Replace("'", "''") + "'";
                    string sOrderBy = "OrdineText ASC";
                    DataRow[] drStruttura = dtStruttura.Select(sCondition, sOrderBy);
                    for (int i = 0; i < drStruttura.Length; i++)
                    {
                        // posso posizionare il testo della struttura su al massimo due righe i record presenti nel foglio di mapping 'StrutturaTracciati'
                        // attraverso la colonna OrdineText in cui è specificato l'ordinamento che è sempre cosi strutturato:  riga - colonna
                        // parte che calcola la riga su cui posizionare la struttura
                        string sRiga = drStruttura[i].ItemArray[7].ToString();
                        // OrdineText (column 7) is read as one row digit followed by three column
                        // digits: "2003" gives row index 1 and column index 2; values shorter than
                        // four characters or not numeric make Substring or Convert throw and end
                        // the whole build in the catch.
                        sRiga = sRiga.Substring(0, 1);
                        int iRiga = Convert.ToInt32(sRiga) - 1;

                        // parte che calcola la Colonna su cui posizionare la struttura
                        string sColonna = drStruttura[i].ItemArray[7].ToString();
                        sColonna = sColonna.Substring(1, 3);
                        int iColonna = Convert.ToInt32(sColonna) - 1;

                        //
                        // CONTROLLI GESTITI PER TUTTI I TIPI DI TRACCIATO
                        //
                        int nLungText , nLungCtrl;
                        int nColonna;
                        // Widths per grid cell: label width, text box width and column pitch;
                        // account-statement layouts use 200/165/205, the "corpo" tab 105/75/120,
                        // the other tabs 145/115/160.
                        if (bEstrattoConto)
                        {
                            nLungText = 200;                 
                            nLungCtrl = 165;
                            nColonna = 205;
                        }
                        else
                        {
                            if (TabCorrente.Name.ToString().ToLower().CompareTo("corpo") == 0)
                            {
                                nLungText = 105;
                                nLungCtrl = 75;
                                nColonna = 120;
                            }
                            else
                            {
                                nLungText = 145;
                                nLungCtrl = 115;
                                nColonna = 160;
                            }
                        }

                            Label LabelNuova = new Label();
                        LabelNuova.Name = "lbl" + sRiga + i.ToString();
                        LabelNuova.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
                        LabelNuova.Text = drStruttura[i].ItemArray[2].ToString();
                        LabelNuova.Size = new System.Drawing.Size(nLungText, 16);
                        // Example for "2003" on a client tab in a statement layout: x = 6 + 2 *
                        // 205 = 416, label y = 14 + (1 + 2) * 55 = 179, text box y = 40 + 165 =
                        // 205.
                        LabelNuova.Location = new System.Drawing.Point(6 + (iColonna * nColonna), 14 + ((iRiga + nRigheSalt) * 55));

                        TextBox txtCampoNuovo = new TextBox();
                        txtCampoNuovo.Name = "txtcampostruttura" + sRiga + i.ToString();
                        txtCampoNuovo.BorderStyle = BorderStyle.Fixed3D;
                        txtCampoNuovo.Size = new System.Drawing.Size(nLungCtrl, 20);
                        txtCampoNuovo.Location = new System.Drawing.Point(6 + (iColonna * nColonna), 40 + ((iRiga + nRigheSalt) * 55));

                        txtCampoNuovo.AllowDrop = true;
                        // The box is read-only and accepts drops, so its content is set through
                        // the drag handlers attached below rather than by typing.
                        txtCampoNuovo.ReadOnly = true;
                        txtCampoNuovo.BackColor = SystemColors.Window;

                        //
                        // recupera le informazioni necessarie per il funzionamento di tooltip e tag per il controllo corrente
                        //
                        sCondition = "TabStruttura = '" + TabCorrente.Name.Replace("'", "''") + "'";
                        sCondition += " AND ";
                        string sCampoCo = drStruttura[i].ItemArray[2].ToString();
                        if (sCampoCo.Contains("'")) sCampoCo = sCampoCo.Replace("'", "''");
                        sCondition += "CampoStruttura = '" + sCampoCo + "'";

                        // Looks up the row again by tab and field name; when several rows share
                        // them, drRiga[0] is the first in table order, which may differ from
                        // drStruttura[i].
                        DataRow[] drRiga = dtStruttura.Select(sCondition);

                        // Column 4 holds the field type; only "obbligatorio" and "obblig
                        // alternativo" are recognised, case-insensitively, and any other text,
                        // empty included, yields "facoltativo".
                        string sTipoCampo = drRiga[0].ItemArray[4].ToString().Trim();
                        // TAG 1° -> imposta informazioni per il controllo di testo 
                        if (sTipoCampo.ToLower().CompareTo("obbligatorio") == 0)
                        {
                            txtCampoNuovo.Tag = "obbligatorio";
                            txtCampoNuovo.BorderStyle = BorderStyle.Fixed3D;
                        }
                        else if (sTipoCampo.ToLower().CompareTo("obblig alternativo") == 0)
                        {
                            txtCampoNuovo.Tag = "alternativo";
                            txtCampoNuovo.BorderStyle = BorderStyle.Fixed3D;
                        }
                        else
                        {
                            // Whatever the type, three more '|'-separated parts are appended,
                            // giving "type|column 0|column 8|column 3"; AggiornaStatoBottoniRegole
                            // relies on part 1 being the value compared with the rules.
                            txtCampoNuovo.Tag = "facoltativo";
                        }

                        // TAG 2° -> SheetName cui fa riferimento la struttura corrente
                        txtCampoNuovo.Tag = txtCampoNuovo.Tag + "|" + drStruttura[i].ItemArray[0].ToString();
                        // TAG 3° -> indica se il campo può contenere una formula di concatenazione
                        txtCampoNuovo.Tag = txtCampoNuovo.Tag + "|" + drRiga[0].ItemArray[8].ToString();
                        // TAG 4° -> indica se il campo della struttura corrente è vincolato ad un cliente o fornitore
                        txtCampoNuovo.Tag = txtCampoNuovo.Tag + "|" + drRiga[0].ItemArray[3].ToString(); // aggiungo la colonna su cui la struttura è correlata con il foglio xsl


                        string sToolTip = drRiga[0].ItemArray[5].ToString();
                        // Passing components adds the ToolTip to the form's container, so it is
                        // disposed with the form.
                        ToolTip statusTip = new ToolTip(components);

                        statusTip.BackColor = SystemColors.Info;
                        statusTip.AutomaticDelay = 10;
                        statusTip.AutoPopDelay = 10000;
                        statusTip.UseFading = true;
                        statusTip.UseAnimation = true;

                        if (sToolTip.CompareTo("") != 0)
                        {
                            // '$' in the stored tooltip text acts as the line-break marker; an
                            // empty tooltip text leaves the box without a tooltip.
                            statusTip.SetToolTip(txtCampoNuovo, sToolTip.Replace('$', '\n'));
                            _Registratore.Write("assegno il tooltip " + sToolTip + "al controllo " + txtCampoNuovo.Name);
                        }

                        // The drag handlers are attached to every text box, so each field can
                        // receive a dropped column.
                        txtCampoNuovo.DragEnter += new DragEventHandler(txtcampostruttura_DragEnter);
                        txtCampoNuovo.DragOver += new DragEventHandler(txtcampostruttura_DragOver);
                        txtCampoNuovo.DragDrop += new DragEventHandler(txtcampostruttura_DragDrop);
                        txtCampoNuovo.KeyDown += new KeyEventHandler(txtCampoStruttura_KeyDown);

                        if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                        {                            
                            if (bEstrattoConto)     // nel caso di visualizzazione di un estratto conto, gli utenti non possono cambiare il mapping del template
                            {
                                // Disabling the box also stops it from taking drops and keys; in
                                // view mode for other layouts the fields stay enabled.
                                txtCampoNuovo.Enabled = false;
                            }                            
                        }

                        Button btnEliminaNuovo = new Button();
                        btnEliminaNuovo.Name = "btncampostruttura" + sRiga + i.ToString();
                        btnEliminaNuovo.FlatAppearance.BorderSize = 0;
                        btnEliminaNuovo.FlatStyle = FlatStyle.Flat;
                        btnEliminaNuovo.ImageList = imgList;
                        // The delete button sits just right of the text box: with width 165 and x
                        // 416 the box ends at 581 and the button starts at 165 + 12 + 410 = 587,
                        // with the rule button after it at 605.
                        btnEliminaNuovo.Location = new Point(nLungCtrl + 12 + (iColonna * nColonna), 40 + ((iRiga + nRigheSalt) * 55));
                        btnEliminaNuovo.Size = new System.Drawing.Size(17, 20);

                        statusTip = new ToolTip(components);
                        statusTip.BackColor = SystemColors.Info;
                        statusTip.AutomaticDelay = 10;
                        statusTip.AutoPopDelay = 10000;
                        statusTip.UseFading = true;
                        statusTip.UseAnimation = true;

                        statusTip.SetToolTip(btnEliminaNuovo, "Elimina");

                        btnEliminaNuovo.UseVisualStyleBackColor = true;
                        btnEliminaNuovo.BackColor = SystemColors.Control;
                        btnEliminaNuovo.Visible = false;
                        btnEliminaNuovo.Click += new EventHandler(btnCampoStruttura_Click);

                        Button btnRegolaNuovo = new Button();
                        // Same sRiga + index suffix as the text box, which is what
                        // AggiornaStatoBottoniRegole rebuilds to find this button.
                        btnRegolaNuovo.Name = "btnregola" + sRiga + i.ToString();
                        btnRegolaNuovo.FlatAppearance.BorderSize = 0;
                        btnRegolaNuovo.FlatStyle = FlatStyle.Flat;
                        btnRegolaNuovo.ImageList = imgList;
                        btnRegolaNuovo.Image = imgList.Images[1];
                        btnRegolaNuovo.Location = new Point(nLungCtrl + 30 + (iColonna * nColonna), 40 + ((iRiga + nRigheSalt) * 55));
                        btnRegolaNuovo.Size = new System.Drawing.Size(17, 20);
                        statusTip.SetToolTip(btnRegolaNuovo, "Regola");
		                btnRegolaNuovo.Tag = drStruttura[i].ItemArray[0].ToString();
		                // Starts as "column 0|assente"; AggiornaStatoBottoniRegole switches it to
		                // "|presente" when a matching rule exists.
		                btnRegolaNuovo.Tag = btnRegolaNuovo.Tag + "|assente";

                        btnRegolaNuovo.UseVisualStyleBackColor = true;
                        btnRegolaNuovo.BackColor = SystemColors.Control;
                        btnRegolaNuovo.Visible = false;
                        btnRegolaNuovo.Click += new EventHandler(btnRegola_Click);
                        btnRegolaNuovo.MouseDown += new MouseEventHandler(btnRegola_MouseDown);

                        // inserisce il bottone per l'aggiunta dinamica di un rigo ciclico
                        // la prima colonna è quella "come progressivo per il rigo ciclico"
                        string sProgressivo = drRiga[0].ItemArray[8].ToString();
                        // Only first-row fields marked "rigo-ciclico" in column 8 add the "+"
                        // button at a fixed position, one per such field; its Tag holds the row
                        // digit.
                        if(iRiga == 0 && sProgressivo.ToLower().CompareTo("rigo-ciclico") == 0)
                        {
                            Button btnAddRigaStruttura = new Button();
                            btnAddRigaStruttura.Name = "btnAggiungiRiga0";
                            btnAddRigaStruttura.Text = "+";
                            btnAddRigaStruttura.FlatStyle = FlatStyle.Flat;
                            btnAddRigaStruttura.Location = new Point(1195, 36);
                            btnAddRigaStruttura.Size = new System.Drawing.Size(25, 25);
                            btnAddRigaStruttura.UseVisualStyleBackColor = true;
                            btnAddRigaStruttura.BackColor = SystemColors.Control;
                            btnAddRigaStruttura.Visible = true;
                            btnAddRigaStruttura.Tag = sRiga;
                            btnAddRigaStruttura.Click += new EventHandler(btnAggiugiRiga_Click);

                            TabCorrente.Controls.Add(btnAddRigaStruttura);
                        }

                        // Layout is suspended while the four controls are added so the page is
                        // laid out once when ResumeLayout runs.
                        TabCorrente.SuspendLayout();
                        _Registratore.Write("--------------------------------------------------------------------------");
                        _Registratore.Write("aggiungo nel tab " + TabCorrente.Name.ToString() + " i seguenti controlli :");
                        TabCorrente.Controls.Add(LabelNuova);
                        _Registratore.Write("\t aggiungo la label " + LabelNuova.Name.ToString());
                        TabCorrente.Controls.Add(txtCampoNuovo);
                        _Registratore.Write("\t aggiungo il textbox " + txtCampoNuovo.Name.ToString());
                        _Registratore.Write("\t\t tag " + txtCampoNuovo.Tag.ToString());
                        TabCorrente.Controls.Add(btnEliminaNuovo);
                        _Registratore.Write("\t aggiungo il bottone " + btnEliminaNuovo.Name.ToString());
                        TabCorrente.Controls.Add(btnRegolaNuovo);
                        _Registratore.Write("\t aggiungo il bottone " + btnRegolaNuovo.Name.ToString() + " con TAG " + btnRegolaNuovo.Tag.ToString());
                        TabCorrente.ResumeLayout();
                    }
                }

                if (_sContenutoFile.Equals(FATTURE))
                {
                    // The fixed extras for the current content type are added after the
                    // data-driven controls; FATTURE, ECONTI, RAGGIVA and BILANCIO each have their
                    // own method.
                    AggiungiTabPageFissi();
                }

                if (_sContenutoFile.Equals(ECONTI))
                {
                    AggiungiTextBoxFissiEconti();
                }

                if (_sContenutoFile.Equals(RAGGIVA))
                {
                    AggiungiTextBoxFissiRaggIva();
                }

                if (_sContenutoFile.Equals(BILANCIO))
                {
                    AggiungiTextBoxFissiBilancio();
                }

                _Registratore.Write("ConfiguraTabStruttura esco");
                _Registratore.Write("---------------------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                // The exception is only logged, so the tab control can be left holding the tabs
                // and controls built before the failure.
                _Registratore.Write(String.Format("ConfiguraTabStruttura " + ex.ToString()));
            }
        }
        #endregion
    }
}
