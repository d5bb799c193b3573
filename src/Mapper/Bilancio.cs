/*
 * Loads a balance-sheet worksheet and a semicolon-separated field map into DataTables, gathers the
 * user's column mapping from WinForms controls, checks that mandatory tags are mapped, and writes
 * the mapping to a Rules sheet saved in a copy of the workbook. LeggiFoglioExcelBilancio reads the
 * first 35 rows as text and, for a new mapping, stores the header row index in
 * FrmMain._nNumeroRigheIntestazione. PreparaDatiDaSalvareBilancio later copies that value into its
 * settings row. Its column names match the filter in ControlloCampiObbligatoriBilancio and the
 * titles written by ScriviRigaTitoliBilancio. Each data method traps its own exceptions, logs them
 * and returns null, 2 or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

// Per gestire excel
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace Mapper
{
    class Bilancio
    {
        /// <summary>
        /// Shared logger for every method of the class. It stays null until SetLog runs, and the
        /// catch blocks write to it, so SetLog must be called before any other method.
        /// </summary>
        static VelveDex.Log _Registratore;
        public static void SetLog(VelveDex.Log registratore)
        {
            _Registratore = registratore;
        }

        /// <summary>
        /// Returns the sheet named sNomeFoglio as an all-string DataTable with columns named like
        /// Excel's. A name that GetSheet cannot find, or any other exception, is logged and gives
        /// null. When sTipoOperazione is N, in any case, it also publishes the header row index.
        /// </summary>
        public static DataTable LeggiFoglioExcelBilancio(string sPathFileExcel, string sNomeFoglio, NPOI.SS.UserModel.IWorkbook wb, string sTipoOperazione)
        {
            try
            {
                NPOI.SS.UserModel.ISheet sheet = wb.GetSheet(sNomeFoglio);

                NPOI.SS.UserModel.IRow headerRow;
                int cellCount;
                int rowNum;

                // The first pass finds the widest of rows 0 to 34 and the row holding the header.
                // LastCellNum is one past the last cell index and -1 for a row without cells, so
                // comparing against the running maximum keeps empty rows from lowering the width.
                int iMaxCellCount = 0;
                int iRigaIntestazione = 0;
                for (rowNum = 0; rowNum <= 34; rowNum++)
                {
                    headerRow = sheet.GetRow(rowNum);
                    if (headerRow != null)
                    {
                        cellCount = headerRow.LastCellNum;
                        if (cellCount > iMaxCellCount)
                        {
                            iMaxCellCount = cellCount;
                        }

                        // The header is the first row with a text cell equal to ATTIVO, ignoring
                        // case. A match in row 0 leaves the index at 0, so later rows are still
                        // searched. Once a later row matches, searching stops.
                        if (iRigaIntestazione == 0)
                        {
                            for (int j = 0; j < cellCount; j++)
                            {
                                NPOI.SS.UserModel.ICell cell = headerRow.GetCell(j);
                                if (cell != null && cell.CellType == NPOI.SS.UserModel.CellType.String)
                                {
                                    string strCell = cell.ToString();
                                    if (strCell.ToUpper().Equals("ATTIVO"))
                                    {
                                        iRigaIntestazione = rowNum;
                                    }
                                }
                            }
                        }
                    }
                }
                // Only a new mapping overwrites the shared header count that
                // PreparaDatiDaSalvareBilancio copies into NumRigheIntestazione; other operations
                // keep the value already there. With ATTIVO in sheet row 3, the stored value is 3.
                if (sTipoOperazione.ToUpper().Equals("N"))
                {
                    FrmMain._nNumeroRigheIntestazione = iRigaIntestazione;
                }

                DataTable dtBilancio = new DataTable();
                dtBilancio.TableName = sheet.SheetName;

                // Columns 0 to 25 are named A to Z. From 26 on, the name takes two letters: the
                // first from j/26-1 and the second from j%26. So j=26 gives AA, j=27 gives AB and
                // j=52 gives BA.
                for (int j = 0; j < iMaxCellCount; ++j)
                {
                    if (j < 26)
                    { 
                        dtBilancio.Columns.Add(Convert.ToChar(((int)'A') + j).ToString());
                    }
                    else
                    {
                        dtBilancio.Columns.Add(Convert.ToChar(((int)'A') + j/26-1).ToString() + Convert.ToChar(((int)'A') + j%26).ToString());
                    }
                }

                NPOI.SS.UserModel.ICell cellTmp;
                DataRow dRowCorrente = dtBilancio.NewRow();
                // The second pass copies every cell as text into untyped string columns. Blank,
                // boolean and error cells are not handled, so they stay DBNull.
                for (rowNum = 0; rowNum <= 34; rowNum++)
                {
                    headerRow = sheet.GetRow(rowNum);
                    // A fresh DataRow is added for every sheet row, even an absent one, so the
                    // table always has 35 rows and table row i matches sheet row i.
                    dRowCorrente = dtBilancio.NewRow();
                    if (headerRow != null)
                    {
                        for (int j = 0; j < iMaxCellCount; j++)
                        {
                            cellTmp = headerRow.GetCell(j);
                            if (cellTmp != null)
                            {
                                if (cellTmp.CellType == NPOI.SS.UserModel.CellType.Numeric)
                                {
                                    // Excel stores dates as numbers, so a numeric cell is
                                    // recognised as a date by its format and written as
                                    // day/month/year text.
                                    if (NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(cellTmp))
                                    {
                                        DateTime dtCell = cellTmp.DateCellValue;
                                        dRowCorrente[j] = dtCell.ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        double dbNumeroCol = cellTmp.NumericCellValue;

                                        // Plain numbers are rounded to two decimals with halves
                                        // away from zero, so 0.125 becomes 0.13 where
                                        // round-half-even would give 0.12. ToString then uses the
                                        // current culture's decimal separator.
                                        dbNumeroCol = Math.Round(dbNumeroCol, 2, MidpointRounding.AwayFromZero);

                                        if (dbNumeroCol < 0)
                                        {
                                            dRowCorrente[j] = dbNumeroCol.ToString();
                                        }
                                        else
                                        {
                                            dRowCorrente[j] = dbNumeroCol.ToString();
                                        }
                                    }
                                }
                                else if (cellTmp.CellType == NPOI.SS.UserModel.CellType.String)
                                {
                                    dRowCorrente[j] = cellTmp.ToString();
                                }
                                else if (cellTmp.CellType == NPOI.SS.UserModel.CellType.Formula)
                                {
                                    // Formulas are not evaluated here; only the result cached in
                                    // the file is read. Numeric results go through the same date
                                    // test and string results are copied, while boolean and error
                                    // results leave the cell DBNull.
                                    switch (cellTmp.CachedFormulaResultType)
                                    {
                                        case NPOI.SS.UserModel.CellType.Numeric:
                                            if (NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(cellTmp))
                                            {
                                                DateTime dtCell = cellTmp.DateCellValue;
                                                dRowCorrente[j] = dtCell.ToString("dd/MM/yyyy");
                                            }
                                            else
                                            {
                                                double dbNumeroCol = cellTmp.NumericCellValue;
                                                NPOI.SS.UserModel.ICellStyle style = cellTmp.CellStyle;

                                                // Operazione fatta perchè ci sono delle lunghe cifre decimali con tutti 9 ex.79,99999999  
                                                // il ciclo e' nell'intorno di 0-15 perchè occorre cautelarsi dall'eccezione di formato di style opaque
                                                // ex: index=14 formato stringa=d-mmm-yy
                                                // Fra i formati numerici occorre stare nell'intorno.
                                                if (style.DataFormat > 0 && style.DataFormat <= 15)
                                                {
                                                    // DataFormat is the style's format index, used here
                                                    // directly as a digit count: index 2 with
                                                    // 79.99999999 gives 80, while index 14 keeps 14
                                                    // digits. General (index 0) is not rounded. Math.Round
                                                    // without a mode rounds halves to even.
                                                    dbNumeroCol = Math.Round(dbNumeroCol, style.DataFormat);
                                                }

                                                dRowCorrente[j] = dbNumeroCol.ToString();
                                            }
                                            break;
                                        case NPOI.SS.UserModel.CellType.String:
                                            dRowCorrente[j] = cellTmp.StringCellValue;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    dtBilancio.Rows.Add(dRowCorrente);
                }

                return dtBilancio;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFoglioExcelBilancio " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Reads the mapping file line by line in Encoding.Default and returns one row per line
        /// whose field at index 7 is not blank. Field 5 is copied into TagXML, fields 0 to 4 and 6
        /// are ignored, and fields past 13 are ignored. A missing file or any other failure is
        /// logged and returns null.
        /// </summary>
        public static DataTable LeggiFileMappingBilancio(string sPathFileEconto)
        {
            
            try
            {
                DataTable dtEconto = new DataTable();
                dtEconto.Columns.Add("TagXML");
                dtEconto.Columns.Add("TabStruttura");
                dtEconto.Columns.Add("CampoStruttura");
                dtEconto.Columns.Add("FormatoCampoBpoint");
                dtEconto.Columns.Add("CampoObbligatorio");
                dtEconto.Columns.Add("ToolTip");
                dtEconto.Columns.Add("OrdineTab");
                dtEconto.Columns.Add("OrdineText");
                dtEconto.Columns.Add("RigaCiclica");

                // Apre il file econto.dat
                string sRigaLetta;
                using (System.IO.StreamReader file = new System.IO.StreamReader(sPathFileEconto, System.Text.Encoding.Default))
                {
                    while ((sRigaLetta = file.ReadLine()) != null)
                    {
                        string[] sSplit = sRigaLetta.Split(';');

                        // The counter is the field index, and the switch maps each index to a
                        // column. As a result, the file's field order differs from the table's
                        // column order: index 12 goes to CampoObbligatorio and 13 to ToolTip.
                        int iConuttore = 0;
                        DataRow dRigaCorrente = null; 
                        foreach (string sCampo in sSplit)
                        {
                            switch(iConuttore)
                            {
                                case 5:
                                    break;
                                case 6:
                                    break;
                                case 7:
                                    // Field 7 is the trigger, and the row is created only here, so
                                    // a line with fewer than eight fields or a blank field 7 adds
                                    // nothing. Field 5 is read straight from the split array
                                    // because its own case only skips it.
                                    if (sCampo.Trim().Equals(""))
                                    {
                                        break;
                                    }
                                    dRigaCorrente = dtEconto.NewRow();
                                    dRigaCorrente["TagXML"] = sSplit[5];
                                    dRigaCorrente["TabStruttura"] = sCampo;
                                    break;
                                case 8:
                                    // A blank field from 8 on leaves its column DBNull. The later
                                    // cases write into the row created at field 7.
                                    if (sCampo.Trim().Equals(""))
                                    {
                                        break;
                                    }
                                    dRigaCorrente["CampoStruttura"] = sCampo;
                                    break;
                                case 9:
                                    if (sCampo.Trim().Equals(""))
                                    {
                                        break;
                                    }
                                    dRigaCorrente["FormatoCampoBpoint"] = sCampo;
                                    break;
                                case 10:
                                    if (sCampo.Trim().Equals(""))
                                    {
                                        break;
                                    }
                                    // Field 10 holds two values joined by a dash: 2-5 gives
                                    // OrdineTab 2 and OrdineText 5. A value without a dash throws
                                    // on sSubSplit[1], which makes the whole read return null.
                                    string[] sSubSplit = sCampo.Split('-');
                                    dRigaCorrente["OrdineTab"] = sSubSplit[0];
                                    dRigaCorrente["OrdineText"] = sSubSplit[1];
                                    break;
                                case 11:
                                    if (sCampo.Trim().Equals(""))
                                    {
                                        break;
                                    }
                                    dRigaCorrente["RigaCiclica"] = sCampo;
                                    break;
                                case 12:
                                    if (sCampo.Trim().Equals(""))
                                    {
                                        break;
                                    }
                                    dRigaCorrente["CampoObbligatorio"] = sCampo;
                                    break;
                                case 13:
                                    if (sCampo.Trim().Equals(""))
                                    {
                                        break;
                                    }
                                    dRigaCorrente["ToolTip"] = sCampo;
                                    break;
                            }
                            iConuttore++;
                        }
                        if (dRigaCorrente != null)
                        {
                            dtEconto.Rows.Add(dRigaCorrente);
                        }
                    }

                    file.Close();
                }

                return dtEconto;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("LeggiFileMappingBilancio " + ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Builds the table to save from the mapping form. Row 0 carries the sheet-wide settings,
        /// and each later row maps one TextBox to an XML tag and a grid column. Tabs named
        /// parametri, ignoring case, are skipped in both passes. Any exception is logged and
        /// returns null.
        /// </summary>
        public static DataTable PreparaDatiDaSalvareBilancio(TabControl tabCtrlStruttura, DataGridView dataGridViewExcel, DataSet dataSetExcel)
        {
            try
            {
                _Registratore.Write("Entro in PreparaDatiDaSalvareBilancio");
                DataTable dtDaSalvare = new DataTable();
                dtDaSalvare.Columns.Add("NumeroColonna");
                dtDaSalvare.Columns.Add("IntestazioneColonna");
                dtDaSalvare.Columns.Add("TagXMLFepa");
                dtDaSalvare.Columns.Add("NomeFoglio");
                dtDaSalvare.Columns.Add("PresenzaIntestazione");
                dtDaSalvare.Columns.Add("NumRigheIntestazione");
                dtDaSalvare.Columns.Add("Splitcodicedescrizioneconto");
                dtDaSalvare.Columns.Add("InversioneSegnoDareAvere");
                // Only NumeroColonna is typed, as Int32, so filters compare it as a number. The
                // settings row never sets it and leaves it DBNull.
                dtDaSalvare.Columns[0].DataType = System.Type.GetType("System.Int32");

                DataRow dRigaDaAggiungere = null;
                dRigaDaAggiungere = dtDaSalvare.NewRow();
                // The header count is copied from the shared static
                // FrmMain._nNumeroRigheIntestazione, which LeggiFoglioExcelBilancio sets on an N
                // read.
                dRigaDaAggiungere["NumRigheIntestazione"] = FrmMain._nNumeroRigheIntestazione;

                //Prima operazione
                //Aggiunta alla riga in testa alla tabella della presenza intestazione
                foreach (System.Windows.Forms.TabPage tab in tabCtrlStruttura.TabPages)
                {
                    _Registratore.Write("\t esamino il tab " + tab.Name.ToString());
                    // The first pass fills the single settings row, using only the three flag
                    // checkboxes and the sheet combo, identified by their Tag text ignoring case.
                    // Each flag becomes Si or No. A flag with no matching checkbox stays DBNull,
                    // and when several controls match, the last one visited wins.
                    if (tab.Name.ToString().ToLower().CompareTo("parametri") != 0)
                    {
                        foreach (Control ctrlLista in tab.Controls)
                        {
                            // I campi di checkbox sono: presenza intestazione 
                            //  split codice conto descrizione
                            // Inversione segno dare avere
                            if (ctrlLista is CheckBox)
                            {
                                _Registratore.Write("\t\t esamino il Checkbox " + ctrlLista.Name.ToString());
                                string campoChecked = ((CheckBox)ctrlLista).Text;
                                if (((CheckBox)ctrlLista).Tag != null)
                                {
                                    string informazioneLinkCon = ((CheckBox)ctrlLista).Tag.ToString();

                                    if (informazioneLinkCon.ToLower().CompareTo("presenza intestazione") == 0)
                                    {
                                        if (((CheckBox)ctrlLista).Checked)
                                        {
                                            dRigaDaAggiungere["PresenzaIntestazione"] = "Si";
                                        }
                                        else
                                        {
                                            dRigaDaAggiungere["PresenzaIntestazione"] = "No";
                                        }
                                    }
                                    else if (informazioneLinkCon.ToLower().CompareTo("split codice conto descrizione") == 0)
                                    {
                                        if (((CheckBox)ctrlLista).Checked)
                                        {
                                            dRigaDaAggiungere["Splitcodicedescrizioneconto"] = "Si";
                                        }
                                        else
                                        {
                                            dRigaDaAggiungere["Splitcodicedescrizioneconto"] = "No";
                                        }
                                    }
                                    else if (informazioneLinkCon.ToLower().CompareTo("inversione segno dare avere") == 0)
                                    {
                                        if (((CheckBox)ctrlLista).Checked)
                                        {
                                            dRigaDaAggiungere["InversioneSegnoDareAvere"] = "Si";
                                        }
                                        else
                                        {
                                            dRigaDaAggiungere["InversioneSegnoDareAvere"] = "No";
                                        }
                                    }
                                }
                            }
                            // Aggiunge il nome del foglio
                            if (ctrlLista is ComboBox && ((ComboBox)ctrlLista).Tag != null)
                            {
                                string informazioneLinkCon = ((ComboBox)ctrlLista).Tag.ToString();
                                if (informazioneLinkCon.ToLower().CompareTo("selezione foglio dati bilancio") == 0)
                                {
                                    if (dRigaDaAggiungere == null)
                                    {
                                        dRigaDaAggiungere = dtDaSalvare.NewRow();
                                    }
                                    dRigaDaAggiungere["NomeFoglio"] = ((ComboBox)ctrlLista).Text.ToString();
                                }
                            }
                        }
                    }
                }

                // The settings row is added before any mapping row, so it is always row 0. In
                // ScriviFoglioRegoleBilancio it lands on sheet row 1, whose columns 4 to 7 get the
                // editable style.
                dtDaSalvare.Rows.Add(dRigaDaAggiungere);
                dRigaDaAggiungere = null;

                //Seconda operazione
                //Compilazione vera e propria della tabella da ritornare da ricopiare nel file econto
                _Registratore.Write("\t compilo la tabella");

                foreach (System.Windows.Forms.TabPage tab in tabCtrlStruttura.TabPages)
                {
                    _Registratore.Write("\t esamino il tab " + tab.Name.ToString());
                    if (tab.Name.ToString().ToLower().CompareTo("parametri") != 0)
                    {
                        foreach (Control ctrlLista in tab.Controls)
                        {
                            if (ctrlLista is TextBox)
                            {
                                _Registratore.Write("\t\t esamino il text " + ctrlLista.Name.ToString());

                                string text = ((TextBox)ctrlLista).Text;

                                if (((TextBox)ctrlLista).Tag != null)
                                {
                                    // Tag has the form flag|tag. The flag obbligatorio keeps the
                                    // field even when its text is empty, and the tag becomes
                                    // TagXMLFepa. A Tag without a pipe throws on index 1, so the
                                    // method returns null.
                                    string[] informazioneLinkCon = ((TextBox)ctrlLista).Tag.ToString().Split('|');

                                    if (text.CompareTo("") != 0 || informazioneLinkCon[0].ToLower().CompareTo("obbligatorio") == 0)
                                    {
                                        // Evetnuale aggiunta riga di intestazione
                                        if (informazioneLinkCon[1].ToLower().CompareTo("numerorigheintestazione") != 0)
                                        {
                                            if (dRigaDaAggiungere == null)
                                            {
                                                dRigaDaAggiungere = dtDaSalvare.NewRow();
                                            }

                                            // An empty mandatory field is saved with NumeroColonna
                                            // -1, so the mandatory check treats it as unmapped.
                                            // For example, tag
                                            // obbligatorio|Bilancio.ImportoSaldoFinale with empty
                                            // text gives a -1 row, and
                                            // ControlloCampiObbligatoriBilancio then returns 2.
                                            if (text.CompareTo("") == 0)
                                            {
                                                dRigaDaAggiungere["IntestazioneColonna"] = "";
                                                dRigaDaAggiungere["NumeroColonna"] = -1;
                                            }
                                            else
                                            {
                                                dRigaDaAggiungere["IntestazioneColonna"] = text;

                                                // The column index is the position of the grid
                                                // column whose Name equals the text exactly. The
                                                // loop bound is the cell count of grid row 0, so the
                                                // grid needs at least one row. If no name matches,
                                                // NumeroColonna stays DBNull.
                                                for (int iCountColonna = 0; iCountColonna < dataGridViewExcel.Rows[0].Cells.Count; ++iCountColonna)
                                                {
                                                    if (dataGridViewExcel.Columns[iCountColonna].Name.CompareTo(text) == 0)
                                                    {
                                                        dRigaDaAggiungere["NumeroColonna"] = iCountColonna;
                                                        break;
                                                    }
                                                }
                                            }
                                            dRigaDaAggiungere["TagXMLFepa"] = informazioneLinkCon[1];

                                            // NomeFoglio for mapping rows comes from the second
                                            // pipe-separated part of the tab's own Tag, not from
                                            // the combo used for the settings row.
                                            informazioneLinkCon = tab.Tag.ToString().Split('|');
                                            dRigaDaAggiungere["NomeFoglio"] = informazioneLinkCon[1];

                                            dtDaSalvare.Rows.Add(dRigaDaAggiungere);
                                            _Registratore.Write("\t\t aggiunta riga numero colonna " + dRigaDaAggiungere["NumeroColonna"].ToString());
                                            _Registratore.Write("\t\t aggiunta riga intestazione " + dRigaDaAggiungere["IntestazioneColonna"].ToString());
                                            _Registratore.Write("\t\t aggiunta riga tag " + dRigaDaAggiungere["TagXMLFepa"].ToString());
                                            dRigaDaAggiungere = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                _Registratore.Write("Esco da PreparaDatiDaSalvareBilancio");
                return dtDaSalvare;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("PreparaDatiDaSalvareBilancio " + ex.ToString()));

                return null;
            }
        }

        /// <summary>
        /// Returns 3 when the mapping is complete. Otherwise it shows an error box for the first
        /// missing group and returns 2; exceptions are logged and also give 2. A row counts as
        /// mapped only when NumeroColonna is 0 or more, so the -1 rows of empty mandatory fields
        /// fail.
        /// </summary>
        public static int ControlloCampiObbligatoriBilancio(DataTable dt)
        {
            try
            {
                // Either the account code or its description is enough. With the code in column 4
                // and the description at -1, this filter still finds one row and the check passes.
                string sFiltro = "( TagXMLFepa = 'Bilancio.CodiceContoEsterno' or TagXMLFepa = 'Bilancio.DescrizioneContoEsterno' ) And NumeroColonna >= 0";

                DataRow[] dR = dt.Select(sFiltro);
                if (dR.Length <= 0)
                {
                    string message;
                    message = "Campi obbligatori non mappati !\n";
                    message += "Occorre mappare il Codice conto esterno e la sua descrizione.\n";
                    MessageBox.Show(message, "ATTENZIONE!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 2;
                }

                // The closing balance amount must be mapped in its own right.
                sFiltro = "( TagXMLFepa = 'Bilancio.ImportoSaldoFinale' ) And NumeroColonna >= 0";

                dR = dt.Select(sFiltro);
                if (dR.Length == 0)
                {
                    string message;
                    message = "Campi obbligatori non mappati!\n";
                    message += "Occorre mappare l'Importo saldo finale.\n";
                    MessageBox.Show(message, "ATTENZIONE!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 2;
                }
                return 3;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ControlloCampiObbligatoriBilancio " + ex.ToString()));
                return 2;
            }
        }

        /// <summary>
        /// Replaces the Rules sheet with a title row and one row per DataTable row, and colours
        /// each row by its first value. It then optionally passes the field-rules table on and
        /// saves the whole workbook as sPathFileExcel plus .new, so bil.xls becomes bil.xls.new and
        /// any earlier .new file is overwritten. Returns false after logging on any failure.
        /// </summary>
        public static bool ScriviFoglioRegoleBilancio(string sPathFileExcel, DataTable dt, DataTable dtRegoleCampi, NPOI.SS.UserModel.IWorkbook wb)
        {
            try
            {
                // An existing Rules sheet is removed and recreated rather than cleared, so no rows
                // from an earlier, longer mapping remain. CreateSheet adds it after the other
                // sheets.
                NPOI.SS.UserModel.ISheet userSheet = wb.GetSheet("Rules");
                if (userSheet != null)
                {
                    wb.RemoveSheetAt(wb.GetSheetIndex(userSheet));
                    Thread.Sleep(200);
                }
                wb.CreateSheet("Rules");
                userSheet = wb.GetSheet("Rules");

                ScriviRigaTitoliBilancio(wb, userSheet);

                // All four fill styles share one 11-point Arial font and differ only in fill
                // colour.
                NPOI.SS.UserModel.IFont font  = wb.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                NPOI.SS.UserModel.ICellStyle styleHeader = wb.CreateCellStyle();
                styleHeader.FillForegroundColor = NPOI.SS.UserModel.IndexedColors.LightOrange.Index;
                styleHeader.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                styleHeader.SetFont(font);

                NPOI.SS.UserModel.ICellStyle styleOthers = wb.CreateCellStyle();
                styleOthers.FillForegroundColor = NPOI.SS.UserModel.IndexedColors.LightGreen.Index;
                styleOthers.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                styleOthers.SetFont(font);

                NPOI.SS.UserModel.ICellStyle styleCustomer = wb.CreateCellStyle();
                styleCustomer.FillForegroundColor = NPOI.SS.UserModel.IndexedColors.LightYellow.Index;
                styleCustomer.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                styleCustomer.SetFont(font);
                
                NPOI.SS.UserModel.ICellStyle styleLabels = wb.CreateCellStyle();
                styleLabels.FillForegroundColor = NPOI.SS.UserModel.IndexedColors.LightBlue.Index;
                styleLabels.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                styleLabels.SetFont(font);
                
                NPOI.SS.UserModel.ICellStyle styleNumber = wb.CreateCellStyle();
                styleNumber.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                // Data rows start at sheet row 1, below the titles, so table row i lands on sheet
                // row i+1. Every value is written as text whatever its type, and DBNull becomes an
                // empty string.
                int rowNumber = 0;
                foreach (DataRow myRow in dt.Rows)
                {
                    int colNumber = 0;
                    rowNumber++;
                    NPOI.SS.UserModel.IRow row = userSheet.CreateRow(rowNumber);

                    foreach (object value in myRow.ItemArray)
                    {
                        // Fil row
                        NPOI.SS.UserModel.ICell cell = row.CreateCell(colNumber++, NPOI.SS.UserModel.CellType.String);

                        string cellV = value.ToString();

                        //Style
                        if (myRow.ItemArray[0].ToString().CompareTo("-1") == 0)
                        {
                            cell.CellStyle = styleHeader;
                        }
                        else if (myRow.ItemArray[0].ToString().CompareTo("-2") == 0)
                        {
                            cell.CellStyle = styleCustomer;
                        }
                        else if (myRow.ItemArray[0].ToString().CompareTo("-3") == 0)
                        {
                            cell.CellStyle = styleLabels;
                        }
                        else
                        {
                            cell.CellStyle = styleOthers;
                        }

                        cell.SetCellValue(cellV);
                    }
                }

                //aree editabili
                NPOI.SS.UserModel.ICellStyle styleEditable = wb.CreateCellStyle();
                styleEditable.FillForegroundColor = NPOI.SS.UserModel.IndexedColors.SkyBlue.Index;
                styleEditable.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                styleEditable.SetFont(font);

                // Sheet row 1 is the settings row, and its columns 4 to 7 hold the presence,
                // header count, split and sign-inversion values, repainted sky blue as the
                // editable area. A table with no rows or fewer than eight columns makes GetRow or
                // GetCell return null here, so the method logs and returns false.
                NPOI.SS.UserModel.IRow rowH = userSheet.GetRow(1);
                for (int col = 4; col < 8; ++col)
                {
                    NPOI.SS.UserModel.ICell oCell = rowH.GetCell(col);
                    oCell.CellStyle = styleEditable;
                }

                rowH = userSheet.GetRow(0);
                // Widths are fitted to each column that has a title, columns 0 to 7.
                IEnumerable<NPOI.SS.UserModel.ICell> cells = rowH.Cells;
                foreach (NPOI.SS.UserModel.ICell cellX in cells)
                {
                    userSheet.AutoSizeColumn(cellX.ColumnIndex);
                }

                // Function.ScriviFoglioExcelCampiRegole gets the same workbook before the save, so
                // whatever it changes there is stored in the same .new file.
                if (dtRegoleCampi != null)
                {
                    // Riscrive la tabella delle anagrafiche
                    Function.ScriviFoglioExcelCampiRegole(sPathFileExcel, dtRegoleCampi, wb);
                }
                
                // Memorizza su Excel il file modificato
                using (FileStream file = new FileStream(sPathFileExcel + ".new", FileMode.Create, FileAccess.ReadWrite))
                {
                    wb.Write(file);
                    file.Close();
                }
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
        /// Writes the eight column titles in sheet row 0 in red, centred, 13-point Arial, in the
        /// same order as the columns built by PreparaDatiDaSalvareBilancio. Each colonna = colonna
        /// + 1 both advances the counter and passes the new index, giving columns 0 to 7. Returns
        /// false after logging if a step throws.
        /// </summary>
        private static bool ScriviRigaTitoliBilancio(NPOI.SS.UserModel.IWorkbook wb, NPOI.SS.UserModel.ISheet sheet)
        {
            try
            {
                int colonna = 0;
                NPOI.SS.UserModel.IRow headerRow = sheet.CreateRow(0);

                NPOI.SS.UserModel.ICellStyle style = wb.CreateCellStyle();
                NPOI.SS.UserModel.IFont font = wb.CreateFont();
                font.Color = NPOI.SS.UserModel.IndexedColors.Red.Index;
                font.FontHeightInPoints = 13;
                font.FontName = "Arial";
                style.SetFont(font);
                style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                NPOI.SS.UserModel.ICell headerCell = headerRow.CreateCell(colonna, NPOI.SS.UserModel.CellType.String);
                headerCell.CellStyle = style;
                headerCell.SetCellValue("Colonna");

                headerCell = headerRow.CreateCell(colonna = colonna + 1, NPOI.SS.UserModel.CellType.String);
                headerCell.CellStyle = style;
                headerCell.SetCellValue("Intestazione Colonna");

                headerCell = headerRow.CreateCell(colonna = colonna + 1, NPOI.SS.UserModel.CellType.String);
                headerCell.CellStyle = style;
                headerCell.SetCellValue("Tag");

                headerCell = headerRow.CreateCell(colonna = colonna + 1, NPOI.SS.UserModel.CellType.String);
                headerCell.CellStyle = style;
                headerCell.SetCellValue("Nome foglio");

                headerCell = headerRow.CreateCell(colonna = colonna + 1, NPOI.SS.UserModel.CellType.String);
                headerCell.CellStyle = style;
                headerCell.SetCellValue("Presenza intestazione");

                headerCell = headerRow.CreateCell(colonna = colonna + 1, NPOI.SS.UserModel.CellType.String);
                headerCell.CellStyle = style;
                headerCell.SetCellValue("Numero righe intestazione");

                headerCell = headerRow.CreateCell(colonna = colonna + 1, NPOI.SS.UserModel.CellType.String);
                headerCell.CellStyle = style;
                headerCell.SetCellValue("Split codice descrizione conto");

                headerCell = headerRow.CreateCell(colonna = colonna + 1, NPOI.SS.UserModel.CellType.String);
                headerCell.CellStyle = style;
                headerCell.SetCellValue("Inversione segno dare avere");

                return true;
            }
            catch (Exception ex)
            {
                _Registratore.Write(string.Format("ScriviRigaTitoliBilancio " + ex.ToString()));

                return false;
            }
        }
    }

}
