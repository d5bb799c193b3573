/*
 * Fills the structure tab pages of the main form from a table of mapping rows, working in three
 * passes over the same DataTable. The first pass presses add-row buttons so that a section mapped
 * on several rows gets one extra row per row after its first. The second pass writes the Parametri
 * page: header row count, option checkboxes, invoice type and sheet combos. The third walks every
 * other page and pairs each tagged textbox with a row whose field name equals the part of the tag
 * after the '|'. Column 0 of a row holds either a grid column index or a negative marker; rows
 * marked -1 are never written to a control. Placed rows are deleted, their companion buttons shown
 * and, with a single sheet loaded, their grid column tinted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Mapper
{
    public partial class FrmMain : Form
    {
        //************************************************************************************
        //Metodo per compilare ai textbox della struttura con i valori in input
        //************************************************************************************
        private void CompilaTextBoxStruttura(DataTable dtValori)
        {
            // Everything runs inside one try. Any exception, such as Substring on a short control
            // name or Convert.ToInt32 on non-numeric text, is only logged by the catch at the end,
            // and the method returns with the controls filled so far left as they are.
            try
            {
                // The row columns read below are: 0, the grid column index or a negative marker
                // (-1, -2, -3); 1, the value to show; 2, the field name compared with the tag; 4,
                // the section name; 9, the invoice type. Sheet names and the first/last choice
                // come from the COL_ constants.
                _Registratore.Write("---------------------------------------------------------------------------------");
                _Registratore.Write("CompilaTextBoxStruttura ENTRO valori da scrivere " + dtValori.Rows.Count.ToString());
                //indice per la gestione dei contatori
                int nIndice = 0;
                //booleano che controlla il cambio di riga
                bool bControlloColonna = false;

                //prima devo isolare il caso della presenza dei campi contatore
                string strControlloNomeSezione = "";
                // Used only by the third pass, where it is the row number expected in the control
                // name. It is not reset between pages or textboxes, only set to 2 when a new
                // section begins there.
                int nNumeroRiga = 1;
                // First pass: it only clicks buttons and writes no values. It comes before the
                // filling passes, so any controls the clicks add to a page are already in its
                // Controls when the third pass walks it.
                foreach (DataRow dr in dtValori.Rows)
                {
                    // Only rows with a non-empty section and a marker other than -1 take part.
                    // DBNull turns into an empty string through ToString, so a null section counts
                    // as none. Skipped rows leave the remembered section unchanged.
                    if(dr.ItemArray[4].ToString().ToLower().CompareTo("") != 0 && dr.ItemArray[0].ToString().ToLower().CompareTo("-1") != 0)
                    {                        
                            // A row whose section equals the previous qualifying row's section
                            // means one more row is needed. Example: sections A, A, A, B give no
                            // click for the first A, a click on the button ending in 0 for the
                            // second, one on the button ending in 1 for the third, and then a
                            // reset for B. With A, B, A, the second A counts as a new section
                            // again.
                            if (dr.ItemArray[4].ToString().CompareTo(strControlloNomeSezione) == 0)
                            {
                                // Every page is searched, Parametri included. bControlloColonna
                                // allows at most one click per page for each data row, and it is
                                // cleared after each page, so a second page with a matching
                                // textbox also gets its own click.
                                foreach (TabPage tbPage in tabCtrlStruttura.TabPages)
                                {
                                    foreach (Control c in tbPage.Controls)
                                    {
                                        //devo controllare se il controllo è un textbox
                                        if (c is TextBox && ((TextBox)c).Tag != null && !bControlloColonna)
                                        {
                                            // The tag must contain a '|', otherwise
                                            // arrTagSplitted[1] throws and the catch ends the
                                            // whole fill.
                                            string strTag = ((TextBox)c).Tag.ToString();

                                            //splitto il tag in modo di avere solo il campo del tracciato
                                            string[] arrTagSplitted = strTag.Split('|');
                                            // Split keeps every segment, so with a tag like
                                            // "a|b|c" only "b" is compared with the field name in
                                            // column 2.
                                            if (dr.ItemArray[2].ToString().CompareTo(arrTagSplitted[1]) == 0)
                                            {
                                            //adesso ciclo sui bottoni della struttura per trovare il
                                            //bottone aggiungi dell'elemento del textbox corrente
                                            //il bottone si riconosce dal nome che inizia con btnaggiungi
                                                // The wanted button has the same name as an add
                                                // button but with its last character replaced by the
                                                // current counter, so the n-th extra row is created
                                                // by the button ending in n. Example: with nIndice 0
                                                // a button ending in "0" matches.
                                                foreach (Control ctrl in tbPage.Controls)
                                                {
                                                    // Controls on the same page are scanned a second
                                                    // time, and only buttons are considered.
                                                    if (ctrl is Button)
                                                    {
                                                        // Rebuilding the name only yields a match when the
                                                        // button's last character is already the counter
                                                        // digit. From 10 onwards the rebuilt name is one
                                                        // character longer than the original, so only
                                                        // counters 0 to 9 can ever match.
                                                        string strNomeControlloStruttura = ((Button)ctrl).Name;
                                                        //elimiare sempre l'ultimo carattere
                                                        strNomeControlloStruttura = strNomeControlloStruttura.Substring(0, strNomeControlloStruttura.Length - 1);
                                                        strNomeControlloStruttura += nIndice.ToString();
                                                        // Both sides are lower-cased, so upper or lower case
                                                        // in the button name does not change the match.
                                                        strNomeControlloStruttura = strNomeControlloStruttura.ToLower();
                                                        // The first 11 characters must equal "btnaggiungi".
                                                        // A button name shorter than that throws.
                                                        if (((Button)ctrl).Name.ToLower().CompareTo(strNomeControlloStruttura) == 0 && ((Button)ctrl).Name.Substring(0, 11).ToLower().CompareTo("btnaggiungi") == 0)
                                                        {
                                                            // The log line records which add button and which
                                                            // page got the click, which helps when a section
                                                            // ends up with the wrong number of rows.
                                                            _Registratore.Write("\t Aggiungo riga ciclica " + ctrl.Name.ToString() + " tab " + tbPage.Name.ToString());
                                                            // The click handler is called directly, with the
                                                            // button as sender and null event arguments, instead
                                                            // of going through a real click.
                                                            btnAggiugiRiga_Click(ctrl, null);
                                                            // Advancing the counter makes the next row of the
                                                            // same section look for the button ending in the
                                                            // next digit.
                                                            nIndice++;
                                                            // Setting the flag stops the remaining textboxes on
                                                            // this page from triggering another click for the
                                                            // same data row, as they are checked at the if
                                                            // above.
                                                            bControlloColonna = true;
                                                            // The break leaves only the button loop. The textbox
                                                            // loop goes on but skips every control because of
                                                            // the flag.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The flag is cleared once per page, so the next page starts
                                    // fresh for the same data row.
                                    bControlloColonna = false;
                                }
                            }
                            else
                            {
                                // A new section is remembered and the counter restarts at 0, so
                                // its second row clicks the button ending in 0.
                                strControlloNomeSezione = dr.ItemArray[4].ToString();
                                nIndice = 0;
                            }
                    }
                }                               
                // Second pass: the page is looked up by its Name key "Parametri".
                TabPage tbStruct = tabCtrlStruttura.TabPages["Parametri"];
                ///SCORRO I CONTROLLI SE TROVO CORRISPONDENZA SU TAG SCRIVO 
                foreach (Control ctrl in tbStruct.Controls)
                {
                    // Controls are visited in their Controls order. That order decides which
                    // textbox takes which -2 row below.
                    if (ctrl is TextBox && ((TextBox)ctrl).Tag != null)
                    {
                        // The tag is split the same way as in the other passes, so it must contain
                        // a '|'.
                        string strTag = ((TextBox)ctrl).Tag.ToString();

                        //splitto il tag in modo di avere solo il campo del tracciato
                        string[] arrTagSplitted = strTag.Split('|');
                        //devo gestire il caso del numero righe dell'intestazione
                        //come possiamo vedere il tag in questo caso non lo posso fare corrispondere
                        //a nulla, quindi prendo semplicemente il valore del controllo statico.
                        if (arrTagSplitted[1].ToLower().CompareTo("numerorigheintestazione") == 0)
                        {
                            ((TextBox)ctrl).Text = _nNumeroRigheIntestazione.ToString();
                            ((TextBox)ctrl).Refresh();
                            // Log entries numbered 3 mark the header row count, 2 a plain or -2
                            // assignment, 1 a section row and 4 a -3 row. This makes it possible
                            // to tell from the log which branch placed each value.
                            _Registratore.Write("\t\t 3 Assegno valore " + _nNumeroRigheIntestazione.ToString() + " a " + ((TextBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());

                        }
                        else
                        {
                            // Every tagged textbox on Parametri other than the header count takes
                            // the first -2 row found. The field name in column 2 is not compared,
                            // so pairing follows control order and row order only.
                            foreach (DataRow dr in dtValori.Rows)
                            {
                                if (dr.ItemArray[0].ToString().CompareTo("-2") == 0)
                                {
                                    ((TextBox)ctrl).Text = dr.ItemArray[1].ToString();
                                    ((TextBox)ctrl).Refresh();
                                    // The value is logged before the companion button is handled,
                                    // so the log shows it even if a later step throws.
                                    _Registratore.Write("\t\t 2 Assegno valore " + dr.ItemArray[1].ToString() + " a " + ((TextBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());
                                    //in questo caso devo visualizzare anche il bottone del relativo textbox
                                    if (tbStruct.Controls.ContainsKey("btn" + ((TextBox)ctrl).Name.Substring(3)))
                                    {
                                        // The companion name is "btn" plus the textbox name from
                                        // its fourth character, e.g. "txtCodice" gives
                                        // "btnCodice". A textbox name shorter than three
                                        // characters makes Substring throw.
                                        Button btnCheck = (Button)tbStruct.Controls["btn" + ((TextBox)ctrl).Name.Substring(3)];
                                        // The companion button gets the first image of imgList and
                                        // is made visible only when it exists on the page.
                                        btnCheck.Image = imgList.Images[0];
                                        btnCheck.Visible = true;
                                        _Registratore.Write("\t\t 2 visualizzo " + btnCheck.Name.ToString());
                                        //colora la colonna su excel per visualizzare a conferma se il mapping è stato buono o meno                                  
                                        if (_dtSheetName.Rows.Count == 1)
                                        {
                                            // The grid is tinted only when _dtSheetName holds
                                            // exactly one row, so the index refers to the one grid
                                            // shown. Negative markers fail the check below and
                                            // tint nothing.
                                            int nCol = Convert.ToInt32(dr.ItemArray[0]);
                                            if (nCol >= 0)
                                            {
                                                dataGridViewExcel.Columns[nCol].DefaultCellStyle.BackColor = Color.LightBlue;
                                                _Registratore.Write("\t\t 2 Colorata colonna " + nCol.ToString());
                                            }
                                        }
                                    }
                                    // The row is deleted once its value is placed, and the break
                                    // stops the row scan right after the Delete.
                                    dr.Delete();
                                    break;
                                }                                
                            }
                        }
                    }
                    //CONTROLLO SULLA PRESENZA DELL INTESTAZIONE (CHECKBOX)
                    else if (ctrl is CheckBox && ((CheckBox)ctrl).Tag != null)
                    {
                        // Checkbox tags are compared lower-cased with four fixed phrases. Each
                        // phrase copies one of the form's option flags into Checked, and a tag
                        // matching none leaves the box as it is.
                        string strTag = ((CheckBox)ctrl).Tag.ToString();
                        if (strTag.ToLower().CompareTo("presenza intestazione") == 0)
                        {
                            ((CheckBox)ctrl).Checked = _bPrimaRigaIntestazioni;
                            _Registratore.Write("\t\t Assegno valore " + _bPrimaRigaIntestazioni.ToString() + " a " + ((CheckBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());
                        }
                        if (strTag.ToLower().CompareTo("fattura su piu righe") == 0)
                        {
                            ((CheckBox)ctrl).Checked = _bFattureSuPiuRighe;
                            _Registratore.Write("\t\t Assegno valore " + _bFattureSuPiuRighe.ToString() + " a " + ((CheckBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());
                        }
                        if (strTag.ToLower().CompareTo("split codice conto descrizione") == 0)
                        {
                            ((CheckBox)ctrl).Checked = _bSplitCodiceDescrizioneConto;
                            _Registratore.Write("\t\t Assegno valore " + _bSplitCodiceDescrizioneConto.ToString() + " a " + ((CheckBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());
                        }
                        if (strTag.ToLower().CompareTo("inversione segno dare avere") == 0)
                        {
                            ((CheckBox)ctrl).Checked = _bInversioneSegnoDareAvere;
                            _Registratore.Write("\t\t Assegno valore " + _bInversioneSegnoDareAvere.ToString() + " a " + ((CheckBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());
                        }
                    }//GESTIONE NEL PUNTO IN CUI IL TRACCIATO RULES è DELLA VERSIONE 2
                    else if (ctrl is ComboBox && ((ComboBox)ctrl).Tag != null)
                    {
                        // The three combo tags on Parametri are told apart by exact lower-cased
                        // phrases. Any other tag is ignored.
                        string strTag = ((ComboBox)ctrl).Tag.ToString();

                        if (strTag.ToLower().CompareTo("selezione tipo fattura") == 0)
                        {
                            // In the 2.0 Rules layout the invoice type is read from column 9 of
                            // row 0. An empty dtValori makes Rows[0] throw.
                            if (_bFoglioRulesVer2_0)
                            {
                                ((ComboBox)ctrl).Text = dtValori.Rows[0].ItemArray[9].ToString();
                                //a seconda del tipo fattura (acquisti o vendite)
                                //faccio visualizzare o meno i tab dati e associazione clienti
                                if (dtValori.Rows[0].ItemArray[9].ToString().ToLower().CompareTo("acquisti") == 0)
                                {
                                    // Because this runs before the third pass, which walks
                                    // tabCtrlStruttura.TabPages, any page removed here is not
                                    // filled there. Each removed page is kept in a form field
                                    // rather than discarded.
                                    foreach (TabPage tpage in tabCtrlStruttura.TabPages)
                                    {
                                        // Page Names, not their captions, are compared
                                        // lower-cased.
                                        if (tpage.Name.ToLower().CompareTo("dati clienti") == 0)
                                        {
                                            //salvo la tabpage alla variabile globale, poi la riduco
                                            _TabPageDatiCliente = tpage;
                                            tabCtrlStruttura.TabPages.Remove(tpage);
                                        }
                                        if(tpage.Name.ToLower().CompareTo("associazione clienti") == 0)
                                        {
                                            //salvo la tabpage alla variabile globale, poi la riduco
                                            _TabPageAssociazioneCliente = tpage;
                                            tabCtrlStruttura.TabPages.Remove(tpage);
                                        }
                                    }
                                }
                                else
                                {
                                    // Any value other than "acquisti", including an empty one,
                                    // takes this branch and removes the supplier pages instead.
                                    foreach (TabPage tpage in tabCtrlStruttura.TabPages)
                                    {
                                        if (tpage.Name.ToLower().CompareTo("dati fornitori") == 0)
                                        {
                                            //salvo la tabpage alla variabile globale, poi la riduco
                                            _TabPageDatiFornitore = tpage;
                                            tabCtrlStruttura.TabPages.Remove(tpage);
                                        }
                                        if (tpage.Name.ToLower().CompareTo("associazione fornitori") == 0)
                                        {
                                            //salvo la tabpage alla variabile globale, poi la riduco
                                            _TabPageAssociazioneFornitore = tpage;
                                            tabCtrlStruttura.TabPages.Remove(tpage);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //il controllo deve essere fatto su cessionaro e committente
                                foreach (DataRow dr in dtValori.Rows)
                                {
                                    // Without the 2.0 layout, the type is inferred from which
                                    // party's VAT code or tax code field is mapped. A buyer field
                                    // mapped to a column above 0 gives "Vendite", a seller field
                                    // gives "Acquisti".
                                    if (dr.ItemArray[2].ToString().Contains("CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA.IdCodice") || dr.ItemArray[2].ToString().Contains("CessionarioCommittente.DatiAnagrafici.CodiceFiscale"))
                                    {
                                        // Column 0 must hold integer text. A mapping to grid
                                        // column 0 or a negative marker does not count, since only
                                        // values above 0 pass.
                                        if (Convert.ToInt32(dr.ItemArray[0].ToString()) > 0)
                                        {
                                            ((ComboBox)ctrl).Text = "Vendite";
                                            // The first qualifying row decides and the scan stops,
                                            // so a later row for the other party is ignored. If no
                                            // row qualifies, the combo text stays as it was. In
                                            // this branch no page is removed.
                                            break;
                                        }
                                    }
                                    if (dr.ItemArray[2].ToString().Contains("CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice") || dr.ItemArray[2].ToString().Contains("CedentePrestatore.DatiAnagrafici.CodiceFiscale"))
                                    {
                                        if (Convert.ToInt32(dr.ItemArray[0].ToString()) > 0)
                                        {
                                            ((ComboBox)ctrl).Text = "Acquisti";
                                            break;
                                        }
                                    }
                                }
                            }
                            // The log records whatever text the combo ends up with, including an
                            // unchanged one when inference found nothing.
                            _Registratore.Write("\t\t Assegno valore " + ((ComboBox)ctrl).Text.ToString() + " a " + ((ComboBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());
                        }
                        else if (strTag.ToLower().CompareTo("selezione foglio dati fatture") == 0)
                        {
                            //nel caso in cui il foglio rules è della versione 2.0
                            //leggo il nome del foglio e lo posiziono nella combo quindi la visibilita è uguale a true
                            if(_bFoglioRulesVer2_0)
                            {
                                ((ComboBox)ctrl).Text = dtValori.Rows[0].ItemArray[COL_NOME_FOGLIO_FATTURE].ToString();                                
                            }
                            else
                            {
                                ((ComboBox)ctrl).SelectedIndex = 0;
                            }
                            // Outside the 2.0 layout the first item is selected. SelectedIndex 0
                            // needs the combo to hold at least one item.
                            _Registratore.Write("\t\t Assegno valore " + ((ComboBox)ctrl).Text.ToString() + " a " + ((ComboBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());
                        }
                        else if (strTag.ToLower().CompareTo("selezione foglio dati clienti") == 0)
                        {
                            // This is the same rule as for the invoice sheet, but it reads the
                            // client sheet name column.
                            if (_bFoglioRulesVer2_0)
                            {
                                ((ComboBox)ctrl).Text = dtValori.Rows[0].ItemArray[COL_NOME_FOGLIO_CLIENTI].ToString();
                            }
                            else
                            {
                                ((ComboBox)ctrl).SelectedIndex = 0;
                            }
                            // The client sheet choice is logged the same way as the invoice sheet
                            // choice.
                            _Registratore.Write("\t\t Assegno valore " + ((ComboBox)ctrl).Text.ToString() + " a " + ((ComboBox)ctrl).Name.ToString() + " tab " + tbStruct.Name.ToString());
                        }
                    }
                }

                // Third pass: it covers every page still in the control except Parametri, so pages
                // removed in the second pass are left out.
                foreach (TabPage tpage in tabCtrlStruttura.TabPages)
                {                    
                    // The page Name is compared lower-cased, so the Parametri page is skipped
                    // whatever its case.
                    if (tpage.Name.ToLower().CompareTo("parametri") != 0)
                    {
                        // One log line per page marks where its assignments begin.
                        _Registratore.Write("\t Valorizzo i dati presenti nel tab " + tpage.Name.ToString());

                        //devo caricare i controlli delle array list nelle rispettive strutture quando viene evidenziato il caso di piu righe
                        strControlloNomeSezione = "";
                        // The remembered section is cleared per page, but nNumeroRiga carries over
                        // until a new section sets it to 2.
                        foreach (Control ctrl in tpage.Controls)
                        {
                            if (ctrl is TextBox && ((TextBox)ctrl).Tag != null)
                            {
                                // The tag is split the same way as in the other passes, so it must
                                // contain a '|'.
                                string strTag = ((TextBox)ctrl).Tag.ToString();

                                //splitto il tag in modo di avere solo il campo del tracciato
                                string[] arrTagSplitted = strTag.Split('|');
                                // For each textbox the rows are scanned in order, and at most one
                                // row is placed, since every placing branch ends with break.
                                foreach (DataRow dr in dtValori.Rows)
                                {
                                    // Section rows need a marker other than -1, a field name equal
                                    // to the tag, and a non-empty section.
                                    if (dr.ItemArray[0].ToString().CompareTo("-1") != 0 && dr.ItemArray[2].ToString().CompareTo(arrTagSplitted[1]) == 0 && dr.ItemArray[4].ToString().ToLower().CompareTo("") != 0)
                                    {
                                        string strControllo = dr.ItemArray[4].ToString();

                                        // The character before the last in the control name must
                                        // equal the expected row number, e.g. "txtImporto21"
                                        // matches row 2. nNumeroRiga restarts with each section.
                                        if (strControllo.CompareTo(strControlloNomeSezione) == 0)
                                        {
                                            //controllo che il campo corrisponda al tag e che il penultimo carattere
                                            //del nome del controllo corrente sia il numero di riga atteso,
                                            //altrimenti esco dal ciclo
                                            if (!(dr.ItemArray[2].ToString().CompareTo(arrTagSplitted[1]) == 0 && ((TextBox)ctrl).Name.Substring(((TextBox)ctrl).Name.Length - 2, 1).Equals(nNumeroRiga.ToString())))
                                            {
                                                // A wrong row digit ends the whole row scan for this
                                                // textbox, so the plain match below is not tried
                                                // either. The textbox stays empty and nNumeroRiga is
                                                // unchanged, leaving the row for a later textbox
                                                // whose digit fits.
                                                break;
                                            }

                                            // The count moves on only after a match, so with row 2
                                            // filled the next textbox of the section must carry
                                            // digit 3.
                                            nNumeroRiga += 1;
                                            ((TextBox)ctrl).Text = dr.ItemArray[1].ToString();
                                            ((TextBox)ctrl).Refresh();
                                            // Entries numbered 1 come only from this section
                                            // branch.
                                            _Registratore.Write("\t\t 1 Assegno valore " + dr.ItemArray[1].ToString() + " a " + ((TextBox)ctrl).Name.ToString() + " tab " + tpage.Name.ToString());
                                            //in questo caso devo visualizzare anche il bottone del relativo textbox
                                            strControllo = "btn" + ((TextBox)ctrl).Name.Substring(3);
                                            // The check and regola buttons are touched only when
                                            // the companion "btn" button exists.
                                            if (tpage.Controls.ContainsKey(strControllo))
                                            {
                                                Button btnCheck = (Button)tpage.Controls[strControllo];
                                                btnCheck.Image = imgList.Images[0];
                                                btnCheck.Visible = true;
                                                _Registratore.Write("\t\t 1 visualizzo " + btnCheck.Name.ToString());
                                                // Names ending in three digits keep all three for
                                                // the regola button, otherwise the last two are
                                                // used. For example, "txtRiga121" gives
                                                // "btnregola121" and "txtImporto21" gives
                                                // "btnregola21" because "o21" is not a number.
                                                if (int.TryParse(((TextBox)ctrl).Name.Substring(((TextBox)ctrl).Name.Length - 3), out int nSuffisso))
                                                {
                                                    strControllo = "btnregola" + ((TextBox)ctrl).Name.Substring(((TextBox)ctrl).Name.Length - 3);
                                                }
                                                else
                                                {
                                                    strControllo = "btnregola" + ((TextBox)ctrl).Name.Substring(((TextBox)ctrl).Name.Length - 2);
                                                }
                                                // The regola button is shown only when invoices span
                                                // several rows. Unlike the check button, its image
                                                // is left as it is.
                                                if (tpage.Controls.ContainsKey(strControllo) && _bFattureSuPiuRighe)
                                                {
                                                    btnCheck = (Button)tpage.Controls[strControllo];
                                                    btnCheck.Visible = true;
                                                    _Registratore.Write("\t\t 1 visualizzo " + btnCheck.Name.ToString());
                                                }
                                                //colora la colonna su excel per visualizzare a conferma se il mapping è stato buono o meno                                  
                                                if (_dtSheetName.Rows.Count == 1)
                                                {
                                                    // As above, tinting needs exactly one loaded sheet
                                                    // and a non-negative column index.
                                                    int nCol = Convert.ToInt32(dr.ItemArray[0]);
                                                    if (nCol >= 0)
                                                    {
                                                        dataGridViewExcel.Columns[nCol].DefaultCellStyle.BackColor = Color.LightBlue;
                                                        _Registratore.Write("\t\t 1 Colorata colonna " + nCol.ToString());
                                                    }
                                                }
                                            }                                            
                                            // The row is deleted once placed, and the break leaves
                                            // this textbox's row scan.
                                            dr.Delete();
                                            break;
                                        }
                                        else
                                        {
                                            // First row of a new section is not written here; it
                                            // only sets the section and restarts the row count,
                                            // then falls through to the plain match below, which
                                            // fills row 1, so row 2 is the next one expected.
                                            strControlloNomeSezione = strControllo;
                                            nNumeroRiga = 2;
                                        }
                                        
                                        
                                    }
                                    // This is the plain match: any marker other than -1 and an
                                    // equal field name, with or without a section. It also places
                                    // the first row of a new section. A -2 or -3 row with a
                                    // matching field lands here too, and its negative index skips
                                    // tinting.
                                    if (dr.ItemArray[0].ToString().CompareTo("-1") != 0 && dr.ItemArray[2].ToString().CompareTo(arrTagSplitted[1]) == 0)
                                    {
                                        ((TextBox)ctrl).Text = dr.ItemArray[1].ToString();
                                        ((TextBox)ctrl).Refresh();
                                        // The log line is tagged 2, so these entries look like
                                        // Parametri's -2 entries but carry a different tab name.
                                        _Registratore.Write("\t\t 2 Assegno valore " + dr.ItemArray[1].ToString() + " a " + ((TextBox)ctrl).Name.ToString() + " tab " + tpage.Name.ToString());
                                        //in questo caso devo visualizzare anche il bottone del relativo textbox
                                        string strControllo = "btn" + ((TextBox)ctrl).Name.Substring(3);
                                        if (tpage.Controls.ContainsKey(strControllo))
                                        {
                                            Button btnCheck = (Button)tpage.Controls[strControllo];
                                            btnCheck.Image = imgList.Images[0];
                                            btnCheck.Visible = true;
                                            _Registratore.Write("\t\t 2 visualizzo " + btnCheck.Name.ToString());
                                            // This is the same three-or-two character suffix rule
                                            // as in the section branch.
                                            if (int.TryParse(((TextBox)ctrl).Name.Substring(((TextBox)ctrl).Name.Length - 3), out int nSuffisso))
                                            {
                                                strControllo = "btnregola" + ((TextBox)ctrl).Name.Substring(((TextBox)ctrl).Name.Length - 3);
                                            }
                                            else
                                            {
                                                strControllo = "btnregola" + ((TextBox)ctrl).Name.Substring(((TextBox)ctrl).Name.Length - 2);
                                            }
                                            // The regola button again depends on invoices spanning
                                            // several rows.
                                            if (tpage.Controls.ContainsKey(strControllo) && _bFattureSuPiuRighe)
                                            {
                                                btnCheck = (Button)tpage.Controls[strControllo];
                                                btnCheck.Visible = true;
                                                _Registratore.Write("\t\t 2 visualizzo " + btnCheck.Name.ToString());
                                            }
                                            //colora la colonna su excel per visualizzare a conferma se il mapping è stato buono o meno                                  
                                            if (_dtSheetName.Rows.Count == 1)
                                            {
                                                // The grid is tinted only with one sheet loaded and
                                                // a column index of 0 or more.
                                                int nCol = Convert.ToInt32(dr.ItemArray[0]);
                                                if (nCol >= 0)
                                                {
                                                    dataGridViewExcel.Columns[nCol].DefaultCellStyle.BackColor = Color.LightBlue;
                                                    _Registratore.Write("\t\t 2 Colorata colonna " + nCol.ToString());
                                                }
                                            }
                                        }
                                        // Deleting and breaking ends this textbox's scan once a
                                        // value is placed.
                                        dr.Delete();
                                        break;
                                    }
                                    
                                    //CASO DATI CONDIVISA STRUTTURA 2.0
                                    if (dr.ItemArray[0].ToString().CompareTo("-3") == 0)
                                    {
                                        // -3 rows are placed only on the page named "associazione
                                        // clienti". The tag is not compared, so each textbox there
                                        // takes the first -3 row reached that the plain match
                                        // above did not take. No regola button or tint is applied
                                        // here.
                                        if (tpage.Name.ToLower().Equals("associazione clienti"))
                                        {
                                            ((TextBox)ctrl).Text = dr.ItemArray[1].ToString();
                                            ((TextBox)ctrl).Refresh();
                                            _Registratore.Write("\t\t 4 Assegno valore " + dr.ItemArray[1].ToString() + " a " + ((TextBox)ctrl).Name.ToString() + " tab " + tpage.Name.ToString());
                                            // Only the check button is shown for these rows.
                                            string strControllo = "btn" + ((TextBox)ctrl).Name.Substring(3);
                                            if (tpage.Controls.ContainsKey(strControllo))
                                            {
                                                Button btnCheck = (Button)tpage.Controls[strControllo];
                                                btnCheck.Image = imgList.Images[0];
                                                btnCheck.Visible = true;
                                                _Registratore.Write("\t\t 4 visualizzo " + btnCheck.Name.ToString());
                                            }
                                            // Deleting and breaking ends this textbox's scan, as
                                            // in the other branches.
                                            dr.Delete();
                                            break;
                                        }
                                    }



                                }
                            }
                            else if (ctrl is ComboBox && ((ComboBox)ctrl).Tag != null)
                            {
                                // Combos on other pages get the same handling as on Parametri,
                                // plus the first/last row choice.
                                string strTag = ((ComboBox)ctrl).Tag.ToString();

                                if (strTag.ToLower().CompareTo("selezione tipo fattura") == 0)
                                {
                                    // Same invoice-type handling as on Parametri, for a combo
                                    // placed on another tab, inference included.
                                    if (_bFoglioRulesVer2_0)
                                    {                                        
                                        ((ComboBox)ctrl).Text = dtValori.Rows[0].ItemArray[9].ToString();
                                        //a seconda del tipo fattura (acquisti o vendite)
                                        //faccio visualizzare o meno i tab dati e associazione clienti
                                        if (dtValori.Rows[0].ItemArray[9].ToString().ToLower().CompareTo("acquisti") == 0)
                                        {
                                            // A page removed here is no longer in TabPages for the
                                            // pages the outer loop has still to reach.
                                            foreach (TabPage tpageCurr in tabCtrlStruttura.TabPages)
                                            {
                                                if (tpageCurr.Name.ToLower().CompareTo("dati clienti") == 0)
                                                {
                                                    //salvo la tabpage alla variabile globale, poi la riduco
                                                    _TabPageDatiCliente = tpageCurr;
                                                    tabCtrlStruttura.TabPages.Remove(tpageCurr);
                                                }
                                                if (tpageCurr.Name.ToLower().CompareTo("associazione clienti") == 0)
                                                {
                                                    //salvo la tabpage alla variabile globale, poi la riduco
                                                    _TabPageAssociazioneCliente = tpageCurr;
                                                    tabCtrlStruttura.TabPages.Remove(tpageCurr);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any value other than "acquisti" removes the supplier
                                            // pages, as on Parametri.
                                            foreach (TabPage tpageCurr in tabCtrlStruttura.TabPages)
                                            {
                                                if (tpageCurr.Name.ToLower().CompareTo("dati fornitori") == 0)
                                                {
                                                    //salvo la tabpage alla variabile globale, poi la riduco
                                                    _TabPageDatiFornitore = tpageCurr;
                                                    tabCtrlStruttura.TabPages.Remove(tpageCurr);
                                                }
                                                if (tpageCurr.Name.ToLower().CompareTo("associazione fornitori") == 0)
                                                {
                                                    //salvo la tabpage alla variabile globale, poi la riduco
                                                    _TabPageAssociazioneFornitore = tpageCurr;
                                                    tabCtrlStruttura.TabPages.Remove(tpageCurr);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //il controllo deve essere fatto su cessionaro e committente
                                        foreach (DataRow dr in dtValori.Rows)
                                        {
                                            // As on Parametri, the first buyer or seller field
                                            // mapped to a column above 0 decides, and the combo
                                            // keeps its text when none does.
                                            if (dr.ItemArray[2].ToString().Contains("CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA.IdCodice") || dr.ItemArray[2].ToString().Contains("CessionarioCommittente.DatiAnagrafici.CodiceFiscale"))
                                            {
                                                if (Convert.ToInt32(dr.ItemArray[0].ToString()) > 0)
                                                {
                                                    ((ComboBox)ctrl).Text = "Vendite";
                                                    break;
                                                }
                                            }
                                            if (dr.ItemArray[2].ToString().Contains("CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice") || dr.ItemArray[2].ToString().Contains("CedentePrestatore.DatiAnagrafici.CodiceFiscale"))
                                            {
                                                if (Convert.ToInt32(dr.ItemArray[0].ToString()) > 0)
                                                {
                                                    ((ComboBox)ctrl).Text = "Acquisti";
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    _Registratore.Write("\t\t Assegno valore " + ((ComboBox)ctrl).Text.ToString() + " a " + ((ComboBox)ctrl).Name.ToString() + " tab " + tpage.Name.ToString());
                                }
                                else if (strTag.ToLower().CompareTo("selezione foglio dati fatture") == 0)
                                {
                                    // In the 2.0 layout the sheet name comes from row 0, otherwise
                                    // the first item is selected.
                                    if(_bFoglioRulesVer2_0)
                                    {
                                        ((ComboBox)ctrl).Text = dtValori.Rows[0].ItemArray[COL_NOME_FOGLIO_FATTURE].ToString();
                                    }
                                    else
                                    {
                                        ((ComboBox)ctrl).SelectedIndex = 0;
                                    }
                                    _Registratore.Write("\t\t Assegno valore " + ((ComboBox)ctrl).Text.ToString() + " a " + ((ComboBox)ctrl).Name.ToString() + " tab " + tpage.Name.ToString());
                                }
                                else if (strTag.ToLower().CompareTo("selezione foglio dati clienti") == 0)
                                {
                                    // The client sheet follows the same rule, using the client
                                    // sheet name column.
                                    if (_bFoglioRulesVer2_0)
                                    {
                                        ((ComboBox)ctrl).Text = dtValori.Rows[0].ItemArray[COL_NOME_FOGLIO_CLIENTI].ToString();
                                    }
                                    else
                                    {
                                        ((ComboBox)ctrl).SelectedIndex = 0;
                                    }
                                    _Registratore.Write("\t\t Assegno valore " + ((ComboBox)ctrl).Text.ToString() + " a " + ((ComboBox)ctrl).Name.ToString() + " tab " + tpage.Name.ToString());
                                }
                                else if (strTag.ToLower().CompareTo("selezione primo ultimo rigo") == 0)
                                {
                                    // COL_PRIMO_ULTIMO is the Rules column holding the
                                    // first/last row choice.
                                    if (_bFoglioRulesVer2_0)
                                    {
                                        ((ComboBox)ctrl).Text = dtValori.Rows[0].ItemArray[COL_PRIMO_ULTIMO].ToString();
                                    }
                                    else
                                    {
                                        ((ComboBox)ctrl).SelectedIndex = 0;
                                    }
                                    // Outside the 2.0 layout the first item is selected, which
                                    // needs at least one item in the list.
                                    _Registratore.Write("\t\t Assegno valore " + ((ComboBox)ctrl).Text.ToString() + " a " + ((ComboBox)ctrl).Name.ToString() + " tab " + tpage.Name.ToString());
                                }
                            }
                            else if (ctrl is Button && ((Button)ctrl).Tag != null)
                            {                                
                                    // Tagged add buttons are hidden when invoices span several
                                    // rows. Substring(0, 11) needs every tagged button on these
                                    // pages to have a name of at least 11 characters, otherwise
                                    // the catch ends the fill.
                                    if(((Button)ctrl).Name.Substring(0,11).ToLower().CompareTo("btnaggiungi") == 0 && _bFattureSuPiuRighe)
                                    {
                                        ((Button)ctrl).Visible = false;
                                        _Registratore.Write("\t\t Nascondo il bottone " + ((Button)ctrl).Name.ToString() );
                                    }
                            }
                        }
                    }
                }
                // These closing log lines are reached only when no exception occurred.
                _Registratore.Write("CompilaTextBoxStruttura ESCO");
                _Registratore.Write("---------------------------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                // The exception is only logged and not rethrown, so the caller gets no sign that
                // the fill stopped partway.
                _Registratore.Write(string.Format("CompilaTextBoxStruttura " + ex.ToString()));
            }
        }
    }
}
