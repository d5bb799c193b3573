/*
 * Moves mapping data between a Windows Forms editor and Excel workbooks that NPOI reads and
 * writes. The PreparaDatiDaSalvare methods turn the editor's tagged controls into DataTables, each
 * row tying an XML tag path to a sheet column found in dataGridViewExcel.
 * ControlloCampiObbligatori must check such a table before ScriviFoglioRegole runs, because the
 * writer drops the group column that the check reads by position. ScriviFoglioRegole saves to the
 * path plus ".new", and RinominaFoglioSalvato then copies that file over the path. The Leggi
 * methods load data sheets, field lists and Rules sheets, and set static FrmMain fields that later
 * preparation reads; every other method logs through _Registratore, so SetLog must come first.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF;
using NPOI.HSSF.UserModel;
using NPOI.SS;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Windows.Forms;
using System.Threading;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;

namespace Mapper {
    /// <summary>
    /// Holds no data of its own except the logger. Results go back to callers as DataTables, bool
    /// success flags or int codes. PreparaDatiDaSalvare may rebind the caller's grid, and the
    /// readers set static fields on FrmMain. Every method except SetLog catches every exception,
    /// logs it and returns null, false or 2 instead of throwing.
    /// </summary>
    class Function {
        /// <summary>
        /// Shared log writer that stays null until SetLog assigns it. The catch blocks also write
        /// to it, so before SetLog any exception escapes as a NullReferenceException instead of
        /// becoming a null or false result.
        /// </summary>
        static VelveDex.Log _Registratore = null;

        // COSTANTI DI COLONNA SU FOGLIO RULES VERSIONE 1.0
        private const int COL_TAG = 2;

        // COSTANTI DI COLONNA SU FOGLIO RULES VERSIONE 2.0
        private const int COL_PRESENZA_INTESTAZIONE = 6;
        /// <summary>
        /// These are zero-based positions in the first data row of the table built by
        /// LeggiFoglioExcelRegole, whose 13 columns follow the titles of ScriviRigaTitoli. Position
        /// 6 is "Presenza intestazione", 7 is "Numero righe intestazione" and 8 is "Fattura su piu
        /// righe"; that first data row is the parameter row ScriviFoglioRegole writes first.
        /// </summary>
        private const int COL_NUMERO_RIGHE_INTESTAZIONE = 7;
        private const int COL_FATTURA_MULTIRIGO = 8;
        /// <summary>
        /// These are positions in the tables of the statement, Bilancio and Modello770 Rules
        /// readers: Colonna, Intestazione colonna, Tag, Nome foglio, Presenza intestazione, Numero
        /// righe intestazione, then Split codice descrizione conto and Inversione Segno Dare Avere
        /// for the eight-column tables. Positions 3 to 5 fit every one of those tables; positions 6
        /// and 7 are read only by LeggiFoglioExcelRegoleBilancio.
        /// </summary>
        private const int COL_NOME_FOGLIO_ECONTI = 3;
        private const int COL_PRESENZA_INTESTAZIONE_ECONTI = 4;
        private const int COL_NUMERO_RIGHE_INTESTAZIONE_ECONTI = 5;
        private const int COL_SPLIT_CODICE_DESCRIZIONE_CONTO = 6;
        private const int COL_INVERSIONE_SEGNO_DARE_AVERE = 7;

        /// <summary>
        /// Call this once before any other member, because every catch block writes through the
        /// stored writer. A later call replaces the writer for all later calls.
        /// </summary>
        public static void SetLog(VelveDex.Log registratore) {
            _Registratore = registratore;
        }

        /// <summary>
        /// Builds the invoice mapping table from the editor's controls. Rows come in a fixed order:
        /// first the parameter row, then -3 association rows from the third tab when the client and
        /// invoice sheet names differ, then -2 heading rows from the "Parametri" page, then one row
        /// per filled or mandatory text box of the data pages, then a forced partita IVA row if
        /// that tag is missing. A final pass cleans up the cyclic groups. Column numbers come from
        /// searching row 0 of dataGridViewExcel, and any exception returns null.
        /// </summary>
        public static DataTable PreparaDatiDaSalvare(TabControl tabCtrlStruttura, DataGridView dataGridViewExcel, DataSet dataSetExcel)
        {
            try
            {
                _Registratore.Write("Entro in PreparaDatiDaSalvare");
                // The column order is the order of the saved sheet, because the writers emit
                // ItemArray position by position. After ScriviFoglioRegole drops
                // NumRigaConCampiCiclici, the remaining 13 columns line up one for one with the 13
                // titles of ScriviRigaTitoli, and LeggiFoglioExcelRegole maps cells back by those
                // titles.
                DataTable dt = new DataTable();
                dt.Columns.Add("NumeroColonna");
                dt.Columns.Add("IntestazioneColonna");
                dt.Columns.Add("TagXMLFepa");
                dt.Columns.Add("Ciclico");
                dt.Columns.Add("TagXmlInizioCiclicita");
                dt.Columns.Add("NomeFoglio");
                // The position of this column matters: ControlloCampiObbligatori reads the group
                // id as ItemArray[6]. ScriviFoglioRegole removes the column by name before
                // writing, so the group id exists only in memory.
                dt.Columns.Add("NumRigaConCampiCiclici");
                dt.Columns.Add("PresenzaIntestazione");
                dt.Columns.Add("NumRigheIntestazione");
                dt.Columns.Add("FatturaSuPiuRighe");
                dt.Columns.Add("TipoFatture");
                dt.Columns.Add("NomeFoglioFatture");
                dt.Columns.Add("PrimoUltimoRigo");
                dt.Columns.Add("NomeFoglioClientiFornitori");
                // Per poter ordinare la tabella in base al valore della colonna come numerico e non come stringa
                // invertiamo il tipo di dato a questa colonna
                dt.Columns[0].DataType = System.Type.GetType("System.Int32");

                // A single builder variable. The first matching control on the parameter pages
                // creates the parameter row, and later controls fill more of its columns.
                DataRow row = null;

                //--------- parametri generale ---------------------
                _Registratore.Write("\t compilo i parametri generali");

                // The page is looked up by its Name. If no page is named "Parametri", the indexer
                // gives null, page.Name throws, and the method returns null. The same page is
                // walked again below for the heading text boxes.
                TabPage page = tabCtrlStruttura.TabPages["Parametri"];
                _Registratore.Write("\t esamino il tab " + page.Name.ToString());

                // Only controls placed directly on the page are seen, because Controls is not
                // recursive. A checkbox or text box inside a panel or group box on this page is
                // ignored.
                foreach (Control control in page.Controls)
                {
                    if ((control is CheckBox) && (control.Tag != null))
                    {
                        string tag = control.Tag.ToString();
                        // Tags are compared in lower case, so the designer's spelling of capitals
                        // does not matter. Each checkbox becomes the literal "Si" or "No", the
                        // values LeggiFoglioExcelRegole later tests with ToLower().Equals("si").
                        if (tag.ToLower().CompareTo("fattura su piu righe") == 0)
                        {
                            if (row == null)
                                row = dt.NewRow();

                            if (((CheckBox)control).Checked == true)
                                row["FatturaSuPiuRighe"] = "Si";
                            else
                                row["FatturaSuPiuRighe"] = "No";
                        }
                        else if (tag.ToLower().CompareTo("presenza intestazione") == 0)
                        {
                            if (row == null)
                                row = dt.NewRow();

                            if (((CheckBox)control).Checked == true)
                                row["PresenzaIntestazione"] = "Si";
                            else
                                row["PresenzaIntestazione"] = "No";
                        }
                    }
                    if ((control is ComboBox) && (control.Tag != null))
                    {
                        string tag = control.Tag.ToString();
                        // Combo boxes contribute their displayed Text, not a selected index, so
                        // the saved value is exactly the string the user sees.
                        // ControlloCampiObbligatori later compares TipoFatture with 'Vendite'.
                        if (tag.ToLower().CompareTo("selezione tipo fattura") == 0)
                        {
                            if (row == null)
                                row = dt.NewRow();

                            row["TipoFatture"] = ((ComboBox)control).Text.ToString();
                        }
                        else if (tag.ToLower().CompareTo("selezione foglio dati fatture") == 0)
                        {
                            if (row == null)
                                row = dt.NewRow();

                            // The invoice sheet name chosen here is compared below with the client
                            // sheet name to decide whether the association rows are built.
                            row["NomeFoglioFatture"] = ((ComboBox)control).Text.ToString();
                        }
                        else if (tag.ToLower().CompareTo("selezione foglio dati clienti") == 0)
                        {
                            if (row == null)
                                row = dt.NewRow();

                            row["NomeFoglioClientiFornitori"] = ((ComboBox)control).Text.ToString();
                        }
                    }
                    // Text boxes on this page carry a Tag with '|'-separated parts, where part 1
                    // names the field. Only the heading-row-count box is used here, and only when
                    // it holds text: the && stops before tags[1] is read for an empty box, so a
                    // one-part Tag only throws when its box has text.
                    if ((control is TextBox) && (control.Tag != null))
                    {
                        string tagValue = ((TextBox)control).Tag.ToString();
                        string textValue = ((TextBox)control).Text.ToString();

                        string[] tags = tagValue.Split('|');
                        // NUMERO RIGHE INTESTAZIONE
                        if (textValue.CompareTo("") != 0 && tags[1].ToLower().CompareTo("numerorigheintestazione") == 0)
                        {
                            if (row == null)
                                row = dt.NewRow();

                            // The count is stored exactly as typed, with no number check.
                            // LeggiFoglioExcelRegole later runs Convert.ToInt32 on it, so "2"
                            // reads back as 2 heading rows, while non-numeric text makes that read
                            // return null.
                            row["NumRigheIntestazione"] = textValue;
                        }
                    }

                }

                //--------- clienti fornitori ---------------------
                // Recupero il controllo pagina del tab
                TabPage pageClientiFornitori = tabCtrlStruttura.TabPages[1];
                // The clients page is taken by position, index 1, and the association page below
                // by index 2. Reordering the tabs therefore changes which pages are read for these
                // rows.
                _Registratore.Write("\t esamino il tab " + pageClientiFornitori.Name.ToString());

                // Ciclo le combo e completo la riga dei parametri
                foreach (Control control in pageClientiFornitori.Controls)
                {
                    if ((control is ComboBox) && (control.Tag != null))
                    {
                        string tag = control.Tag.ToString();
                        if (tag.ToLower().CompareTo("selezione foglio dati clienti") == 0)
                        {
                            // This writes into the parameter row left over from the first loop. If
                            // that loop matched no control, row is still null, the assignment
                            // throws and the method returns null. A value set here replaces the
                            // one taken from the Parametri page, because this loop runs second.
                            row["NomeFoglioClientiFornitori"] = ((ComboBox)control).Text.ToString();
                        }
                        if (tag.ToLower().CompareTo("selezione primo ultimo rigo") == 0)
                        {
                            // PrimoUltimoRigo is filled only from this page, so it stays empty in
                            // the saved parameter row when the page has no such combo.
                            row["PrimoUltimoRigo"] = ((ComboBox)control).Text.ToString();
                        }
                    }
                }
                // Aggiungo la riga alla tabella
                dt.Rows.Add(row);

                //--------- dati fatture ---------------------
                string nomeFoglioClientiFornitori = string.Empty;
                string nomeFoglioFatture = string.Empty;
                // The flag is true only when the two sheet names differ. An empty name against a
                // real one counts as different; two empty names count as equal, and then no
                // association rows are built.
                bool fogliDiversi = false;

                // Recupero i nomi dei fogli clienti e fatture e verifico se sono diversi
                if (!row["NomeFoglioClientiFornitori"].ToString().Equals(row["NomeFoglioFatture"].ToString()))
                {
                    // For example, invoices on sheet "Fatture" and clients on "Clienti" set the
                    // flag. The flag also makes the data-page loop below switch the grid between
                    // those two sheets before each column search.
                    fogliDiversi = true;
                    nomeFoglioClientiFornitori = row["NomeFoglioClientiFornitori"].ToString();
                    nomeFoglioFatture = row["NomeFoglioFatture"].ToString();
                    // The association and identification rows below are looked up in the invoice
                    // sheet, whichever sheet the grid shows now.
                    dataGridViewExcel.DataSource = dataSetExcel.Tables[nomeFoglioFatture];
                    // Recupero il controllo pagina del tab
                    TabPage pageDatiFattura = tabCtrlStruttura.TabPages[2];
                    // The third tab, taken by position, provides the rows that get the invoice
                    // sheet as NomeFoglio and -3 as their column number.
                    _Registratore.Write("\t esamino il tab " + pageDatiFattura.Name.ToString());

                    // Restarts the builder so that the first association text box creates a new
                    // DataRow instead of editing the parameter row already in the table.
                    row = null;
                    // Ciclo i text box e compongo la tabella con il nome foglio, colonna e tag collegato
                    foreach (Control control in pageDatiFattura.Controls)
                    {
                        if (control is TextBox)
                        {
                            _Registratore.Write("\t\t esamino il text " + control.Name.ToString());

                            // Recupero la casella testo e il TAG di riferimento
                            string textValue = ((TextBox)control).Text;
                            if (((TextBox)control).Tag != null)
                            {
                                string tagValue = ((TextBox)control).Tag.ToString();
                                string[] tags = tagValue.Split('|');
                                // Verifico che esista un nome intestazione colonna
                                if (textValue.CompareTo("") != 0)
                                {
                                    if (row == null)
                                        row = dt.NewRow();
                                    row["IntestazioneColonna"] = textValue;
                                    // -3 marks an association row, which the writers paint blue.
                                    // Its real column index travels inside TagXMLFepa rather than
                                    // in NumeroColonna, so the checks that filter on NumeroColonna
                                    // >= 0 never count it.
                                    row["NumeroColonna"] = -3;
                                    // Verifico che intestazione colonna sia presente su Excel per reperire il numero di colonna
                                    int index = -1;
                                    // Searches the headings in the grid's first row with an exact
                                    // text match, and the first hit wins. For example, Tag part 1
                                    // "CodiceCliente" with its heading in grid column 4 gives
                                    // TagXMLFepa "CodiceCliente|4"; a heading that is not found
                                    // gives "CodiceCliente|-1". The grid needs at least one row,
                                    // or Rows[0] throws.
                                    for (int i = 0; i < dataGridViewExcel.Rows[0].Cells.Count; i++)
                                    {
                                        if (dataGridViewExcel.Rows[0].Cells[i].Value.ToString().CompareTo(textValue) == 0)
                                        {
                                            index = i;
                                            break;
                                        }
                                    }
                                    row["TagXMLFepa"] = tags[1] + "|" + index;
                                    // Ciclico is set, to "No", only when the Tag's third part is
                                    // empty; otherwise it stays unset on these rows. Reading
                                    // tags[2] requires the Tag to have at least three parts.
                                    if (tags[2].ToLower().CompareTo("") == 0)
                                        row["Ciclico"] = "No";
                                    // The sheet name comes from the parameter row's invoice sheet,
                                    // not from a page Tag as for the other row kinds.
                                    row["NomeFoglio"] = nomeFoglioFatture;
                                    dt.Rows.Add(row);

                                    _Registratore.Write("\t\t aggiunta riga numero colonna " + row["NumeroColonna"].ToString());
                                    _Registratore.Write("\t\t aggiunta riga intestazione " + row["IntestazioneColonna"].ToString());
                                    _Registratore.Write("\t\t aggiunta riga tag " + row["TagXMLFepa"].ToString());
                                    _Registratore.Write("\t\t aggiunta riga ciclico " + row["Ciclico"].ToString());

                                    // Cleared after each Rows.Add, because a DataRow already in
                                    // the table cannot be added a second time. The next text box
                                    // with text then starts a fresh row.
                                    row = null;
                                }
                            }
                        }
                    }
                }

                //--------- testata ---------------------
                row = null;
                // Ciclo i text box e compongo la tabella con il nome foglio, colonna e tag collegato
                foreach (Control control in page.Controls)
                {
                    // Second pass over the Parametri page: every filled, tagged text box except
                    // the heading-row count becomes a -2 heading row. The grid still shows the
                    // invoice sheet if fogliDiversi switched it above, and otherwise whatever
                    // sheet it showed when the method was called.
                    if (control is TextBox)
                    {
                        _Registratore.Write("\t\t esamino il text " + control.Name.ToString());

                        // Recupero la casella testo e il TAG di riferimento
                        string textValue = ((TextBox)control).Text;
                        if (((TextBox)control).Tag != null)
                        {
                            string tagValue = ((TextBox)control).Tag.ToString();
                            string[] tags = tagValue.Split('|');
                            // Verifico che esista un nome intestazione colonna
                            if (textValue.CompareTo("") != 0 && tags[1].ToLower().CompareTo("numerorigheintestazione") != 0)
                            {
                                if (row == null)
                                    row = dt.NewRow();
                                row["IntestazioneColonna"] = textValue;
                                // -2 marks a heading-field row, which the writers paint yellow. As
                                // with -3, the column index found below is appended to TagXMLFepa
                                // after a '|'.
                                row["NumeroColonna"] = -2;
                                // Verifico che intestazione colonna sia presente su Excel per reperire il numero di colonna
                                int index = -1;
                                for (int i = 0; i < dataGridViewExcel.Rows[0].Cells.Count; i++)
                                {
                                    if (dataGridViewExcel.Rows[0].Cells[i].Value.ToString().CompareTo(textValue) == 0)
                                    {
                                        index = i;
                                        break;
                                    }
                                }

                                // The page's own Tag supplies the sheet name in its second part.
                                // Without a Tag, NomeFoglio stays unset; a Tag with no '|' throws.
                                if (page.Tag != null)
                                {
                                    tagValue = page.Tag.ToString();
                                    string[] tmptags = tagValue.Split('|');
                                    row["NomeFoglio"] = tmptags[1];
                                }

                                row["TagXMLFepa"] = tags[1] + "|" + index;
                                // Heading rows are never cyclic.
                                row["Ciclico"] = "No";
                                dt.Rows.Add(row);

                                _Registratore.Write("\t\t aggiunta riga numero colonna " + row["NumeroColonna"].ToString());
                                _Registratore.Write("\t\t aggiunta riga intestazione " + row["IntestazioneColonna"].ToString());
                                _Registratore.Write("\t\t aggiunta riga tag " + row["TagXMLFepa"].ToString());
                                _Registratore.Write("\t\t aggiunta riga ciclico " + row["Ciclico"].ToString());

                                row = null;
                            }
                        }
                    }
                }

                //--------- dati fatture ---------------------
                _Registratore.Write("\t compilo la tabella");

                // Ciclo tutte le pagine del tab e verifico se sono pagine di dati
                foreach (TabPage p in tabCtrlStruttura.TabPages)
                {
                    _Registratore.Write("\t esamino il tab " + p.Name.ToString());

                    // Every page except the one named "parametri" and any page whose name contains
                    // "associazione" yields ordinary rows here; names are compared in lower case.
                    // The clients page at index 1 is not excluded, so its text boxes also become
                    // rows in this pass.
                    if (p.Name.ToString().ToLower().CompareTo("parametri") != 0 && p.Name.ToString().ToLower().Contains("associazione") == false)
                    {
                        // Ciclo i text box e compongo la tabella con il nome foglio, colonna e tag collegato
                        foreach (Control control in p.Controls)
                        {
                            if (control is TextBox)
                            {
                                _Registratore.Write("\t\t esamino il text " + control.Name.ToString());

                                // Recupero la casella testo e il TAG di riferimento
                                string textValue = ((TextBox)control).Text;
                                if (((TextBox)control).Tag != null)
                                {
                                    string tagValue = ((TextBox)control).Tag.ToString();
                                    // A row is emitted for a box that has text, or for an empty
                                    // box whose Tag's first part is "obbligatorio"; an empty
                                    // optional box produces nothing. The OR stops before tags[0]
                                    // when the box has text.
                                    string[] tags = tagValue.Split('|');
                                    // Verifico che esista un nome intestazione colonna
                                    if (textValue.CompareTo("") != 0 || tags[0].ToLower().CompareTo("obbligatorio") == 0)
                                    {
                                        if (row == null)
                                            row = dt.NewRow();
                                        if (textValue.CompareTo("") == 0)
                                        {
                                            row["IntestazioneColonna"] = "";
                                            // An empty mandatory field gets column -1 and an empty
                                            // heading. ScriviFoglioRegole drops exactly that
                                            // combination when writing, so such rows stay in
                                            // memory but never reach the Rules sheet.
                                            row["NumeroColonna"] = -1;
                                        }
                                        else
                                        {
                                            row["IntestazioneColonna"] = textValue;
                                            // With two different sheets, each page's headings are
                                            // looked up in their own sheet: the "dati clienti"
                                            // page in the client sheet, every other page in the
                                            // invoice sheet. DataSource is rebound only when it
                                            // differs, and the grid is left showing whichever
                                            // sheet was bound last.
                                            if (fogliDiversi == true)
                                            {
                                                if (p.Name.ToString().ToLower().CompareTo("dati clienti") == 0)
                                                {
                                                    if (dataGridViewExcel.DataSource.Equals(dataSetExcel.Tables[nomeFoglioClientiFornitori]) == false)
                                                    {
                                                        dataGridViewExcel.DataSource = dataSetExcel.Tables[nomeFoglioClientiFornitori];
                                                        dataGridViewExcel.Refresh();
                                                    }
                                                }
                                                else
                                                {
                                                    if (dataGridViewExcel.DataSource.Equals(dataSetExcel.Tables[nomeFoglioFatture]) == false)
                                                    {
                                                        dataGridViewExcel.DataSource = dataSetExcel.Tables[nomeFoglioFatture];
                                                        dataGridViewExcel.Refresh();
                                                    }
                                                }
                                                // Verifico che intestazione colonna sia presente su Excel per reperire il numero di colonna
                                                for (int i = 0; i < dataGridViewExcel.Rows[0].Cells.Count; i++)
                                                {
                                                    // The first matching heading in grid row 0 gives the
                                                    // zero-based column; for example, "Imponibile" in
                                                    // the third grid column gives 2. When nothing
                                                    // matches, NumeroColonna stays null, which both the
                                                    // "<> -1" view filter and the ">= 0" checks leave
                                                    // out.
                                                    if (dataGridViewExcel.Rows[0].Cells[i].Value.ToString().CompareTo(textValue) == 0)
                                                    {
                                                        row["NumeroColonna"] = i;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Verifico che intestazione colonna sia presente su Excel per reperire il numero di colonna
                                                for (int i = 0; i < dataGridViewExcel.Rows[0].Cells.Count; i++)
                                                {
                                                    if (dataGridViewExcel.Rows[0].Cells[i].Value.ToString().CompareTo(textValue) == 0)
                                                    {
                                                        row["NumeroColonna"] = i;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // Ordinary rows store the bare tag path from part 1 of the
                                        // Tag, with no "|index" suffix, so
                                        // ControlloCampiObbligatori can match them by full path.
                                        row["TagXMLFepa"] = tags[1];
                                        // The page Tag is read here without a null check, so every
                                        // data page needs one. Part 0 is the prefix of the cyclic
                                        // group id, and part 1 is the sheet name written to
                                        // NomeFoglio.
                                        tagValue = p.Tag.ToString();
                                        string[] tmptags = tagValue.Split('|');
                                        if (tags[2].ToLower().CompareTo("") == 0)
                                        {
                                            row["Ciclico"] = "No";
                                        }
                                        else
                                        {
                                            // Campo ciclico: imposto il tag padre della ciclicità e il numero di riga ciclica
                                            // ricavato dal penultimo carattere del nome della casella testo
                                            row["Ciclico"] = "Si";
                                            string sNomeTextCiclico = ((TextBox)control).Name;
                                            // The group digit is the next-to-last character of the
                                            // text box Name. For example, a box named
                                            // "txtImporto21" on a page tagged "3|Fatture" gives
                                            // "21", then 2, then NumRigaConCampiCiclici "32". A
                                            // name shorter than two characters, or a non-digit in
                                            // that position, throws.
                                            string strLastTwoNumber = sNomeTextCiclico.Substring(sNomeTextCiclico.Length - 2, 2);
                                            int nRigaCiclico = Convert.ToInt32(strLastTwoNumber.Substring(0, 1));
                                            // Every cyclic row first gets the same fixed start
                                            // tag. The loop at the end keeps it only on the first
                                            // row of each group.
                                            row["TagXmlInizioCiclicita"] = "FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee";
                                            row["NumRigaConCampiCiclici"] = tmptags[0] + nRigaCiclico;
                                        }
                                        // The saved sheet name is always the page Tag's second
                                        // part, independent of which sheet the grid was switched
                                        // to above.
                                        row["NomeFoglio"] = tmptags[1];
                                        dt.Rows.Add(row);

                                        _Registratore.Write("\t\t aggiunta riga numero colonna " + row["NumeroColonna"].ToString());
                                        _Registratore.Write("\t\t aggiunta riga intestazione " + row["IntestazioneColonna"].ToString());
                                        _Registratore.Write("\t\t aggiunta riga tag " + row["TagXMLFepa"].ToString());
                                        _Registratore.Write("\t\t aggiunta riga ciclico " + row["Ciclico"].ToString());
                                        _Registratore.Write("\t\t aggiunta riga inizio ciclicita " + row["TagXmlInizioCiclicita"].ToString());
                                        _Registratore.Write("\t\t aggiunta numero riga con campi ciclici " + row["NumRigaConCampiCiclici"].ToString());

                                        row = null;
                                    }
                                }
                            }
                        }
                    }
                }

                bool partitaIvaPresente = false;
                foreach (DataRow tmprow in dt.Rows)
                {
                    // Position 2 is TagXMLFepa. Only ordinary rows can match, because -2 and -3
                    // rows carry a "|index" suffix; a row with this path counts as present
                    // whatever its column number.
                    if (tmprow.ItemArray[2].Equals("FatturaElettronica.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice"))
                    {
                        partitaIvaPresente = true;
                        break;
                    }
                }

                // Se in mappatura è assente il campo partita IVA del cedente lo aggiungiamo forzatamente con un valore fisso
                if (partitaIvaPresente == false)
                {
                    // The forced row uses column -1 with the non-empty heading "ZCAMPOFORZATO".
                    // ScriviFoglioRegole therefore keeps it and paints it orange instead of
                    // dropping it, while ControlloCampiObbligatori still ignores it, since its
                    // filters require NumeroColonna >= 0.
                    row = dt.NewRow();
                    row["IntestazioneColonna"] = "ZCAMPOFORZATO";
                    row["NumeroColonna"] = -1;
                    row["TagXMLFepa"] = "FatturaElettronica.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice";
                    row["Ciclico"] = "No";
                    if (page.Tag != null)
                    {
                        string tagValue = page.Tag.ToString();
                        string[] tmptags = tagValue.Split('|');
                        row["NomeFoglio"] = tmptags[1];
                    }
                    dt.Rows.Add(row);
                }

                // SCORRIAMO LE RIGHE CICLICHE ORDINATE PER NUMERO DI RIGO.
                if (dt.Rows.Count > 0)
                {
                    // Selects the mapped cyclic rows, leaving out those whose NumeroColonna is
                    // null or -1, and sorts them by group id. The sort column holds strings, so
                    // the order is textual, but equal ids still end up adjacent, which is all the
                    // loop below needs.
                    DataView dvSort = new DataView(dt, "Ciclico = 'Si' and NumeroColonna <> -1", "NumRigaConCampiCiclici", DataViewRowState.CurrentRows);

                    // Se più campi hanno lo stesso numero di riga ciclica il tag inizio ciclicità
                    // resta solo sul primo, sugli altri viene svuotato perchè non è ammesso 2 volte
                    int nRigaAnalisi1 = 0;
                    // Walks the sorted rows while remembering the previous group id. The first row
                    // of each group keeps TagXmlInizioCiclicita and every later row of that group
                    // has it cleared: with ids "21", "21", "32", rows one and three keep it. A
                    // non-numeric page prefix makes Convert.ToInt32 throw, and a group id that
                    // converts to 0 loses the tag even on its first row.
                    for (int i = 0; i < dvSort.Count; i++)
                    {
                        int nRigaAnalisi2 = Convert.ToInt32(dvSort[i]["NumRigaConCampiCiclici"]);
                        if (nRigaAnalisi2 != nRigaAnalisi1)
                        {
                            nRigaAnalisi1 = nRigaAnalisi2;
                        }
                        else
                        {
                            // Editing through the view changes the underlying DataRow in dt.
                            // Neither the filter column nor the sort column is touched, so the
                            // view keeps the same rows in the same order while the loop runs.
                            dvSort[i]["TagXmlInizioCiclicita"] = "";
                        }
                    }
                }

                _Registratore.Write("Esco da PreparaDatiDaSalvare");
                return dt;
            }
            catch(Exception ex)
            {
                _Registratore.Write(string.Format("PreparaDatiDaSalvare " + ex.ToString()));
                // Callers must test for null. Any failure above, such as a missing page, a short
                // Tag or a grid without rows, ends here and the partial table is discarded.
                return null;
            }
        }

        /// <summary>
        /// Builds the bank-statement mapping table: a parameter row with the heading-row count and
        /// "Si", then one row per filled or mandatory text box of every page except "Parametri".
        /// Unlike the invoice version there are no -2 or -3 rows and no cyclic columns, pages
        /// containing "associazione" are not skipped, and the grid is never rebound.
        /// </summary>
        public static DataTable PreparaDatiDaSalvareEstrattoConto(TabControl tabCtrlStruttura, DataGridView dataGridViewExcel, DataSet dataSetExcel)
        {
            try
            {
                _Registratore.Write("Entro in PreparaDatiDaSalvareEstrattoConto");

                DataTable dt = new DataTable();
                dt.Columns.Add("NumeroColonna");
                dt.Columns.Add("IntestazioneColonna");
                dt.Columns.Add("TagXMLFepa");
                dt.Columns.Add("NomeFoglio");
                dt.Columns.Add("PresenzaIntestazione");
                dt.Columns.Add("NumRigheIntestazione");

                // Per poter ordinare la tabella in base al valore della colonna come numerico e non come stringa
                // invertiamo il tipo di dato a questa colonna
                dt.Columns[0].DataType = System.Type.GetType("System.Int32");

                DataRow row = null;
                row = dt.NewRow();
                // The count comes from the static field on FrmMain, which
                // LeggiFoglioExcelEstrattoConto sets when called with "N" and the Rules readers
                // set when loading a map. One of them must have run for the saved value to match
                // the sheet.
                row["NumRigheIntestazione"] = FrmMain._nNumeroRigheIntestazione;
                row["PresenzaIntestazione"] = "Si";
                // The parameter row leaves NumeroColonna null, so the writer gives it the default
                // green colour. The writer then restyles its cells 4 and 5, Presenza intestazione
                // and Numero righe intestazione.
                dt.Rows.Add(row);
                row = null;

                //--------- dati estratto conto ---------------------
                _Registratore.Write("\t compilo la tabella");

                // Ciclo tutte le pagine del tab e verifico se sono pagine di dati
                foreach (TabPage p in tabCtrlStruttura.TabPages)
                {
                    _Registratore.Write("\t esamino il tab " + p.Name.ToString());

                    if (p.Name.ToString().ToLower().CompareTo("parametri") != 0)
                    {
                        // Ciclo i text box e compongo la tabella con il nome foglio, colonna e tag collegato
                        foreach (Control control in p.Controls)
                        {
                            if (control is TextBox)
                            {
                                _Registratore.Write("\t\t esamino il text " + control.Name.ToString());

                                // Recupero la casella testo e il TAG di riferimento
                                string textValue = ((TextBox)control).Text;
                                if (((TextBox)control).Tag != null)
                                {
                                    string tagValue = ((TextBox)control).Tag.ToString();
                                    string[] tags = tagValue.Split('|');
                                    // Verifico che esista un nome intestazione colonna
                                    if (textValue.CompareTo("") != 0 || tags[0].ToLower().CompareTo("obbligatorio") == 0)
                                    {
                                        // nomi tag saltati in quanto parametri e non devono andare su excel
                                        if (tags[1].ToLower().CompareTo("numerorigheintestazione") != 0)
                                        {
                                            if (row == null)
                                                row = dt.NewRow();
                                            if (textValue.CompareTo("") == 0)
                                            {
                                                row["IntestazioneColonna"] = "";
                                                // -1 with an empty heading marks an unmapped
                                                // mandatory field. ScriviFoglioRegoleEstrattiConti
                                                // writes such rows anyway, in orange.
                                                row["NumeroColonna"] = -1;
                                            }
                                            else
                                            {
                                                row["IntestazioneColonna"] = textValue;
                                                // Verifico che intestazione colonna sia presente su Excel per reperire il numero di colonna
                                                for (int i = 0; i < dataGridViewExcel.Rows[0].Cells.Count; i++)
                                                {
                                                    // Here the text is compared with the grid's column
                                                    // names, not with the cells of row 0. For a grid
                                                    // bound to a table from this class's loaders those
                                                    // names are the letters A, B, …, AA, so the text "C"
                                                    // maps to column 2. Text that names no column leaves
                                                    // NumeroColonna null, and the loop bound still needs
                                                    // at least one grid row.
                                                    if (dataGridViewExcel.Columns[i].Name.CompareTo(textValue) == 0)
                                                    {
                                                        row["NumeroColonna"] = i;
                                                        break;
                                                    }
                                                }
                                            }
                                            row["TagXMLFepa"] = tags[1];
                                            // Each page Tag needs at least two '|'-separated
                                            // parts; part 1 becomes the sheet name for every row
                                            // of that page.
                                            tagValue = p.Tag.ToString();
                                            string[] tmptags = tagValue.Split('|');
                                            row["NomeFoglio"] = tmptags[1];
                                            dt.Rows.Add(row);

                                            _Registratore.Write("\t\t aggiunta riga numero colonna " + row["NumeroColonna"].ToString());
                                            _Registratore.Write("\t\t aggiunta riga intestazione " + row["IntestazioneColonna"].ToString());
                                            _Registratore.Write("\t\t aggiunta riga tag " + row["TagXMLFepa"].ToString());

                                            row = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                _Registratore.Write("Esco da PreparaDatiDaSalvareEstrattoConto");
                return dt;
            }
            catch(Exception ex)
            {
                _Registratore.Write(string.Format("PreparaDatiDaSalvareEstrattoConto " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Same construction as PreparaDatiDaSalvareEstrattoConto with one difference: headings are
        /// looked up in the cell values of the grid's first row, so the user's text must equal a
        /// heading text rather than a column letter.
        /// </summary>
        public static DataTable PreparaDatiDaSalvareRaggruppamentoIva(TabControl tabCtrlStruttura, DataGridView dataGridViewExcel, DataSet dataSetExcel)
        {
            try
            {
                _Registratore.Write("Entro in PreparaDatiDaSalvareRaggruppamentoIva");

                DataTable dt = new DataTable();
                dt.Columns.Add("NumeroColonna");
                dt.Columns.Add("IntestazioneColonna");
                dt.Columns.Add("TagXMLFepa");
                dt.Columns.Add("NomeFoglio");
                dt.Columns.Add("PresenzaIntestazione");
                dt.Columns.Add("NumRigheIntestazione");
                // Per poter ordinare la tabella in base al valore della colonna come numerico e non come stringa
                // invertiamo il tipo di dato a questa colonna
                dt.Columns[0].DataType = System.Type.GetType("System.Int32");

                DataRow row = null;
                row = dt.NewRow();
                // Reads the same static heading-row count on FrmMain, so whichever statement load
                // or Rules read set it last decides the saved value.
                row["NumRigheIntestazione"] = FrmMain._nNumeroRigheIntestazione;
                row["PresenzaIntestazione"] = "Si";
                    dt.Rows.Add(row);
                    row = null;

                //--------- dati raggruppamento iva ---------------------
                _Registratore.Write("\t compilo la tabella");

                // Ciclo tutte le pagine del tab e verifico se sono pagine di dati
                foreach (TabPage p in tabCtrlStruttura.TabPages)
                {
                    _Registratore.Write("\t esamino il tab " + p.Name.ToString());

                    if (p.Name.ToString().ToLower().CompareTo("parametri") != 0)
                    {
                        // Ciclo i text box e compongo la tabella con il nome foglio, colonna e tag collegato
                        foreach (Control control in p.Controls)
                        {
                            if (control is TextBox)
                            {
                                _Registratore.Write("\t\t esamino il text " + control.Name.ToString());

                                // Recupero la casella testo e il TAG di riferimento
                                string textValue = ((TextBox)control).Text;
                                if (((TextBox)control).Tag != null)
                                {
                                    string tagValue = ((TextBox)control).Tag.ToString();
                                    string[] tags = tagValue.Split('|');
                                    // Verifico che esista un nome intestazione colonna
                                    if (textValue.CompareTo("") != 0 || tags[0].ToLower().CompareTo("obbligatorio") == 0)
                                    {
                                        // nomi tag saltati in quanto parametri e non devono andare su excel
                                        if (tags[1].ToLower().CompareTo("numerorigheintestazione") != 0)
                                        {
                                            if (row == null)
                                                row = dt.NewRow();
                                            if (textValue.CompareTo("") == 0)
                                            {
                                                row["IntestazioneColonna"] = "";
                                                row["NumeroColonna"] = -1;
                                            }
                                            else
                                            {
                                                row["IntestazioneColonna"] = textValue;
                                                // Verifico che intestazione colonna sia presente su Excel per reperire il numero di colonna
                                                for (int i = 0; i < dataGridViewExcel.Rows[0].Cells.Count; i++)
                                                {
                                                    // Exact match against the first grid row, where the
                                                    // first equal heading wins. If nothing matches,
                                                    // NumeroColonna stays null and the row is still
                                                    // written, in green.
                                                    if (dataGridViewExcel.Rows[0].Cells[i].Value.ToString().CompareTo(textValue) == 0)
                                                    {
                                                        row["NumeroColonna"] = i;
                                                        break;
                                                    }
                                                }
                                            }
                                            row["TagXMLFepa"] = tags[1];
                                            tagValue = p.Tag.ToString();
                                            string[] tmptags = tagValue.Split('|');
                                            row["NomeFoglio"] = tmptags[1];
                                            dt.Rows.Add(row);

                                            _Registratore.Write("\t\t aggiunta riga numero colonna " + row["NumeroColonna"].ToString());
                                            _Registratore.Write("\t\t aggiunta riga intestazione " + row["IntestazioneColonna"].ToString());
                                            _Registratore.Write("\t\t aggiunta riga tag " + row["TagXMLFepa"].ToString());

                                            row = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                _Registratore.Write("Esco da PreparaDatiDaSalvareRaggruppamentoIva");
                return dt;
            }
            catch(Exception ex)
            {
                _Registratore.Write(string.Format("PreparaDatiDaSalvareRaggruppamentoIva " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Checks an invoice mapping table from PreparaDatiDaSalvare in a fixed order and stops at
        /// the first missing requirement, asking whether to save anyway. It returns 3 when every
        /// check passes, 1 when the user answers Yes, and 2 on No or on any exception. Only rows
        /// with NumeroColonna &gt;= 0 count as mapped. It must run before ScriviFoglioRegole
        /// removes column 6, and it blanks that column for CodiceIVA groups.
        /// </summary>
        public static int ControlloCampiObbligatori(DataTable dt)
        {
            try
            {
                // VERIFICO QUALI CAMPI SONO OBBLIGATORI
                // CONTROLLO SE E' UNA MAPPATURA FATTURE ATTIVE
                bool fattureAttive = false;
                // Only the parameter row carries TipoFatture, so this is true when that combo's
                // text was Vendite. Any other choice, including none, takes the branch that checks
                // the supplier (cedente) fields instead of the customer (cessionario) ones.
                string strValue = "TipoFatture = 'Vendite'";
                DataRow[] drTmp = dt.Select(strValue);
                if (drTmp.Length > 0)
                    fattureAttive = true;

                if (fattureAttive == true)
                {
                    // CONTROLLO SE E' STATO MAPPATO PARTITA IVA OPPURE CODICE FISCALE
                    // SE ENTRAMBI MANCANTI DOMANDO SE SALVARE COMUNQUE
                    strValue = "( TagXMLFepa = 'FatturaElettronica.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA.IdCodice' Or "
                             + "  TagXMLFepa = 'FatturaElettronica.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici.CodiceFiscale' ) And "
                             + "NumeroColonna >= 0";
                    // -2 and -3 rows can never match these filters, because their TagXMLFepa ends
                    // in "|index". The requirement is met by one ordinary row with either path and
                    // a real column.
                    drTmp = dt.Select(strValue);
                    if (drTmp.Length <= 0)
                    {
                        string strMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n";
                        strMsg += "Occorre mappare la Partita Iva oppure il Codice Fiscale nei dati anagrafici.\n";
                        strMsg += "Si desidera salvare comunque ?\n\n";
                        strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; ";
                        strMsg += "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n";
                        strMsg += "Con \"No\" la mappa non viene salvata.";
                        // The default button is No (Button2), so pressing Enter declines to save.
                        DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.Yes)
                            return 1;
                        else
                            return 2;
                    }
                    // CONTROLLO SE E' STATO MAPPATO DENOMINAZIONE CLIENTE OPPURE COGNOME E NOME
                    // SE ENTRAMBI MANCANTI DOMANDO SE SALVARE COMUNQUE
                    strValue = "( TagXMLFepa = 'FatturaElettronica.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici.Anagrafica.Denominazione' Or "
                             + "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici.Anagrafica.Nome' Or "
                             + "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici.Anagrafica.Cognome' ) And "
                             + "NumeroColonna >= 0";
                    // Any one of the three paths mapped to a real column satisfies this check.
                    drTmp = dt.Select(strValue);
                    if (drTmp.Length <= 0)
                    {
                        string strMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n";
                        strMsg += "Occorre mappare la Denominazione oppure il Cognome e Nome del cliente nei dati anagrafici.\n";
                        strMsg += "Si desidera salvare comunque ?\n\n";
                        strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; ";
                        strMsg += "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n";
                        strMsg += "Con \"No\" la mappa non viene salvata.";
                        DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.Yes)
                            return 1;
                        else
                            return 2;
                    }
                }
                else
                {
                    // CONTROLLO SE E' STATO MAPPATO PARTITA IVA FORNITORE
                    // SE NO DOMANDO SE SALVARE COMUNQUE
                    strValue = "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice' And "
                             + "NumeroColonna >= 0";
                    // For the non-Vendite branch, the supplier VAT code must be mapped to a real
                    // column. The forced "ZCAMPOFORZATO" row that PreparaDatiDaSalvare adds when
                    // this tag is absent has column -1, so it does not satisfy this filter.
                    drTmp = dt.Select(strValue);
                    if (drTmp.Length <= 0)
                    {
                        string strMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n";
                        strMsg += "Occorre mappare la Partita Iva del fornitore nei dati anagrafici.\n";
                        strMsg += "Si desidera salvare comunque ?\n\n";
                        strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; ";
                        strMsg += "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n";
                        strMsg += "Con \"No\" la mappa non viene salvata.";
                        DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.Yes)
                            return 1;
                        else
                            return 2;
                    }
                    // CONTROLLO SE E' STATO MAPPATO DENOMINAZIONE FORNITORE
                    // SE NO DOMANDO SE SALVARE COMUNQUE
                    strValue = "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.Anagrafica.Denominazione' And "
                             + "NumeroColonna >= 0";
                    // Only Denominazione satisfies this branch; Nome or Cognome are not accepted
                    // here as they are for the customer.
                    drTmp = dt.Select(strValue);
                    if (drTmp.Length <= 0)
                    {
                        string strMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n";
                        strMsg += "Occorre mappare la Denominazione del fornitore nei dati anagrafici.\n";
                        strMsg += "Si desidera salvare comunque ?\n\n";
                        strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; ";
                        strMsg += "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n";
                        strMsg += "Con \"No\" la mappa non viene salvata.";
                        DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.Yes)
                            return 1;
                        else
                            return 2;
                    }
                }

                strValue = "( TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiGenerali.DatiGeneraliDocumento.Data' or "
                         + "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiGenerali.DatiGeneraliDocumento.Numero' ) And "
                         + "NumeroColonna >= 0";
                drTmp = dt.Select(strValue);
                // This counts matching rows, not distinct tags. With Data and Numero mapped once
                // each the count is 2 and the check passes; with either one alone it is 1 and the
                // user is asked.
                if (drTmp.Length < 2)
                {
                    string strMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n";
                    strMsg += "Occorre mappare la Data documento e il Numero documento nei dati testata.\n";
                    strMsg += "Si desidera salvare comunque ?\n\n";
                    strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; ";
                    strMsg += "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n";
                    strMsg += "Con \"No\" la mappa non viene salvata.";
                    DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Yes)
                        return 1;
                    else
                        return 2;
                }

                strValue = "TagXMLInizioCiclicita <> '' And "
                         + "NumeroColonna >= 0";
                drTmp = dt.Select(strValue);
                // After the deduplication in PreparaDatiDaSalvare, only the first mapped row of
                // each cyclic group still has a start tag, so this count equals the number of
                // line-detail groups with at least one mapped column. Zero means no body field is
                // mapped.
                int RigheRighiFatture = drTmp.Length;
                if (RigheRighiFatture == 0)
                {
                    // Nella mappa non è presente nessun campo del corpo della fattura
                    string strMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n";
                    strMsg += "Occorre mappare l'Imponibile del corpo della fattura.\n";
                    strMsg += "Si desidera salvare comunque ?\n\n";
                    strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; ";
                    strMsg += "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n";
                    strMsg += "Con \"No\" la mappa non viene salvata.";
                    DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Yes)
                        return 1;
                    else
                        return 2;
                }

                strValue = "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.PrezzoTotale' And "
                         + "NumeroColonna >= 0";
                drTmp = dt.Select(strValue);
                int RigheImponibili = drTmp.Length;
                // Needs at least one mapped PrezzoTotale per group. With groups "21" and "32" but
                // only one PrezzoTotale, 1 < 2 and the user is asked.
                if (RigheImponibili < RigheRighiFatture)
                {
                    string strMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n";
                    strMsg += "Occorre mappare l'Imponibile del corpo della fattura.\n";
                    strMsg += "Si desidera salvare comunque ?\n\n";
                    strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; ";
                    strMsg += "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n";
                    strMsg += "Con \"No\" la mappa non viene salvata.";
                    DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Yes)
                        return 1;
                    else
                        return 2;
                }

                // Il codice iva e' alternativo ad aliquota e natura: verifico che nello stesso gruppo ciclico
                // del codice iva non siano mappate anche aliquota o natura
                strValue = "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.AltriDatiGestionali.CodiceIVA' And "
                         + "NumeroColonna >= 0";
                // Position 6 of each row is its NumRigaConCampiCiclici group id. For each group
                // holding a mapped CodiceIVA, a mapped AliquotaIVA or Natura in the same group is
                // reported; otherwise the whole group is set aside for the next check.
                DataRow[] drCodiciIva = dt.Select(strValue);
                for (int i = 0; i < drCodiciIva.Length; i++)
                {
                    strValue = "(TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.AliquotaIVA' OR " +
                               "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.Natura') And " +
                               "NumeroColonna >= 0 And " +
                               " NumRigaConCampiCiclici = '" + drCodiciIva[i].ItemArray[6].ToString() + "'";
                    DataRow[] drAliquote = dt.Select(strValue);
                    if (drAliquote.Length > 0)
                    {
                        string strMsg = "La mappa risulta errata !\n";
                        strMsg += "Il campo Codice Iva e' alternativo al campo Aliquota Iva e/o Natura Iva.\n";
                        strMsg += "Si desidera salvare comunque ?\n\n";
                        strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile; ";
                        strMsg += "per poterla utilizzare procedere con la correzzione.\n\n";
                        strMsg += "Con \"No\" la mappa non viene salvata.";
                        DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.Yes)
                            return 1;
                        else
                            return 2;
                    }
                    else
                    {
                        // Il gruppo con il codice iva viene escluso dal controllo successivo
                        strValue = "NumRigaConCampiCiclici = '" + drCodiciIva[i].ItemArray[6].ToString() + "'";
                                    // Blanks the group id on every row of that group, mapped or
                                    // not, so the filter below, which needs a non-empty id, skips
                                    // the group. This changes the caller's table, but
                                    // ScriviFoglioRegole drops this column before writing, so the
                                    // saved sheet is unaffected.
                                    DataRow[] dratmp = dt.Select(strValue);
                                    foreach (DataRow tmprow in dratmp)
                                    {
                                        tmprow["NumRigaConCampiCiclici"] = "";
                                    }
                    }
                }

                // Verifico che in ogni gruppo di campi ciclici rimanente sia mappata l'aliquota iva oppure la natura
                strValue = "NumRigaConCampiCiclici <> '' And NumeroColonna >= 0";
                // Takes the mapped rows of the remaining groups in table order and runs a query
                // each time the group id differs from the previous row's. Each such group must
                // have AliquotaIVA or Natura mapped; for example, a group with only PrezzoTotale
                // mapped finds 0 rows and triggers the question.
                DataRow[] drCampiRighiCiclici = dt.Select(strValue);
                string strRigaCiclica = string.Empty;
                for (int i = 0; i < drCampiRighiCiclici.Length; i++)
                {
                    string nRigaCiclicaTmp = drCampiRighiCiclici[i].ItemArray[6].ToString();

                    if (nRigaCiclicaTmp.Equals(strRigaCiclica) == false)
                    {
                        strRigaCiclica = nRigaCiclicaTmp;

                        strValue = "(TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.AliquotaIVA' OR "
                                 + "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.Natura') And "
                                 + "TagXMLFepa <> 'FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.AltriDatiGestionali.CodiceIVA' And "
                                 + "TagXMLFepa <> 'FatturaElettronica.FatturaElettronicaBody.DatiBeniServizi.DettaglioLinee.PrezzoTotale' And "
                                 + "NumeroColonna >= 0 And "
                                 + "NumRigaConCampiCiclici = " + nRigaCiclicaTmp;
                        DataRow[] drAliquote = dt.Select(strValue);
                        if (drAliquote.Length == 0)
                        {
                            string strMsg = "La mappa risulta errata !\n";
                            strMsg += "Il campo Codice Iva e' alternativo al campo Aliquota Iva e/o Natura Iva.\n";
                            strMsg += "Si desidera salvare comunque ?\n\n";
                            strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile; ";
                            strMsg += "per poterla utilizzare procedere con la correzzione.\n\n";
                            strMsg += "Con \"No\" la mappa non viene salvata.";
                            DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                            if (result == DialogResult.Yes)
                                return 1;
                            else
                                return 2;
                        }
                    }
                }

                strValue = "TagXMLFepa = 'FatturaElettronica.FatturaElettronicaBody.DatiGenerali.DatiGeneraliDocumento.ImportoTotaleDocumento' And "
                         + "NumeroColonna >= 0";
                drTmp = dt.Select(strValue);
                // The document total must be mapped to a real column, and one such row is enough.
                if (drTmp.Length < 1)
                {
                    string strMsg = "Campi obbligatori non mappati: la mappa risulta incompleta !\n";
                    strMsg += "Occorre mappare Totale documento del riepilogo della fattura.\n";
                    strMsg += "Si desidera salvare comunque ?\n\n";
                    strMsg += "Con \"Si\" la mappa viene salvata ma non e' utilizzabile in quanto incompleta; ";
                    strMsg += "per poterla utilizzare procedere con l'integrazione dei dati mancanti.\n\n";
                    strMsg += "Con \"No\" la mappa non viene salvata.";
                    DialogResult result = MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Yes)
                        return 1;
                    else
                        return 2;
                }
                // 3 is the only value meaning the map passed every check without a question.
                return 3;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ControlloCampiObbligatori " + ex.ToString()));
                return 2;
            }
        }

/// <summary>
/// Checks a bank-statement mapping table with no save-anyway option: the first missing requirement
/// shows an error box and returns 2, and 3 means all passed. The table needs a date (operation or
/// value date), an amount (Importo, or Dare and Avere) and Descrizione, each mapped to a real
/// column.
/// </summary>
public static int ControlloCampiObbligatoriEstrattiConto(DataTable dt)
        {
            try
            {
                // CONTROLLO SE E' STATA MAPPATA LA DATA OPERAZIONE OPPURE LA DATA VALUTA
                string strValue = "( TagXMLFepa = 'EstrattoConto.Movimenti.DataOperazione' or "
                                + "TagXMLFepa = 'EstrattoConto.Movimenti.DataValuta' ) And "
                                + "NumeroColonna >= 0";
                DataRow[] drTmp = dt.Select(strValue);
                if (drTmp.Length <= 0)
                {
                    string strMsg = "Campi obbligatori non mappati !\n";
                    strMsg += "Occorre mappare la Data operazione oppure la Data valuta.\n";
                    MessageBox.Show(strMsg, "ATTENZIONE!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 2;
                }
                // Shared message prefix for the amount check; the description check below builds
                // its own text.
                string strMsg2 = "Campi obbligatori non mappati!\n";
                // CONTROLLO SE E' STATO MAPPATO IMPORTO
                strValue = "( TagXMLFepa = 'EstrattoConto.Movimenti.Importo' ) And "
                         + "NumeroColonna >= 0";
                drTmp = dt.Select(strValue);
                if (drTmp.Length == 0)
                {
                    // CONTROLLO SE SONO STATI MAPPATI DUE CAMPI IMPORTO SEPARATI DARE O AVERE
                    strValue = "( TagXMLFepa = 'EstrattoConto.Movimenti.Dare' Or "
                             + "TagXMLFepa = 'EstrattoConto.Movimenti.Avere' ) And "
                             + "NumeroColonna >= 0";
                    drTmp = dt.Select(strValue);
                    // Exactly two mapped rows are required, which is what Dare plus Avere gives;
                    // one side alone yields 1 and fails.
                    if (drTmp.Length != 2)
                    {
                        strMsg2 += "Occorre mappare il campo Importo oppure il campo Entrate e il campo Uscite.\n";
                        MessageBox.Show(strMsg2, "ATTENZIONE!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return 2;
                    }
                }
                // CONTROLLO SE E' STATA MAPPATA LA DESCRIZIONE
                strValue = "( TagXMLFepa = 'EstrattoConto.Movimenti.Descrizione' ) And "
                         + "NumeroColonna >= 0";
                drTmp = dt.Select(strValue);
                if (drTmp.Length == 0)
                {
                    strMsg2 = "Campi obbligatori non mappati!\n";
                    strMsg2 += "Occorre mappare il campo Descrizione dettaglio operazione.\n";
                    MessageBox.Show(strMsg2, "ATTENZIONE!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 2;
                }
                return 3;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ControlloCampiObbligatoriEstrattiConto " + ex.ToString()));
                return 2;
            }
        }        

        /// <summary>
        /// Checks one value dragged into a field against the field's format string, compared in
        /// lower case. Empty values always pass, and so do formats that are neither "gg/mm/aaaa"
        /// nor contain "num". A null argument throws inside the try and yields false.
        /// </summary>
        public static bool VerificaFormatoDatoTrascinato(string sValore, string sFormatoBpoint)
        {
            try
            {
                bool bVerificato = true;

                if (sValore.Equals("") == false)
                {
                    if (sFormatoBpoint.ToLower().Equals("gg/mm/aaaa"))
                    {
                        DateTime result;
                        // DateTime.TryParse uses the current culture, so a value with the day
                        // before the month passes only on cultures that write dates that way. The
                        // format string itself is not used for parsing.
                        bVerificato = DateTime.TryParse(sValore, out result);
                    }
                    else if (sFormatoBpoint.ToLower().Contains("num"))
                    {
                        // A format containing both "num" and a comma allows decimals through
                        // double.TryParse with the current culture; for example, "12,50" passes
                        // where the comma is the decimal separator. Without a comma only whole
                        // numbers pass, so "12,50" fails int.TryParse.
                        if (sFormatoBpoint.ToLower().Contains(","))
                        {
                            double result;
                            bVerificato = double.TryParse(sValore, out result);
                        }
                        else
                        {
                            int result;
                            bVerificato = int.TryParse(sValore, out result);
                        }
                    }
                }
                return bVerificato;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("VerificaFormatoDatoTrascinato " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the "Rules" sheet in wb from a table made by PreparaDatiDaSalvare and saves the
        /// whole workbook to sPathFileExcel + ".new"; the target file stays untouched until
        /// RinominaFoglioSalvato. Row 0 gets the titles, and data starts at row 1 in table order
        /// with the parameter row first. It returns false on any exception, possibly after wb has
        /// already been changed.
        /// </summary>
        public static bool ScriviFoglioRegole(string sPathFileExcel, DataTable dt, DataTable dtCampi, IWorkbook wb)
        {
            try
            {
                // Removes the in-memory group id so the 13 remaining columns match the titles.
                // This changes the caller's table, and Remove throws when the column is already
                // gone, so a second call with the same table returns false.
                dt.Columns.Remove("NumRigaConCampiCiclici");

                ISheet sheet = wb.GetSheet("Rules");
                if (sheet != null)
                {
                    // Deleting and recreating the sheet discards every old row and leaves "Rules"
                    // as the last sheet of the workbook.
                    int sheetIndex = wb.GetSheetIndex(sheet);
                    wb.RemoveSheetAt(sheetIndex);
                    Thread.Sleep(200);
                }
                wb.CreateSheet("Rules");
                sheet = wb.GetSheet("Rules");

                // CREA RIGA TITOLI SU FOGLIO RULES
                ScriviRigaTitoli(wb, sheet);

                // APPLICHIAMO LO STILE AL FOGLIO EXCEL REGOLE
                IFont font = wb.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";

                ICellStyle orangeStyle = wb.CreateCellStyle();
                orangeStyle.FillForegroundColor = IndexedColors.LightOrange.Index;
                orangeStyle.FillPattern = FillPattern.SolidForeground;
                orangeStyle.SetFont(font);

                ICellStyle greenStyle = wb.CreateCellStyle();
                greenStyle.FillForegroundColor = IndexedColors.LightGreen.Index;
                greenStyle.FillPattern = FillPattern.SolidForeground;
                greenStyle.SetFont(font);

                ICellStyle yellowStyle = wb.CreateCellStyle();
                yellowStyle.FillForegroundColor = IndexedColors.LightYellow.Index;
                yellowStyle.FillPattern = FillPattern.SolidForeground;
                yellowStyle.SetFont(font);

                ICellStyle blueStyle = wb.CreateCellStyle();
                blueStyle.FillForegroundColor = IndexedColors.LightBlue.Index;
                blueStyle.FillPattern = FillPattern.SolidForeground;
                blueStyle.SetFont(font);

                ICellStyle centerStyle = wb.CreateCellStyle();
                centerStyle.Alignment = HorizontalAlignment.Center;

                // Sheet row counter. Row 0 already holds the titles, so the first DataRow goes to
                // row 1.
                int ncount = 0;
                foreach (DataRow row in dt.Rows)
                {
                    int nCell = 0;
                    ncount++;
                    IRow xlsRow = sheet.CreateRow(ncount);

                    foreach (object o in row.ItemArray)
                    {
                        // An unmapped mandatory row (-1 with an empty heading) is not written; the
                        // counter steps back so the next DataRow uses the same sheet row index.
                        // For example, DataRows with columns 5, -1/"" and 7 write their data on
                        // sheet rows 1, 2 and 2, the skipped one leaving nothing. The test fires
                        // on the first cell.
                        if (row.ItemArray[0].ToString().CompareTo("-1") == 0 && row.ItemArray[1].ToString().CompareTo("") == 0)
                        {
                            ncount--;
                            break;
                        }
                        ICell xlsCell = xlsRow.CreateCell(nCell++, CellType.String);
                        string strDato = o.ToString();

                        // Colour follows the column-number text: -1 is orange (mandatory unmapped
                        // or forced), -2 yellow (heading rows), -3 blue (association rows), and
                        // anything else green. That includes the parameter row, whose null column
                        // number prints as "". Every cell is written as a string, so 5 is stored
                        // as the text "5".
                        if (row.ItemArray[0].ToString().CompareTo("-1") == 0)
                        {
                            xlsCell.CellStyle = orangeStyle;                            
                        }
                        else if (row.ItemArray[0].ToString().CompareTo("-2") == 0)
                        {
                            xlsCell.CellStyle = yellowStyle;
                        }
                        else if (row.ItemArray[0].ToString().CompareTo("-3") == 0)
                        {
                            xlsCell.CellStyle = blueStyle;
                        }
                        else
                        {
                            xlsCell.CellStyle = greenStyle;
                        }

                        xlsCell.SetCellValue(strDato);
                    }
                }

                // STILE DELLE CELLE PARAMETRI SULLA PRIMA RIGA DATI
                ICellStyle parametriStyle = wb.CreateCellStyle();
                parametriStyle.FillForegroundColor = IndexedColors.SkyBlue.Index;
                parametriStyle.FillPattern = FillPattern.SolidForeground;
                parametriStyle.SetFont(font);

                // Sheet row 1 must be the parameter row, which PreparaDatiDaSalvare puts first.
                // Its cells 6 to 12 are its seven settings, from "Presenza intestazione" to "Nome
                // foglio clienti/fornitori", and are restyled sky blue; a missing row or cell
                // gives null here and the method returns false.
                IRow rowParametri = sheet.GetRow(1);
                for (int i = 6; i < 13; i++)
                {
                    ICell cellParametro = rowParametri.GetCell(i);
                    cellParametro.CellStyle = parametriStyle;
                }

                IRow header = sheet.GetRow(0);
                // Sizes each titled column, which covers all 13 data columns as well.
                List<ICell> cells = header.Cells;
                foreach (ICell c in cells)
                {
                    sheet.AutoSizeColumn(c.ColumnIndex);
                }

                // FieldRules is rebuilt only when a table is passed. With null, which
                // LeggiFoglioExcelCampiRegole returns for a workbook without that sheet, any
                // existing FieldRules sheet is kept and saved as it is.
                if (dtCampi != null)
                    ScriviFoglioExcelCampiRegole(sPathFileExcel, dtCampi, wb);

                // SALVA SUL FILE TEMPORANEO .new
                using (FileStream sw = new FileStream(sPathFileExcel + ".new", FileMode.Create, FileAccess.ReadWrite))
                {
                    // FileMode.Create replaces any ".new" file left by an earlier attempt. The
                    // whole workbook, data sheets included, is written, so the ".new" file is a
                    // complete replacement for the original.
                    wb.Write(sw);
                    sw.Close();
                }

                // Hook: attendo mezzo secondo prima di continuare per permettere il corretto salvataggio del file.
                Thread.Sleep(500);
                // true only means the ".new" file was written; RinominaFoglioSalvato must still
                // replace the real file.
                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviFoglioRegole " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Second half of the save: copies sPathFileExcel + ".new" over sPathFileExcel and then
        /// deletes the ".new" copy. If the copy fails, for example because the target is open
        /// elsewhere, the ".new" file stays and false is returned.
        /// </summary>
        public static bool RinominaFoglioSalvato(string sPathFileExcel, IWorkbook wb)
        {
            try
            {
                File.Copy(sPathFileExcel + ".new",sPathFileExcel,true);
                // Hook: attendo qualche millisecondo per permettere la chiusura corretta del file.
                Thread.Sleep(200);
                // Runs only after a successful copy, so the new content always survives in one of
                // the two files. If only this delete fails, the target is already updated but
                // false is still returned.
                File.Delete(sPathFileExcel + ".new");
                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("RinominaFoglioSalvato " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Replaces the mapping file with its ".new" copy; both workbooks stay open, because the
        /// form saves them again. The path passed in is the final path, without ".new".
        /// </summary>
        public static bool RinominaMappatura770(string sPathFileExcelMappa, IWorkbook wb, IWorkbook wbMappatura)
        {
            try
            {
                // Appending ".new" and then cutting at the last '.' gives back the path passed in:
                // "mappa.xlsx" becomes "mappa.xlsx.new" and then "mappa.xlsx" again. The copy
                // below therefore goes from the ".new" file to the original path.
                string sNuovoFileMappa = sPathFileExcelMappa + ".new";
                int lastIndex = sNuovoFileMappa.LastIndexOf('.');
                string sRinominaFileMappa = sNuovoFileMappa.Substring(0, lastIndex);            
                _Registratore.Write(string.Format("RinominaMappatura770 Copio il file " + sNuovoFileMappa + " nel file " + sRinominaFileMappa));
                // Overwrites the mapping file. If the file is locked, the exception is logged, the
                // ".new" file stays in place and false is returned.
                File.Copy(sNuovoFileMappa, sRinominaFileMappa, true);
                // Hook: attendo qualche millisecondo per permettere la chiusura corretta del file.
                Thread.Sleep(200);
                _Registratore.Write(string.Format("RinominaMappatura770 Cancello il file " + sNuovoFileMappa));
                File.Delete(sNuovoFileMappa);
                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("RinominaMappatura770 " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Bank-statement counterpart of ScriviFoglioRegole, with the same sheet recreation,
        /// colours and save to ".new". It uses the six statement titles, removes no column, writes
        /// no FieldRules and writes every DataRow, so unmapped mandatory rows appear in orange.
        /// RinominaFoglioSalvato completes the save.
        /// </summary>
        public static bool ScriviFoglioRegoleEstrattiConti(string sPathFileExcel, DataTable dt, IWorkbook wb)
        {
            try
            {
                ISheet sheet = wb.GetSheet("Rules");
                if (sheet != null)
                {
                    int sheetIndex = wb.GetSheetIndex(sheet);
                    wb.RemoveSheetAt(sheetIndex);
                    // Hook: attendo qualche millisecondo per permettere la chiusura corretta del file.
                    Thread.Sleep(200);
                }
                wb.CreateSheet("Rules");
                sheet = wb.GetSheet("Rules");

                // CREA RIGA TITOLI SU FOGLIO RULES
                ScriviRigaTitoliEstrattiConto(wb, sheet);

                // APPLICHIAMO LO STILE AL FOGLIO EXCEL REGOLE
                IFont font = wb.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";

                ICellStyle orangeStyle = wb.CreateCellStyle();
                orangeStyle.FillForegroundColor = IndexedColors.LightOrange.Index;
                orangeStyle.FillPattern = FillPattern.SolidForeground;
                orangeStyle.SetFont(font);

                ICellStyle greenStyle = wb.CreateCellStyle();
                greenStyle.FillForegroundColor = IndexedColors.LightGreen.Index;
                greenStyle.FillPattern = FillPattern.SolidForeground;
                greenStyle.SetFont(font);

                ICellStyle yellowStyle = wb.CreateCellStyle();
                yellowStyle.FillForegroundColor = IndexedColors.LightYellow.Index;
                yellowStyle.FillPattern = FillPattern.SolidForeground;
                yellowStyle.SetFont(font);

                ICellStyle blueStyle = wb.CreateCellStyle();
                blueStyle.FillForegroundColor = IndexedColors.LightBlue.Index;
                blueStyle.FillPattern = FillPattern.SolidForeground;
                blueStyle.SetFont(font);

                ICellStyle centerStyle = wb.CreateCellStyle();
                centerStyle.Alignment = HorizontalAlignment.Center;

                int ncount = 0;
                foreach (DataRow row in dt.Rows)
                {
                    int nCell = 0;
                    ncount++;
                    // Each DataRow gets its own sheet row, 1, 2, 3 and so on, with none skipped.
                    IRow xlsRow = sheet.CreateRow(ncount);

                    foreach (object o in row.ItemArray)
                    {
                        ICell xlsCell = xlsRow.CreateCell(nCell++, CellType.String);
                        string strDato = o.ToString();

                        if (row.ItemArray[0].ToString().CompareTo("-1") == 0)
                        {
                            xlsCell.CellStyle = orangeStyle;
                        }
                        else if (row.ItemArray[0].ToString().CompareTo("-2") == 0)
                        {
                            xlsCell.CellStyle = yellowStyle;
                        }
                        else if (row.ItemArray[0].ToString().CompareTo("-3") == 0)
                        {
                            xlsCell.CellStyle = blueStyle;
                        }
                        else
                        {
                            xlsCell.CellStyle = greenStyle;
                        }
                        xlsCell.SetCellValue(strDato);
                    }
                }

                // STILE DELLE CELLE PARAMETRI SULLA PRIMA RIGA DATI
                ICellStyle parametriStyle = wb.CreateCellStyle();
                parametriStyle.FillForegroundColor = IndexedColors.SkyBlue.Index;
                parametriStyle.FillPattern = FillPattern.SolidForeground;
                parametriStyle.SetFont(font);

                IRow rowParametri = sheet.GetRow(1);
                // Cells 4 and 5 of sheet row 1 are Presenza intestazione and Numero righe
                // intestazione of the parameter row that PreparaDatiDaSalvareEstrattoConto puts
                // first. An empty table leaves row 1 missing, and the method returns false.
                for (int i = 4; i < 6; i++)
                {
                    ICell cellParametro = rowParametri.GetCell(i);
                    cellParametro.CellStyle = parametriStyle;
                }                

                IRow header = sheet.GetRow(0);
                List<ICell> cells = header.Cells;
                foreach (ICell c in cells)
                {
                    sheet.AutoSizeColumn(c.ColumnIndex);
                }

                // SALVA SUL FILE TEMPORANEO .new
                using (FileStream sw = new FileStream(sPathFileExcel + ".new", FileMode.Create, FileAccess.ReadWrite))
                {
                    // Writes the whole workbook to the ".new" file, replacing any earlier one; the
                    // original file changes only through RinominaFoglioSalvato.
                    wb.Write(sw);
                    sw.Close();
                }
                
                // Hook: attendo qualche millisecondo per permettere la chiusura corretta del file.
                Thread.Sleep(200);
                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviFoglioRegole " + ex.ToString()));
                return false;
            }
        }


        /// <summary>
        /// Writes the same six-column Rules layout into a new .xlsx workbook next to the source,
        /// without touching the source workbook or using ".new". The output name is the source path
        /// up to its last '.' plus "_template.xlsx", and the workbook is closed once written.
        /// </summary>
        public static bool ScriviFoglioTemplateRegoleEstrattiConti(string sPathFileExcel, DataTable dt)
        {
            try
            {
                // Ricaviamo il nome del file template
                string sPathFileExcelExt = "";
                int lastIndex = sPathFileExcel.LastIndexOf('.');
                // For example, "estratto.xls" gives "estratto_template.xlsx". A path with no '.'
                // makes LastIndexOf return -1, Substring throws, and the method returns false.
                sPathFileExcelExt = sPathFileExcel.Substring(0, lastIndex);
                sPathFileExcelExt += "_template.xlsx";

                // XSSFWorkbook always produces the .xlsx format, whatever the format of the source
                // file.
                XSSFWorkbook wb = new XSSFWorkbook();
                wb.CreateSheet("Rules");
                ISheet sheet = wb.GetSheet("Rules");
                
                // CREA RIGA TITOLI SU FOGLIO RULES
                ScriviRigaTitoliEstrattiConto(wb, sheet);

                // APPLICHIAMO LO STILE AL FOGLIO EXCEL REGOLE
                IFont font = wb.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";

                ICellStyle orangeStyle = wb.CreateCellStyle();
                orangeStyle.FillForegroundColor = IndexedColors.LightOrange.Index;
                orangeStyle.FillPattern = FillPattern.SolidForeground;
                orangeStyle.SetFont(font);

                ICellStyle greenStyle = wb.CreateCellStyle();
                greenStyle.FillForegroundColor = IndexedColors.LightGreen.Index;
                greenStyle.FillPattern = FillPattern.SolidForeground;
                greenStyle.SetFont(font);

                ICellStyle yellowStyle = wb.CreateCellStyle();
                yellowStyle.FillForegroundColor = IndexedColors.LightYellow.Index;
                yellowStyle.FillPattern = FillPattern.SolidForeground;
                yellowStyle.SetFont(font);

                ICellStyle blueStyle = wb.CreateCellStyle();
                blueStyle.FillForegroundColor = IndexedColors.LightBlue.Index;
                blueStyle.FillPattern = FillPattern.SolidForeground;
                blueStyle.SetFont(font);

                ICellStyle centerStyle = wb.CreateCellStyle();
                centerStyle.Alignment = HorizontalAlignment.Center;

                int ncount = 0;
                foreach (DataRow row in dt.Rows)
                {
                    int nCell = 0;
                    ncount++;
                    IRow xlsRow = sheet.CreateRow(ncount);

                    foreach (object o in row.ItemArray)
                    {
                        ICell xlsCell = xlsRow.CreateCell(nCell++, CellType.String);
                        string strDato = o.ToString();

                        if (row.ItemArray[0].ToString().CompareTo("-1") == 0)
                        {
                            xlsCell.CellStyle = orangeStyle;
                        }
                        else if (row.ItemArray[0].ToString().CompareTo("-2") == 0)
                        {
                            xlsCell.CellStyle = yellowStyle;
                        }
                        else if (row.ItemArray[0].ToString().CompareTo("-3") == 0)
                        {
                            xlsCell.CellStyle = blueStyle;
                        }
                        else
                        {
                            xlsCell.CellStyle = greenStyle;
                        }
                        xlsCell.SetCellValue(strDato);
                    }
                }

                // STILE DELLE CELLE PARAMETRI SULLA PRIMA RIGA DATI
                ICellStyle parametriStyle = wb.CreateCellStyle();
                parametriStyle.FillForegroundColor = IndexedColors.SkyBlue.Index;
                parametriStyle.FillPattern = FillPattern.SolidForeground;
                parametriStyle.SetFont(font);

                IRow rowParametri = sheet.GetRow(1);
                for (int i = 4; i < 6; i++)
                {
                    ICell cellParametro = rowParametri.GetCell(i);
                    cellParametro.CellStyle = parametriStyle;
                }

                IRow header = sheet.GetRow(0);
                List<ICell> cells = header.Cells;
                foreach (ICell c in cells)
                {
                    sheet.AutoSizeColumn(c.ColumnIndex);
                }

                // SALVA SUL FILE TEMPLATE
                using (FileStream sw = new FileStream(sPathFileExcelExt, FileMode.Create, FileAccess.ReadWrite))
                {
                    wb.Write(sw);
                    sw.Close();
                }
                // Only this writer closes its workbook, since it created it; the others leave the
                // caller's wb open.
                wb.Close();

                // Hook: attendo qualche millisecondo per permettere la chiusura corretta del file.
                Thread.Sleep(200);
                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviFoglioRegole " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Writes the 13 titles of an invoice Rules sheet into row 0 in red, 13-point, centred
        /// Arial. The order must match the 13 columns ScriviFoglioRegole writes, and the texts must
        /// match the column names of LeggiFoglioExcelRegole, which maps cells back by title and
        /// drops any title it does not know.
        /// </summary>
        private static bool ScriviRigaTitoli(IWorkbook wb, ISheet sheet)
        {
            try
            {
                int nCol = 0;
                IRow rowIntestazione = sheet.CreateRow(0);
                ICellStyle headerStyle = wb.CreateCellStyle();
                IFont headerFont = wb.CreateFont();
                headerFont.Color = IndexedColors.Red.Index;
                headerFont.FontHeightInPoints = 13;
                headerFont.FontName = "Arial";
                headerStyle.SetFont(headerFont);
                headerStyle.Alignment = HorizontalAlignment.Center;

                ICell cell = rowIntestazione.CreateCell(nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Colonna");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Intestazione Colonna");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Tag");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Ciclico");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Tag inizio ciclicita");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Nome foglio");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Presenza intestazione");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Numero righe intestazione");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Fattura su piu righe");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Tipo fatture");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Nome foglio fatture");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Primo/ultimo rigo");

                // This last title is the version marker. LeggiFoglioExcelRegole treats a sheet
                // whose last title is "nome foglio clienti/fornitori", compared in lower case, as
                // version 2.0, and only then reads the parameter flags from the first data row.
                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Nome foglio clienti/fornitori");

                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviRigaTitoli " + ex.ToString()));
                return false;
            }
        }


        /// <summary>
        /// Writes the six titles of a bank-statement Rules sheet in the column order of
        /// PreparaDatiDaSalvareEstrattoConto's table. The statement, Bilancio and Modello770
        /// readers place cells under columns named by these titles.
        /// </summary>
        private static bool ScriviRigaTitoliEstrattiConto(IWorkbook wb, ISheet sheet)
        {
            try
            {
                int nCol = 0;
                IRow rowIntestazione = sheet.CreateRow(0);
                ICellStyle headerStyle = wb.CreateCellStyle();
                IFont headerFont = wb.CreateFont();
                headerFont.Color = IndexedColors.Red.Index;
                headerFont.FontHeightInPoints = 13;
                headerFont.FontName = "Arial";
                headerStyle.SetFont(headerFont);
                headerStyle.Alignment = HorizontalAlignment.Center;

                ICell cell = rowIntestazione.CreateCell(nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Colonna");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Intestazione Colonna");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Tag");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Nome foglio");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Presenza intestazione");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Numero righe intestazione");
                
                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviRigaTitoliEstrattiConto " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Writes the nine FieldRules titles. LeggiFoglioExcelCampiRegole builds its columns with
        /// the same names and keeps only cells under a title it knows.
        /// </summary>
        private static bool ScriviRigaTitoliFieldRules(IWorkbook wb, ISheet sheet)
        {
            try
            {
                int nCol = 0;
                // Scriviamo Titoli Foglio FieldRules
                IRow rowIntestazione = sheet.CreateRow(0);
                ICellStyle headerStyle = wb.CreateCellStyle();
                IFont headerFont = wb.CreateFont();
                headerFont.Color = IndexedColors.Red.Index;
                headerFont.FontHeightInPoints = 13;
                headerFont.FontName = "Arial";
                headerStyle.SetFont(headerFont);
                headerStyle.Alignment = HorizontalAlignment.Center;

                ICell cell = rowIntestazione.CreateCell(nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Nome Campo");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Tag");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Colonna Regola");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Indice Colonna Regola");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Condizione1");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Valore1");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Operatore Logico");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Condizione2");

                cell = rowIntestazione.CreateCell(++nCol, CellType.String);
                cell.CellStyle = headerStyle;
                cell.SetCellValue("Valore2");

                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviRigaTitoliFieldRules " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Writes every DataRow of dt from sheet row 1 on, one string cell per column, orange when
        /// the first value is "-1" and green otherwise, then sizes the titled columns. It creates
        /// no title row, so row 0 must already exist, or the sizing step throws and false is
        /// returned.
        /// </summary>
        private bool ScriviRighe(IWorkbook wb, ISheet sheet, DataTable dt)
        {
            try
            {
                ICellStyle orangeStyle = wb.CreateCellStyle();
                orangeStyle.FillForegroundColor = IndexedColors.LightOrange.Index;
                orangeStyle.FillPattern = FillPattern.SolidForeground;

                ICellStyle greenStyle = wb.CreateCellStyle();
                greenStyle.FillForegroundColor = IndexedColors.LightGreen.Index;
                greenStyle.FillPattern = FillPattern.SolidForeground;

                // Starts at 1 and is incremented after use, so DataRow n lands on sheet row n + 1.
                int ncount = 1;
                foreach (DataRow row in dt.Rows)
                {
                    int nCell = 0;
                    IRow xlsRow = sheet.CreateRow(ncount++);

                    foreach (object o in row.ItemArray)
                    {
                        ICell xlsCell = xlsRow.CreateCell(nCell++, CellType.String);

                        if (row.ItemArray[0].ToString().CompareTo("-1") == 0)
                        {
                            xlsCell.CellStyle = orangeStyle;
                        }
                        else
                        {
                            xlsCell.CellStyle = greenStyle;
                        }

                        string strDato = o.ToString();
                        xlsCell.SetCellValue(strDato);
                    }
                }

                IRow header = sheet.GetRow(0);
                List<ICell> cells = header.Cells;
                foreach (ICell c in cells)
                {
                    sheet.AutoSizeColumn(c.ColumnIndex);
                }
                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviRigheFoglio " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Loads an invoice data sheet for the mapping grid. The first existing row gives both the
        /// column count and table row 0, the headings the editor searches, followed by at most 39
        /// further rows. Columns are named by letter, values are stored as text, and dates as
        /// dd/MM/yyyy. It returns null on any failure, including a sheet name not in wb.
        /// </summary>
        public static DataTable LeggiFoglioExcelDatiFatture(string sPathFileExcel, string sNomeFoglio, IWorkbook wb)
        {
            try
            {
                ISheet sheet = wb.GetSheet(sNomeFoglio);
                // The enumerator yields only rows that physically exist, in order. Empty rows
                // before or between data rows are skipped, so table row numbers need not equal
                // sheet row numbers.
                IEnumerator rows = sheet.GetRowEnumerator();
                int nPhysicalRow = sheet.PhysicalNumberOfRows;

                // Lettura esclusiva la prima riga che conterrà le intestazioni colonna
                rows.MoveNext();
                IRow row = (IRow)rows.Current;

                // Prepariamo il dataset da restituire
                DataTable dt = new DataTable();
                dt.TableName = sheet.SheetName;
                // LastCellNum is one past the last cell index of the heading row, so a heading row
                // with cells in A to E gives 5 columns. Data cells to the right of the last
                // heading are never read.
                int NumColonne = row.LastCellNum;
                // Letter naming: index 0 is A and 25 is Z. From 26 on, the first letter comes from
                // (j / 26) - 1 and the second from j % 26, so 26 gives AA, 27 gives AB and 52
                // gives BA. The scheme holds up to index 701, ZZ.
                for (int j = 0; j < NumColonne; j++)
                {

                    // Se il foglio ha meno di 26 colonne le intitolo con la loro identificazione lettera
                    // altrimenti - per arrivare ad un numero di colonne gestibili tramite identificazione per lettera -
                    // devo verificare che per esempio la 27esima colonna si individua con AA, cioè la combinazione di due
                    // lettere
                    if (j < 26)
                        dt.Columns.Add(Convert.ToChar(((int)'A') + j).ToString());
                    else
                        dt.Columns.Add(Convert.ToChar((((int)'A') + (j / 26) - 1)).ToString() + Convert.ToChar((((int)'A') + j % 26)).ToString());
                }

                // Heading row: strings, cached formula results and blanks are stored. A plain
                // numeric or boolean heading cell matches no branch and stays unset.
                DataRow dr = dt.NewRow();
                for (int j = 0; j < NumColonne; j++)
                {
                    // Aggiungo le intestazioni delle colonne alla tabella restituita
                    ICell cell = row.GetCell(j);

                    // Se la cella non esiste valorizzo la colonna a NESSUN DATO.
                    if (cell == null)
                    {
                        dr[j] = null;
                    }
                    else if (cell.CellType == CellType.String)
                    {
                        dr[j] = cell.ToString();
                    }
                    else if (cell.CellType == CellType.Formula)
                    {
                        if (cell.CachedFormulaResultType == CellType.Numeric)
                        {
                            if (HSSFDateUtil.IsCellDateFormatted(cell))
                            {
                                DateTime data = cell.DateCellValue;
                                // The '/' in this custom format stands for the current culture's
                                // date separator, so the text shows that separator.
                                dr[j] = data.ToString("dd/MM/yyyy");
                            }
                            else
                            {
                                double dTmp = cell.NumericCellValue;
                                ICellStyle cellStyle = cell.CellStyle;
                                // The built-in format index 1 to 15 is used as the number of
                                // decimals for rounding. For example, index 2 rounds 3.14159 to
                                // 3.14. General (index 0) is not rounded.
                                if (cellStyle.DataFormat > 0 && cellStyle.DataFormat <= 15)
                                {
                                    dTmp = Math.Round(dTmp, cellStyle.DataFormat);
                                }
                                dr[j] = dTmp.ToString();
                            }
                        }
                        else if (cell.CachedFormulaResultType == CellType.String)
                        {
                            dr[j] = cell.StringCellValue;
                        }
                    }
                    else if (cell.CellType == CellType.Blank)
                    {
                        dr[j] = string.Empty;
                    }
                }
                // The heading row is always table row 0, which PreparaDatiDaSalvare relies on when
                // it searches dataGridViewExcel.Rows[0].
                dt.Rows.Add(dr);

                // Creo la tabella verificando solo le prime 40 fatture
                for (int i = 1; (rows.MoveNext() && i < 40); i++)
                {
                    // Data rows leave a missing cell unset. A plain numeric cell is stored through
                    // cell.ToString(), without the format-based rounding applied to formula
                    // results.
                    row = (IRow)rows.Current;
                    dr = dt.NewRow();

                    for (int j = 0; j < NumColonne; j++)
                    {
                        ICell cell = row.GetCell(j);
                        // Se la cella non esiste la colonna resta senza dato.
                        if (cell == null)
                        {
                            continue;
                        }
                        else
                        {
                            if (cell.CellType == CellType.Numeric)
                            {
                                if (HSSFDateUtil.IsCellDateFormatted(cell))
                                {
                                    DateTime data = cell.DateCellValue;
                                    dr[j] = data.ToString("dd/MM/yyyy");
                                }
                                else
                                {
                                    dr[j] = cell.ToString();
                                }
                            }
                            else if (cell.CellType == CellType.String)
                            {
                                dr[j] = cell.ToString();
                            }
                            else if (cell.CellType == CellType.Formula)
                            {
                                if (cell.CachedFormulaResultType == CellType.Numeric)
                                {
                                    if (HSSFDateUtil.IsCellDateFormatted(cell))
                                    {
                                        DateTime data = cell.DateCellValue;
                                        dr[j] = data.ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        double value = cell.NumericCellValue;
                                        ICellStyle cellStyle = cell.CellStyle;
                                        if (cellStyle.DataFormat > 0 && cellStyle.DataFormat <= 15)
                                        {
                                            value = Math.Round(value, cellStyle.DataFormat);
                                        }
                                        dr[j] = value.ToString();
                                    }
                                }
                                else if (cell.CachedFormulaResultType == CellType.String)
                                {
                                    dr[j] = cell.StringCellValue;
                                }
                            }
                        }
                    }
                    // For a sheet with 100 data rows, the table ends with the heading plus 39
                    // rows, 40 in all. The condition calls MoveNext before testing i, so one extra
                    // row is fetched and not used.
                    dt.Rows.Add(dr);
                }
                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelDati " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Loads the first 35 rows of a bank statement, using the widest of those rows as the
        /// column count. It also takes as the heading-row count the first row after row 0 (up to 34) in
        /// which a date cell or date-like text is found.
        /// </summary>
        public static DataTable LeggiFoglioExcelEstrattoConto(string sPathFileExcel, string sNomeFoglio, IWorkbook wb, string sTipoOperazione)
        {
            try
            {
                // A sheet name not in wb makes GetSheet return null; the first use then throws and
                // the result is null.
                ISheet sheet = wb.GetSheet(sNomeFoglio);
                int nPhysicalRow = sheet.PhysicalNumberOfRows;

                //Individuiamo il numero di colonne 
                int maxcol = 0;
                // nRowBil keeps the index of the first row among 0 to 34 that holds a
                // date-formatted number or text accepted by DateTime.TryParse, and serves as the
                // heading-row count. A date in row 0 leaves it at 0, so the search goes on. It is
                // stored in FrmMain._nNumeroRigheIntestazione only when sTipoOperazione is "N", in
                // any case.
                int nRowBil = 0;
                // For example, title lines in rows 0 to 3, column headings in row 4 and the first
                // dated movement in row 5 give nRowBil 5. The column count is the width of the
                // widest of the 35 rows.
                for (int i = 0; i < 35; i++)
                {
                    IRow tmprow = sheet.GetRow(i);
                    // AUTOMATISMO PER LA RICERCA DELLA RIGA DI INTESTAZIONI
                    if (tmprow != null)
                    {
                        // LastCellNum is -1 for a row without cells, so such a row never raises
                        // maxcol.
                        int nCol = tmprow.LastCellNum;
                        if (nCol > maxcol)
                            maxcol = nCol;
                        // Se riga bilancio = 0 significa che non ho trovato la data di periodo
                        if (nRowBil == 0)
                        {
                            // Once a date row is found, later rows are only measured for width,
                            // not scanned again. Inside the found row every cell is still checked,
                            // which only assigns the same index again.
                            for (int j = 0; j < nCol; j++)
                            {
                                ICell cell = tmprow.GetCell(j);
                                if (cell != null)
                                {
                                    if (cell.CellType == CellType.Numeric)
                                    {
                                        if (HSSFDateUtil.IsCellDateFormatted(cell))
                                        {
                                            nRowBil = i;
                                        }
                                    }
                                    else if (cell.CellType == CellType.String)
                                    {
                                        string strData = cell.ToString();
                                        DateTime DatValuta;
                                        // Parsing uses the current culture, so which texts count
                                        // as dates depends on the machine's settings.
                                        if (DateTime.TryParse(strData, out DatValuta) == true)
                                            nRowBil = i;
                                    }
                                }
                            }
                        }
                    }
                }

                // Salviamo il numero riga di intestazioni
                if (sTipoOperazione.ToUpper().Equals("N"))
                    FrmMain._nNumeroRigheIntestazione = nRowBil;

                // Prepariamo il dataset da restituire
                DataTable dt = new DataTable();
                dt.TableName = sheet.SheetName;
                // The table is sized by the widest of the first 35 rows, so every row read below
                // fits; letter naming is the same as in LeggiFoglioExcelDatiFatture.
                for (int i = 0; i < maxcol; i++)
                {

                    // Se il foglio ha meno di 26 colonne le intitolo con la loro identificazione lettera
                    // altrimenti - per arrivare ad un numero di colonne gestibili tramite identificazione per lettera -
                    // devo verificare che per esempio la 27esima colonna si individua con AA, cioè la combinazione di due
                    // lettere

                    if (i < 26)
                        dt.Columns.Add(Convert.ToChar(((int)'A') + i).ToString());
                    else
                        dt.Columns.Add(Convert.ToChar((((int)'A') + (i / 26) - 1)).ToString() + Convert.ToChar((((int)'A') + i % 26)).ToString());
                }

                DataRow dr = dt.NewRow();
                // Always adds 35 table rows, blank for missing sheet rows, so table row i is sheet
                // row i and a heading-row count found above refers to the same index here. Rows
                // from 35 on are never loaded.
                for (int i = 0; i < 35; i++)
                {
                    IRow row = sheet.GetRow(i);
                    dr = dt.NewRow();
                    //Verifichiamo se esistono righe di valori titolari
                    if (row != null)
                    {
                        for (int j = 0; j < maxcol; j++)
                        {
                            ICell cell = row.GetCell(j);

                            // Se la cella non esiste la colonna resta senza dato.
                            if (cell == null)
                            {
                                continue;
                            }
                            else
                            {
                                if (cell.CellType == CellType.Numeric)
                                {
                                    if (HSSFDateUtil.IsCellDateFormatted(cell))
                                    {
                                        DateTime data = cell.DateCellValue;
                                        dr[j] = data.ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        double value = cell.NumericCellValue;
                                        if (value < 0)
                                        {
                                            // A negative number whose text has accounting
                                            // brackets, such as "(12.5)", becomes "-12.5 ", the
                                            // closing bracket turning into a space. Text without
                                            // brackets, such as "-12.5", is stored unchanged.
                                            string sTmp = cell.ToString().Replace(')', ' ');
                                            dr[j] = sTmp.Replace('(', '-');
                                            continue;
                                        }
                                        dr[j] = cell.ToString();
                                    }
                                }
                                else if (cell.CellType == CellType.String)
                                {
                                    dr[j] = cell.ToString();
                                }
                                else if (cell.CellType == CellType.Formula)
                                {
                                    if (cell.CachedFormulaResultType == CellType.Numeric)
                                    {
                                        if (HSSFDateUtil.IsCellDateFormatted(cell))
                                        {
                                            DateTime data = cell.DateCellValue;
                                            dr[j] = data.ToString("dd/MM/yyyy");
                                        }
                                        else
                                        {
                                            double value = cell.NumericCellValue;
                                            ICellStyle cellStyle = cell.CellStyle;
                                            if (cellStyle.DataFormat > 0 && cellStyle.DataFormat <= 15)
                                            {
                                                value = Math.Round(value, cellStyle.DataFormat);
                                            }
                                            dr[j] = value.ToString();
                                        }
                                    }
                                    else if (cell.CachedFormulaResultType == CellType.String)
                                    {
                                        dr[j] = cell.StringCellValue;
                                    }
                                }
                            }
                        }
                    }
                    dt.Rows.Add(dr);
                }
                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelEstrattoConto " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Loads a client or supplier sheet like LeggiFoglioExcelDatiFatture: headings from the
        /// first existing row as table row 0, at most 39 data rows, and letter-named columns. It
        /// returns null for a sheet with no rows and stores "" for a missing heading cell.
        /// </summary>
        public static DataTable LeggiFoglioExcelDatiClienti(string sPathFileExcel, string sNomeFoglio, IWorkbook wb)
        {
            try
            {
                ISheet sheet = wb.GetSheet(sNomeFoglio);
                IEnumerator rows = sheet.GetRowEnumerator();
                int nPhysicalRow = sheet.PhysicalNumberOfRows;
                
                // Se non ci sono righe esco!
                if (nPhysicalRow == 0)
                    return null;

                // Lettura esclusiva la prima riga che conterrà le intestazioni colonna
                rows.MoveNext();
                IRow row = (IRow)rows.Current;

                // Prepariamo il dataset da restituire
                DataTable dt = new DataTable();
                dt.TableName = sheet.SheetName;
                for (int j = 0; j < row.LastCellNum; j++)
                {

                    // Se il foglio ha meno di 26 colonne le intitolo con la loro identificazione lettera
                    // altrimenti - per arrivare ad un numero di colonne gestibili tramite identificazione per lettera -
                    // devo verificare che per esempio la 27esima colonna si individua con AA, cioè la combinazione di due
                    // lettere
                    if (j < 26)
                        dt.Columns.Add(Convert.ToChar(((int)'A') + j).ToString());
                    else
                        dt.Columns.Add(Convert.ToChar((((int)'A') + (j / 26) - 1)).ToString() + Convert.ToChar((((int)'A') + j % 26)).ToString());
                }

                DataRow dr = dt.NewRow();
                for (int j = 0; j < row.LastCellNum; j++)
                {
                    // Aggiungo le intestazioni delle colonne alla tabella restituita
                    ICell cell = row.GetCell(j);
                    if (cell == null)
                    {
                        dr[j] = "";
                    }
                    else if (cell.CellType == CellType.String)
                    {
                        dr[j] = cell.ToString();
                    }
                    else if (cell.CellType == CellType.Formula)
                    {
                        if (cell.CachedFormulaResultType == CellType.Numeric)
                        {
                            if (HSSFDateUtil.IsCellDateFormatted(cell))
                            {
                                DateTime data = cell.DateCellValue;
                                dr[j] = data.ToString("dd/MM/yyyy");
                            }
                            else
                            {
                                double dTmp = cell.NumericCellValue;
                                ICellStyle cellStyle = cell.CellStyle;
                                if (cellStyle.DataFormat > 0 && cellStyle.DataFormat <= 15)
                                {
                                    dTmp = Math.Round(dTmp, cellStyle.DataFormat);
                                }
                                dr[j] = dTmp.ToString();
                            }
                        }
                        else if (cell.CachedFormulaResultType == CellType.String)
                        {
                            dr[j] = cell.StringCellValue;
                        }
                    }
                    else if (cell.CellType == CellType.Blank)
                    {
                        dr[j] = string.Empty;
                    }
                }
                dt.Rows.Add(dr);

                // Creo la tabella verificando solo le prime 40 fatture
                for (int i = 1; (rows.MoveNext() && i < 40); i++)
                {
                    row = (IRow)rows.Current;
                    dr = dt.NewRow();

                    // Each data row is read up to its own last cell, but no further than the
                    // heading row: cells beyond it are ignored.
                    for (int j = 0; j < row.LastCellNum && j < dt.Columns.Count; j++)
                    {
                        ICell cell = row.GetCell(j);
                        if (cell == null)
                        {
                            dr[j] = null;
                        }
                        else
                        {
                            if (cell.CellType == CellType.Numeric)
                            {
                                if (HSSFDateUtil.IsCellDateFormatted(cell))
                                {
                                    DateTime data = cell.DateCellValue;
                                    dr[j] = data.ToString("dd/MM/yyyy");
                                }
                                else
                                {
                                    dr[j] = cell.ToString();
                                }
                            }
                            else if (cell.CellType == CellType.String)
                            {
                                dr[j] = cell.ToString();
                            }
                            else if (cell.CellType == CellType.Formula)
                            {
                                if (cell.CachedFormulaResultType == CellType.Numeric)
                                {
                                    if (HSSFDateUtil.IsCellDateFormatted(cell))
                                    {
                                        DateTime data = cell.DateCellValue;
                                        dr[j] = data.ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        double value = cell.NumericCellValue;
                                        ICellStyle cellStyle = cell.CellStyle;
                                        if (cellStyle.DataFormat > 0 && cellStyle.DataFormat <= 15)
                                        {
                                            value = Math.Round(value, cellStyle.DataFormat);
                                        }
                                        dr[j] = value.ToString();
                                    }
                                }
                                else if (cell.CachedFormulaResultType == CellType.String)
                                {
                                    dr[j] = cell.StringCellValue;
                                }
                            }
                        }
                    }
                    // Same limit as the invoice reader: the heading plus up to 39 data rows.
                    dt.Rows.Add(dr);
                }
                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelDatiClienti " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Lists the sheets a user can pick as data sources, in workbook order, in a one-column
        /// table named Nome. It includes every sheet except "Rules" and "FieldRules", compared in
        /// lower case, that has at least one physical row.
        /// </summary>
        public static DataTable NomeFogli(string sPathFileExcel, IWorkbook wb)
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Nome");
                for (int i = 0; i < wb.NumberOfSheets; i++)
                {
                    // A DataRow is created for every sheet but added only when the sheet
                    // qualifies, so empty and rule sheets leave no trace.
                    DataRow dr = dt.NewRow();
                    if (wb.GetSheetName(i).ToLower().CompareTo("rules") != 0 &&
                        wb.GetSheetName(i).ToLower().CompareTo("fieldrules") != 0)
                    {
                        ISheet sheet = wb.GetSheet(wb.GetSheetName(i));
                        int nPhysicalRow = sheet.PhysicalNumberOfRows;
                        if (nPhysicalRow > 0)
                        {
                            dr[0] = wb.GetSheetName(i);
                            dt.Rows.Add(dr);
                        }
                    }
                }

                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("NomeFogli " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Parses a semicolon-separated field list into one row per line whose field 7 is not
        /// blank. Field 5 gives TagXML, 7 TabStruttura, 8 CampoStruttura, 9 FormatoCampoBpoint, 10
        /// the tab and text order, 11 RigaCiclica, 12 CampoObbligatorio and 13 ToolTip; the other
        /// fields are ignored and blank fields leave their column unset. Any failure returns null
        /// instead of a partial table.
        /// </summary>
        public static DataTable LeggiFileMappingXMLFepa(string sPathFileXMLFepa)
        {
            try
            {
                string line;
                string[] lineElements;
                DataTable dt = new DataTable();

                dt.Columns.Add("TagXML");
                dt.Columns.Add("TabStruttura");
                dt.Columns.Add("CampoStruttura");
                dt.Columns.Add("FormatoCampoBpoint");
                dt.Columns.Add("CampoObbligatorio");
                dt.Columns.Add("ToolTip");
                dt.Columns.Add("OrdineTab");
                dt.Columns.Add("OrdineText");
                dt.Columns.Add("RigaCiclica");

                // Encoding.Default is the system's default encoding, so accented text reads
                // correctly only if the file was saved in that encoding.
                using (System.IO.StreamReader file = new System.IO.StreamReader(sPathFileXMLFepa, System.Text.Encoding.Default))
                {

                    while ((line = file.ReadLine()) != null)
                    {
                        // Split does not handle quoting, so a ';' inside a tooltip starts a new
                        // field and shifts the fields after it.
                        lineElements = line.Split(';');
                        int nCount = 0;
                        DataRow row = null;
                        foreach (string value in lineElements)
                        {
                            switch (nCount)
                            {
                                // Field 7 decides whether the line defines a field. When it is
                                // blank, row stays null; a non-blank field 8 to 13 on the same
                                // line then uses the null row, and the whole load returns null.
                                case 7:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row = dt.NewRow();
                                        // lineElements[5] always exists here, because the loop has
                                        // already reached field 7.
                                        row["TagXML"] = lineElements[5];
                                        row["TabStruttura"] = value;
                                    }
                                    break;
                                case 8:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row["CampoStruttura"] = value;
                                    }
                                    break;
                                case 9:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row["FormatoCampoBpoint"] = value;
                                    }
                                    break;
                                case 10:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        // Field 10 holds two values joined by '-': "2-5" gives
                                        // OrdineTab "2" and OrdineText "5". A non-blank value
                                        // without '-' has no second part and makes the whole load
                                        // fail.
                                        string[] order = value.Split('-');
                                        row["OrdineTab"] = order[0];
                                        row["OrdineText"] = order[1];
                                    }
                                    break;
                                case 11:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row["RigaCiclica"] = value;
                                    }
                                    break;
                                case 12:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row["CampoObbligatorio"] = value;
                                    }
                                    break;
                                case 13:
                                    if (value.Trim().Equals("") == false)
                                        row["ToolTip"] = value;
                                    break;
                            }
                            nCount++;
                        }
                        // Lines shorter than eight fields, or with a blank field 7, never create a
                        // row and are skipped.
                        if (row != null)
                            dt.Rows.Add(row);
                    }
                    file.Close();
                }
                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFileMappingXMLFepa " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Same format and rules as LeggiFileMappingXMLFepa, applied to the bank-statement field
        /// list.
        /// </summary>
        public static DataTable LeggiFileMappingEstrattiConto(string sPathFileEconto)
        {
            try
            {
                string line;
                string[] lineElements;
                DataTable dt = new DataTable();

                dt.Columns.Add("TagXML");
                dt.Columns.Add("TabStruttura");
                dt.Columns.Add("CampoStruttura");
                dt.Columns.Add("FormatoCampoBpoint");
                dt.Columns.Add("CampoObbligatorio");
                dt.Columns.Add("ToolTip");
                dt.Columns.Add("OrdineTab");
                dt.Columns.Add("OrdineText");
                dt.Columns.Add("RigaCiclica");

                using (System.IO.StreamReader file = new System.IO.StreamReader(sPathFileEconto, System.Text.Encoding.Default))
                {

                    while ((line = file.ReadLine()) != null)
                    {
                        lineElements = line.Split(';');
                        int nCount = 0;
                        DataRow row = null;
                        foreach (string value in lineElements)
                        {
                            switch (nCount)
                            {
                                case 7:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row = dt.NewRow();
                                        row["TagXML"] = lineElements[5];
                                        row["TabStruttura"] = value;
                                    }
                                    break;
                                case 8:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row["CampoStruttura"] = value;
                                    }
                                    break;
                                case 9:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row["FormatoCampoBpoint"] = value;
                                    }
                                    break;
                                case 10:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        string[] order = value.Split('-');
                                        row["OrdineTab"] = order[0];
                                        row["OrdineText"] = order[1];
                                    }
                                    break;
                                case 11:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row["RigaCiclica"] = value;
                                    }
                                    break;
                                case 12:
                                    if (value.Trim().Equals("") == false)
                                    {
                                        row["CampoObbligatorio"] = value;
                                    }
                                    break;
                                case 13:
                                    if (value.Trim().Equals("") == false)
                                        row["ToolTip"] = value;
                                    break;
                            }
                            nCount++;
                        }
                        if (row != null)
                            dt.Rows.Add(row);
                    }
                    file.Close();
                }
                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFileMappingEstrattiConto " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Reads the "Rules" sheet of an invoice map into a table with the 13 standard titles,
        /// placing each cell under the column named like the title above it. It then sets FrmMain's
        /// heading and multi-line flags from the first data row. It returns null when the sheet is
        /// missing, when a title cell is not text, or when a version 2.0 sheet holds a non-numeric
        /// heading-row count.
        /// </summary>
        public static DataTable LeggiFoglioExcelRegole(string sPathFileExcel, IWorkbook wb)
        {
            try
            {
                ISheet sheet = wb.GetSheet("Rules");
                IEnumerator rows = sheet.GetRowEnumerator();
                int nPhysicalRow = sheet.PhysicalNumberOfRows;

                rows.MoveNext();
                IRow row = (IRow)rows.Current;

                // row.Cells lists the existing cells in order, so the title row must be filled
                // from column A without gaps for position i to be column i.
                String[] strIntestazioni = new String[row.LastCellNum];
                for (int i = 0; i < row.LastCellNum; i++)
                    strIntestazioni[i] = row.Cells[i].StringCellValue;

                // L'ultima intestazione identifica la versione 2.0 del foglio Rules
                int nCol = row.LastCellNum - 1;
                if (strIntestazioni[nCol].ToLower().CompareTo("nome foglio clienti/fornitori") == 0)
                    FrmMain._bFoglioRulesVer2_0 = true;
                else
                    FrmMain._bFoglioRulesVer2_0 = false;

                // The 13 names are the titles written by ScriviRigaTitoli. A sheet title not in
                // this list is ignored when the cells are copied.
                DataTable dt = new DataTable();
                dt.Columns.Add("Colonna");
                dt.Columns.Add("Intestazione colonna");
                dt.Columns.Add("Tag");
                dt.Columns.Add("Ciclico");
                dt.Columns.Add("Tag inizio ciclicita");
                dt.Columns.Add("Nome foglio");
                dt.Columns.Add("Presenza intestazione");
                dt.Columns.Add("Numero righe intestazione");
                dt.Columns.Add("Fattura su piu righe");
                dt.Columns.Add("Tipo fatture");
                dt.Columns.Add("Nome foglio fatture");
                dt.Columns.Add("Primo/ultimo rigo");
                dt.Columns.Add("Nome foglio clienti/fornitori");

                while (rows.MoveNext())
                {
                    row = (IRow)rows.Current;
                    DataRow dr = dt.NewRow();

                    // A data row must not be wider than the title row, since strIntestazioni[i] is
                    // indexed up to the row's own width.
                    for (int i = 0; i < row.LastCellNum; i++)
                    {
                        ICell cell = row.GetCell(i);
                        if (cell == null)
                        {
                            dr[i] = null;
                        // Verifico se la colonna esiste nella definizione base o proviene da una versione più aggiornata
                        }
                        else if (dt.Columns.Contains(strIntestazioni[i]) == true)
                        {
                            // Only text and plain numeric cells are copied, numbers through
                            // ToString, so 2 becomes "2". Formulas, booleans and blanks leave the
                            // column unset.
                            if (cell.CellType == CellType.String)
                                dr[strIntestazioni[i]] = cell.ToString();
                            else if (cell.CellType == CellType.Numeric)
                                dr[strIntestazioni[i]] = cell.ToString();
                        }
                    }
                    dt.Rows.Add(dr);
                }

                // Version 2.0 sheets carry their settings in the first data row, the parameter row
                // ScriviFoglioRegole writes first; version 1.0 sheets get fixed defaults.
                if (FrmMain._bFoglioRulesVer2_0)
                {
                    if (dt.Rows[0].ItemArray[COL_PRESENZA_INTESTAZIONE].ToString().ToLower().Equals("si"))
                        FrmMain._bPrimaRigaIntestazioni = true;
                    else
                        FrmMain._bPrimaRigaIntestazioni = false;

                    if (dt.Rows[0].ItemArray[COL_FATTURA_MULTIRIGO].ToString().ToLower().Equals("si"))
                        FrmMain._bFattureSuPiuRighe = true;
                    else
                        FrmMain._bFattureSuPiuRighe = false;

                    // An empty count means 1 and "3" gives 3. Any other text makes Convert.ToInt32
                    // throw, and the method returns null after the two flags above have already
                    // been set.
                    if (!dt.Rows[0].ItemArray[COL_NUMERO_RIGHE_INTESTAZIONE].ToString().Trim().Equals(""))
                        FrmMain._nNumeroRigheIntestazione = Convert.ToInt32(dt.Rows[0].ItemArray[COL_NUMERO_RIGHE_INTESTAZIONE].ToString());
                    else
                        FrmMain._nNumeroRigheIntestazione = 1;
                }
                else
                {
                    // Version 1.0 defaults: headings on the first row, one invoice per row, and
                    // one heading row.
                    FrmMain._bPrimaRigaIntestazioni = true;
                    FrmMain._bFattureSuPiuRighe = false;
                    FrmMain._nNumeroRigheIntestazione = 1;
                }
                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelRegole " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Reads a bank-statement Rules sheet into the six standard columns, matching cells by
        /// title as LeggiFoglioExcelRegole does. It then sets FrmMain's heading flag and
        /// heading-row count from positions 4 and 5 of the first data row. There is no version
        /// check, so a sheet with only titles makes Rows[0] throw and the result is null.
        /// </summary>
        public static DataTable LeggiFoglioExcelRegoleEstrattoConto(string sPathFileExcel, IWorkbook wb)
        {
            try
            {
                ISheet sheet = wb.GetSheet("Rules");
                IEnumerator rows = sheet.GetRowEnumerator();
                int nPhysicalRow = sheet.PhysicalNumberOfRows;

                rows.MoveNext();
                IRow row = (IRow)rows.Current;

                String[] strIntestazioni = new String[row.LastCellNum];
                for (int i = 0; i < row.LastCellNum; i++)
                    strIntestazioni[i] = row.Cells[i].StringCellValue;

                DataTable dt = new DataTable();
                dt.Columns.Add("Colonna");
                dt.Columns.Add("Intestazione colonna");
                dt.Columns.Add("Tag");
                dt.Columns.Add("Nome foglio");
                dt.Columns.Add("Presenza intestazione");
                dt.Columns.Add("Numero righe intestazione");

                while (rows.MoveNext())
                {
                    row = (IRow)rows.Current;
                    DataRow dr = dt.NewRow();

                    for (int i = 0; i < row.LastCellNum; i++)
                    {
                        ICell cell = row.GetCell(i);
                        if (cell == null)
                        {
                            dr[i] = null;
                            // Verifico se la colonna esiste nella definizione base o proviene da una versione più aggiornata
                        }
                        else if (dt.Columns.Contains(strIntestazioni[i]) == true)
                        {
                            if (cell.CellType == CellType.String)
                                dr[strIntestazioni[i]] = cell.ToString();
                            else if (cell.CellType == CellType.Numeric)
                                dr[strIntestazioni[i]] = cell.ToString();
                        }
                    }
                    dt.Rows.Add(dr);
                }

                // The first data row is the parameter row that PreparaDatiDaSalvareEstrattoConto
                // writes first with Presenza intestazione "Si", so a sheet saved by this class
                // turns the flag on.
                if (dt.Rows[0].ItemArray[COL_PRESENZA_INTESTAZIONE_ECONTI].ToString().ToLower().Equals("si"))
                    FrmMain._bPrimaRigaIntestazioni = true;
                else
                    FrmMain._bPrimaRigaIntestazioni = false;

                // An empty cell gives 1, a number such as "4" gives 4, and any other text throws
                // and yields null.
                if (!dt.Rows[0].ItemArray[COL_NUMERO_RIGHE_INTESTAZIONE_ECONTI].ToString().Trim().Equals(""))
                    FrmMain._nNumeroRigheIntestazione = Convert.ToInt32(dt.Rows[0].ItemArray[COL_NUMERO_RIGHE_INTESTAZIONE_ECONTI].ToString());
                else
                    FrmMain._nNumeroRigheIntestazione = 1;

                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelRegole " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Reads a Bilancio Rules sheet into eight columns, the six statement columns plus Split
        /// codice descrizione conto and Inversione Segno Dare Avere. From the first data row it
        /// sets five FrmMain fields: heading flag, heading-row count, split flag, sign-inversion
        /// flag and data sheet name.
        /// </summary>
        public static DataTable LeggiFoglioExcelRegoleBilancio(string sPathFileExcel, IWorkbook wb)
        {
            try
            {
                ISheet sheet = wb.GetSheet("Rules");
                IEnumerator rows = sheet.GetRowEnumerator();
                int nPhysicalRow = sheet.PhysicalNumberOfRows;

                rows.MoveNext();
                IRow row = (IRow)rows.Current;

                String[] strIntestazioni = new String[row.LastCellNum];

                for (int i = 0; i < row.LastCellNum; i++)
                    strIntestazioni[i] = row.Cells[i].StringCellValue;

                DataTable dt = new DataTable();
                dt.Columns.Add("Colonna");
                dt.Columns.Add("Intestazione colonna");
                dt.Columns.Add("Tag");
                dt.Columns.Add("Nome foglio");
                dt.Columns.Add("Presenza intestazione");
                dt.Columns.Add("Numero righe intestazione");
                dt.Columns.Add("Split codice descrizione conto");
                dt.Columns.Add("Inversione Segno Dare Avere");

                while (rows.MoveNext())
                {
                    row = (IRow)rows.Current;
                    DataRow dr = dt.NewRow();

                    for (int i = 0; i < row.LastCellNum; i++)
                    {
                        ICell cell = row.GetCell(i);
                        if (cell == null)
                        {
                            dr[i] = null;
                            // Verifico se la colonna esiste nella definizione base o proviene da una versione più aggiornata
                        }
                        else if (dt.Columns.Contains(strIntestazioni[i]) == true)
                        {
                            if (cell.CellType == CellType.String)
                                dr[strIntestazioni[i]] = cell.ToString();
                            else if (cell.CellType == CellType.Numeric)
                                dr[strIntestazioni[i]] = cell.ToString();
                        }
                    }
                    dt.Rows.Add(dr);
                }

                if (dt.Rows[0].ItemArray[COL_PRESENZA_INTESTAZIONE_ECONTI].ToString().ToLower().Equals("si"))
                    FrmMain._bPrimaRigaIntestazioni = true;
                else
                    FrmMain._bPrimaRigaIntestazioni = false;

                if (!dt.Rows[0].ItemArray[COL_NUMERO_RIGHE_INTESTAZIONE_ECONTI].ToString().Trim().Equals(""))
                    FrmMain._nNumeroRigheIntestazione = Convert.ToInt32(dt.Rows[0].ItemArray[COL_NUMERO_RIGHE_INTESTAZIONE_ECONTI].ToString());
                else
                    FrmMain._nNumeroRigheIntestazione = 1;

                // Only the text "si", in any case, turns the flag on; an empty cell or any other
                // text leaves it off.
                if (dt.Rows[0].ItemArray[COL_SPLIT_CODICE_DESCRIZIONE_CONTO].ToString().ToLower().Equals("si"))
                    FrmMain._bSplitCodiceDescrizioneConto = true;
                else
                    FrmMain._bSplitCodiceDescrizioneConto = false;

                if (dt.Rows[0].ItemArray[COL_INVERSIONE_SEGNO_DARE_AVERE].ToString().ToLower().Equals("si"))
                    FrmMain._bInversioneSegnoDareAvere = true;
                else
                    FrmMain._bInversioneSegnoDareAvere = false;

                // The data sheet is named by Nome foglio in the first data row; an empty cell
                // gives an empty name.
                FrmMain._sNomeFoglioDatiBilancio = dt.Rows[0].ItemArray[COL_NOME_FOGLIO_ECONTI].ToString();

                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelRegoleBilancio " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Reads like LeggiFoglioExcelRegoleBilancio into the same eight columns. From the first
        /// data row it sets only the heading flag, the heading-row count and the data sheet name;
        /// the split and sign-inversion flags keep their previous values.
        /// </summary>
        public static DataTable LeggiFoglioExcelRegoleModello770(string sPathFileExcel, IWorkbook wb)
        {
            try
            {
                ISheet sheet = wb.GetSheet("Rules");
                IEnumerator rows = sheet.GetRowEnumerator();
                int nPhysicalRow = sheet.PhysicalNumberOfRows;

                rows.MoveNext();
                IRow row = (IRow)rows.Current;

                String[] strIntestazioni = new String[row.LastCellNum];

                for (int i = 0; i < row.LastCellNum; i++)
                    strIntestazioni[i] = row.Cells[i].StringCellValue;

                DataTable dt = new DataTable();
                dt.Columns.Add("Colonna");
                dt.Columns.Add("Intestazione colonna");
                dt.Columns.Add("Tag");
                dt.Columns.Add("Nome foglio");
                dt.Columns.Add("Presenza intestazione");
                dt.Columns.Add("Numero righe intestazione");
                dt.Columns.Add("Split codice descrizione conto");
                dt.Columns.Add("Inversione Segno Dare Avere");

                while (rows.MoveNext())
                {
                    row = (IRow)rows.Current;
                    DataRow dr = dt.NewRow();

                    for (int i = 0; i < row.LastCellNum; i++)
                    {
                        ICell cell = row.GetCell(i);
                        if (cell == null)
                        {
                            dr[i] = null;
                            // Verifico se la colonna esiste nella definizione base o proviene da una versione più aggiornata
                        }
                        else if (dt.Columns.Contains(strIntestazioni[i]) == true)
                        {
                            if (cell.CellType == CellType.String)
                                dr[strIntestazioni[i]] = cell.ToString();
                            else if (cell.CellType == CellType.Numeric)
                                dr[strIntestazioni[i]] = cell.ToString();
                        }
                    }
                    dt.Rows.Add(dr);
                }

                if (dt.Rows[0].ItemArray[COL_PRESENZA_INTESTAZIONE_ECONTI].ToString().ToLower().Equals("si"))
                    FrmMain._bPrimaRigaIntestazioni = true;
                else
                    FrmMain._bPrimaRigaIntestazioni = false;

                if (!dt.Rows[0].ItemArray[COL_NUMERO_RIGHE_INTESTAZIONE_ECONTI].ToString().Trim().Equals(""))
                    FrmMain._nNumeroRigheIntestazione = Convert.ToInt32(dt.Rows[0].ItemArray[COL_NUMERO_RIGHE_INTESTAZIONE_ECONTI].ToString());
                else
                    FrmMain._nNumeroRigheIntestazione = 1;

                FrmMain._sNomeFoglioDatiModello770 = dt.Rows[0].ItemArray[COL_NOME_FOGLIO_ECONTI].ToString();

                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelRegoleModello770 " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the "FieldRules" sheet in wb from dt without saving the file.
        /// ScriviFoglioRegole calls it before writing the ".new" file, so a caller using it alone
        /// must write the workbook itself. Titles go to row 0 and data starts at row 1, one string
        /// cell per column.
        /// </summary>
        public static bool ScriviFoglioExcelCampiRegole(string sPathFileExcel, DataTable dt, IWorkbook wb)
        {
            try
            {
                // Same delete-and-recreate as for "Rules". When ScriviFoglioRegole rebuilds both
                // sheets, "FieldRules" ends up last, after "Rules".
                ISheet sheet = wb.GetSheet("FieldRules");
                if (sheet != null)
                {
                    int sheetIndex = wb.GetSheetIndex(sheet);
                    wb.RemoveSheetAt(sheetIndex);
                    // Hook: attendo qualche millisecondo per permettere la chiusura corretta del file.
                    Thread.Sleep(200);
                }
                wb.CreateSheet("FieldRules");
                sheet = wb.GetSheet("FieldRules");

                // CREA RIGA TITOLI SU FOGLIO FIELDRULES
                ScriviRigaTitoliFieldRules(wb, sheet);

                // APPLICHIAMO LO STILE AL FOGLIO EXCEL REGOLE
                IFont font = wb.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";

                ICellStyle orangeStyle = wb.CreateCellStyle();
                orangeStyle.FillForegroundColor = IndexedColors.LightOrange.Index;
                orangeStyle.FillPattern = FillPattern.SolidForeground;
                orangeStyle.SetFont(font);

                ICellStyle greenStyle = wb.CreateCellStyle();
                greenStyle.FillForegroundColor = IndexedColors.LightGreen.Index;
                greenStyle.FillPattern = FillPattern.SolidForeground;
                greenStyle.SetFont(font);

                ICellStyle yellowStyle = wb.CreateCellStyle();
                yellowStyle.FillForegroundColor = IndexedColors.LightYellow.Index;
                yellowStyle.FillPattern = FillPattern.SolidForeground;
                yellowStyle.SetFont(font);

                ICellStyle blueStyle = wb.CreateCellStyle();
                blueStyle.FillForegroundColor = IndexedColors.LightBlue.Index;
                blueStyle.FillPattern = FillPattern.SolidForeground;
                blueStyle.SetFont(font);

                ICellStyle centerStyle = wb.CreateCellStyle();
                centerStyle.Alignment = HorizontalAlignment.Center;

                int ncount = 0;
                foreach (DataRow row in dt.Rows)
                {
                    int nCell = 0;
                    ncount++;
                    IRow xlsRow = sheet.CreateRow(ncount);

                    foreach (object o in row.ItemArray)
                    {
                        ICell xlsCell = xlsRow.CreateCell(nCell++, CellType.String);
                        string strDato = o.ToString();

                        // Cells of rows whose first value is "-1" are green; every other cell
                        // keeps the workbook's default style.
                        if (row.ItemArray[0].ToString().CompareTo("-1") == 0)
                        {
                            xlsCell.CellStyle = greenStyle;
                        }

                        xlsCell.SetCellValue(strDato);
                    }
                }

                // Sizes the nine titled columns; any further columns of dt keep their default
                // width.
                IRow header = sheet.GetRow(0);
                List<ICell> cells = header.Cells;
                foreach (ICell c in cells)
                {
                    sheet.AutoSizeColumn(c.ColumnIndex);
                }

                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviFoglioExcelCampiRegole " + ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Reads "FieldRules" into a table with the nine standard titles, copying text and numeric
        /// cells under matching titles. It returns null both when the sheet is missing and on
        /// failure. ScriviFoglioRegole treats a null table as a reason to leave FieldRules
        /// untouched.
        /// </summary>
        public static DataTable LeggiFoglioExcelCampiRegole(string sPathFileExcel, IWorkbook wb)
        {
            try
            {
                ISheet sheet = wb.GetSheet("FieldRules");
                if (sheet == null)
                {
                    return null;
                }

                IEnumerator rows = sheet.GetRowEnumerator();
                int nPhysicalRow = sheet.PhysicalNumberOfRows;

                // The first existing row must be the title row, with text cells from column A and
                // no gaps, because each title is taken from row.Cells by position and read with
                // StringCellValue.
                rows.MoveNext();
                IRow row = (IRow)rows.Current;
                String[] strIntestazioni = new String[row.LastCellNum];
                for (int i = 0; i < row.LastCellNum; i++)
                    strIntestazioni[i] = row.Cells[i].StringCellValue;

                DataTable dt = new DataTable();
                dt.Columns.Add("Nome Campo");
                dt.Columns.Add("Tag");
                dt.Columns.Add("Colonna Regola");
                dt.Columns.Add("Indice Colonna Regola");
                dt.Columns.Add("Condizione1");
                dt.Columns.Add("Valore1");
                dt.Columns.Add("Operatore Logico");
                dt.Columns.Add("Condizione2");
                dt.Columns.Add("Valore2");

                while (rows.MoveNext())
                {
                    row = (IRow)rows.Current;
                    DataRow dr = dt.NewRow();

                    for (int i = 0; i < row.LastCellNum; i++)
                    {
                        ICell cell = row.GetCell(i);
                        if (cell == null)
                        {
                            dr[i] = null;
                            // Verifico se la colonna esiste nella definizione base o proviene da una versione più aggiornata
                        }
                        else if (dt.Columns.Contains(strIntestazioni[i]) == true)
                        {
                            if (cell.CellType == CellType.String)
                                dr[strIntestazioni[i]] = cell.ToString();
                            else if (cell.CellType == CellType.Numeric)
                                dr[strIntestazioni[i]] = cell.ToString();
                        }
                    }
                    dt.Rows.Add(dr);
                }

                return dt;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelCampiRegole " + ex.ToString()));
                return null;
            }
        }
    }
}
