/*
 * Loads worksheets from NPOI workbooks into DataTables of strings, lists a workbook's "quadro "
 * sheets, and writes a settings table into a rebuilt "Rules" sheet. The two readers apply the same
 * cell conversion: dates become text, plain numbers are rounded to two decimals, formulas
 * contribute their cached result, and other cell types stay empty. PreparaDatiDaSalvareModello770
 * builds the one-row table whose eight columns match the header that
 * ScriviFoglioParametriModello770 writes. LeggiFoglioExcelModello770 and
 * PreparaDatiDaSalvareModello770 share state through static FrmMain fields. SetLog must run first,
 * because every catch block writes to the logger it stores.
 */
using VelveDex;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;

namespace Mapper
{
    /// <summary>
    /// Stateless static helpers: the only shared data is the logger field and the FrmMain statics
    /// read and written by the methods.
    /// </summary>
    class Modello770
    {
        #region Variabili Private

        /// <summary>
        /// Caps LeggiFoglioExcelModello770 at sheet rows 0 to 34, both when measuring the column
        /// count and when copying rows; later rows are not read.
        /// </summary>
        private const int NUMERO_MAX_RIGHE_DA_CARICARE = 35;
        /// <summary>
        /// Used by every catch block; it stays null until SetLog is called, so a failure before
        /// then throws from inside the catch instead of being logged.
        /// </summary>
        private static Log _Registratore;

        #endregion

        #region Funzioni Publiche

        /// <summary>
        /// Must be called before any other method so that exceptions can be logged rather than
        /// escaping from the catch blocks.
        /// </summary>
        public static void SetLog(Log registratore)
        {
            _Registratore = registratore;
        }

        /// <summary>
        /// LeggiFoglioExcelModello770
        /// </summary>
        /// <param name="sPathFileExcel"></param>
        /// <param name="sNomeFoglio"></param>
        /// <param name="wb"></param>
        /// <param name="sTipoOperazione"></param>
        /// <returns></returns>
        public static DataTable LeggiFoglioExcelModello770(string sPathFileExcel, string sNomeFoglio, IWorkbook wb, string sTipoOperazione)
        {
            // Reads at most the first 35 rows of the named sheet into a table with one string
            // column per sheet column, so DataTable row n matches sheet row n.
            ISheet sheet = null;
            IRow row = null;
            int numeroColonneMAX = 0, numeroRigheIntestazione = 0, i, j;
            int iNum, jNum, totRig;
            ICell cell = null;
            DataTable dt = null;
            DataRow dRow;
            try
            {
                // Any exception raised from here on, including one from a null sheet or a null
                // sTipoOperazione, is logged and makes the method return null.
                sheet = wb.GetSheet(sNomeFoglio);
                totRig = sheet.PhysicalNumberOfRows;
                //calcolo il numero massimo di colonne della sheet tenendo conto delle righe di intestazione
                for (i = 0; i < NUMERO_MAX_RIGHE_DA_CARICARE; i++)
                {
                    row = sheet.GetRow(i);
                    if (row != null)
                    {
                        // LastCellNum is one past the last cell index, so the widest of the first
                        // 35 rows sets the column count; e.g. a row ending at column E gives 5.
                        if (row.LastCellNum > numeroColonneMAX) //cerco il numero di colonne del foglio da processare
                        {
                            numeroColonneMAX = row.LastCellNum;
                        }
                        if (numeroRigheIntestazione == 0)
                        {
                            for (j = 0; j < row.LastCellNum; j++)
                            {
                                cell = row.GetCell(j);
                                if (cell != null)
                                {
                                    if (cell.CellType == CellType.String)
                                    {
                                        string st = cell.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                // With "N" in either case, the header row count is published in a FrmMain static,
                // where PreparaDatiDaSalvareModello770 later reads it.
                if (sTipoOperazione.ToUpper().Equals("N"))
                    FrmMain._nNumeroRigheIntestazione = numeroRigheIntestazione;
                //inizializzo la Datatable di ritorno
                dt = new DataTable();
                dt.TableName = sheet.SheetName;
                // Columns are named like spreadsheet letters: 0 to 25 give A to Z, then 26 gives
                // (26/26-1, 26%26) = "AA", 27 gives "AB" and 52 gives "BA".
                for (i = 0; i < numeroColonneMAX; i++)
                {
                    if (i < 26)
                        dt.Columns.Add($"{Convert.ToChar(((int)'A') + i)}");
                    else
                        dt.Columns.Add($"{Convert.ToChar(((int)'A') + (i / 26) - 1)}{Convert.ToChar(((int)'A') + (i % 26))}");
                }
                dRow = dt.NewRow();
                // A DataRow is added even for a missing sheet row, leaving its fields DBNull, so
                // row positions stay aligned with the sheet.
                for (iNum = 0; iNum < NUMERO_MAX_RIGHE_DA_CARICARE; iNum++)
                {
                    row = sheet.GetRow(iNum);
                    dRow = dt.NewRow();
                    if (row != null)
                    {
                        //copia da excel in DataTable
                        for (jNum = 0; jNum < numeroColonneMAX; jNum++)
                        {
                            cell = row.GetCell(jNum);
                            if (cell != null)
                            {
                                // Only numeric, string and formula cells are copied; boolean,
                                // blank and error cells leave their field DBNull.
                                if (cell.CellType == CellType.Numeric)
                                {
                                    if (DateUtil.IsCellDateFormatted(cell))
                                    {
                                        DateTime date = cell.DateCellValue;
                                        // In a .NET custom format "/" is the current culture's
                                        // date separator, so the text follows the machine culture
                                        // rather than always using a slash.
                                        dRow[jNum] = date.ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        double d = cell.NumericCellValue;
                                        // Away-from-zero rounding sends midpoints up in magnitude:
                                        // 1.125 becomes 1.13 and -1.125 becomes -1.13. ToString
                                        // then uses the current culture's decimal separator.
                                        d = Math.Round(d, 2, MidpointRounding.AwayFromZero);
                                        if (d < 0)
                                        {
                                            dRow[jNum] = d.ToString();
                                        }
                                        else
                                        {
                                            dRow[jNum] = d.ToString();
                                        }
                                    }
                                }
                                else if (cell.CellType == CellType.String)
                                {
                                    // Text cells are copied as their string content.
                                    dRow[jNum] = cell.ToString();
                                }
                                else if (cell.CellType == CellType.Formula)
                                {
                                    // The formula is not recalculated: the value last cached in
                                    // the file is used, so a stale cache gives stale data.
                                    switch (cell.CachedFormulaResultType)
                                    {
                                        case CellType.Numeric:
                                            if (DateUtil.IsCellDateFormatted(cell))
                                            {
                                                DateTime date = cell.DateCellValue;
                                                dRow[jNum] = date.ToString("dd/MM/yyyy");
                                            }
                                            else
                                            {
                                                double d = cell.NumericCellValue;
                                                ICellStyle style = cell.CellStyle;
                                                // Math.Round accepts only 0 to 15 digits and throws
                                                // outside that range, so the DataFormat index is
                                                // used as a digit count only inside those bounds.
                                                // For example, index 2 rounds 3.14159 to 3.14;
                                                // General (index 0) is not rounded. This Math.Round
                                                // overload rounds half to even, unlike the plain
                                                // numeric branch above, so 2.25 with index 1 becomes 2.2.
                                                if (style.DataFormat > 0 && style.DataFormat <= 15)
                                                {
                                                    d = Math.Round(d, style.DataFormat);
                                                }
                                                dRow[jNum] = d.ToString();
                                            }

                                            break;
                                        case CellType.String:
                                            dRow[jNum] = cell.StringCellValue;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    // Row index is preserved because the row is added whether or not the sheet row
                    // existed.
                    dt.Rows.Add(dRow);
                }
            }
            catch (Exception expt)
            {
                // Failure is signalled only by the null return, so callers must check it.
                _Registratore.Write(string.Format("LeggiFoglioExcelModello770 " + expt.ToString()));
                dt = null;
            }
            return dt;
        }

        /// <summary>
        /// LeggiFileMappingModello770
        /// </summary>
        /// <param name="wbModello770"></param>
        /// <returns></returns>
        public static DataTable LeggiFileMappingModello770(IWorkbook wbModello770)
        {
            // Collects, in workbook order, the name of each sheet whose lowercased name contains
            // "quadro " (with the space), one name per row of column TabStruttura.
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("TabStruttura");
                int i = 0;
                DataRow dr = null;
                for (i = 0; i < wbModello770.NumberOfSheets; i++)
                {
                    // The match is case-insensitive and may be anywhere in the name, so "Quadro
                    // ST" and "Elenco quadro A" both qualify; a workbook with none gives an empty
                    // table, not null.
                    if (wbModello770.GetSheetName(i).ToLower().Contains("quadro "))
                    {
                        dr = dt.NewRow();
                        dr["TabStruttura"] = wbModello770.GetSheetName(i);
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }

            catch (Exception expt)
            {
                // On any exception the error is logged and null is returned instead of a partial
                // table.
                _Registratore.Write(string.Format("LeggiFileMappingModello770 " + expt.ToString()));
                return null;
            }
        }

        /// <summary>
        /// AssegnaDataSource
        /// </summary>
        /// <param name="wbModello770"></param>
        /// <param name="sNomeFoglio"></param>
        /// <param name="sTipoOperazione"></param>
        /// <returns></returns>
        public static DataTable AssegnaDataSource(IWorkbook wbModello770, string sNomeFoglio, string sTipoOperazione)
        {
            // Unlike LeggiFoglioExcelModello770, reads every row up to the last one but takes the
            // column count only from row 0, so cells to the right of the header row's width are
            // not copied.
            ISheet sheet = null;
            IRow row = null;
            int numeroColonneMAX = 0, i;
            int iNum, jNum, totRig, nColonneAggiunte = 0;
            ICell cell = null;
            DataTable dt = null;
            DataRow dRow;
            try
            {
                sheet = wbModello770.GetSheet(sNomeFoglio);
                // The loop below reads indexes 0 to totRig - 1, up to the last row, so blank rows
                // in between do not cut off the rows after them.
                totRig = sheet.LastRowNum + 1;
                // If row 0 is missing, numeroColonneMAX stays 0 and the table gets no sheet
                // columns (only the two extra ones for "N").
                row = sheet.GetRow(0);
                if (row != null)
                {
                    if (row.LastCellNum > numeroColonneMAX) //cerco il numero di colonne del foglio da processare
                    {
                        numeroColonneMAX = row.LastCellNum;
                    }
                }
                //inizializzo la Datatable di ritorno
                dt = new DataTable();
                dt.TableName = sheet.SheetName;
                nColonneAggiunte = 0;
                // For operation "N" two extra columns are appended; e.g. a header row ending at E
                // (LastCellNum 5) gives columns A to G.
                if (sTipoOperazione.ToUpper().Equals("N"))
                    nColonneAggiunte = 2;
                for (i = 0; i < numeroColonneMAX + nColonneAggiunte; i++)
                {
                    if (i < 26)
                        dt.Columns.Add($"{Convert.ToChar(((int)'A') + i)}");
                    else
                        dt.Columns.Add($"{Convert.ToChar(((int)'A') + (i / 26) - 1)}{Convert.ToChar(((int)'A') + (i % 26))}");
                }
                dRow = dt.NewRow();
                // Missing rows still produce an empty DataRow so that table rows stay aligned with
                // sheet rows.
                for (iNum = 0; iNum < totRig; iNum++)
                {
                    row = sheet.GetRow(iNum);
                    dRow = dt.NewRow();
                    if (row != null)
                    {
                        //copia da excel in DataTable
                        for (jNum = 0; jNum < numeroColonneMAX + nColonneAggiunte; jNum++)
                        {
                            //cerco la riga di intestazione
                            if ((iNum == 0) && (jNum == numeroColonneMAX) && (nColonneAggiunte != 0))
                            {
                                // Marks the first added column of the header row. Because row 0's
                                // LastCellNum equals numeroColonneMAX, GetCell at that index
                                // returns null for row 0 and the label is not overwritten.
                                dRow[jNum] = "MAPPATURA";
                            }
                            // For rows other than 0, cells that sit in the two added columns are
                            // copied too.
                            cell = row.GetCell(jNum);
                            if (cell != null)
                            {
                                if (cell.CellType == CellType.Numeric)
                                {
                                    if (DateUtil.IsCellDateFormatted(cell))
                                    {
                                        DateTime date = cell.DateCellValue;
                                        dRow[jNum] = date.ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        double d = cell.NumericCellValue;
                                        // Same two-decimal, away-from-zero rounding as in
                                        // LeggiFoglioExcelModello770, with culture-dependent
                                        // decimal separator.
                                        d = Math.Round(d, 2, MidpointRounding.AwayFromZero);
                                        if (d < 0)
                                        {
                                            dRow[jNum] = d.ToString();
                                        }
                                        else
                                        {
                                            dRow[jNum] = d.ToString();
                                        }
                                    }
                                }
                                else if (cell.CellType == CellType.String)
                                {
                                    dRow[jNum] = cell.ToString();
                                }
                                else if (cell.CellType == CellType.Formula)
                                {
                                    // Formula cells give their cached value; boolean and error
                                    // results leave the field empty.
                                    switch (cell.CachedFormulaResultType)
                                    {
                                        case CellType.Numeric:
                                            if (DateUtil.IsCellDateFormatted(cell))
                                            {
                                                DateTime date = cell.DateCellValue;
                                                dRow[jNum] = date.ToString("dd/MM/yyyy");
                                            }
                                            else
                                            {
                                                double d = cell.NumericCellValue;
                                                ICellStyle style = cell.CellStyle;
                                                // Same DataFormat-based rounding, with the same
                                                // bounds, as the formula branch of
                                                // LeggiFoglioExcelModello770.
                                                if (style.DataFormat > 0 && style.DataFormat <= 15)
                                                {
                                                    d = Math.Round(d, style.DataFormat);
                                                }
                                                dRow[jNum] = d.ToString();
                                            }

                                            break;
                                        case CellType.String:
                                            dRow[jNum] = cell.StringCellValue;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    // Every row index from 0 to LastRowNum yields one table row.
                    dt.Rows.Add(dRow);
                }
            }
            catch (Exception expt)
            {
                // A null return signals failure; the details are only in the log.
                _Registratore.Write(string.Format("AssegnaDataSource " + expt.ToString()));
                dt = null;
            }
            return dt;
        }

        /// <summary>
        /// ScriviFoglioParametriModello770
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="wb"></param>
        /// <returns></returns>
        public static bool ScriviFoglioParametriModello770(DataTable dt, IWorkbook wb)
        {
            // Replaces any existing "Rules" sheet with a fresh one holding a header row and one
            // coloured row per DataTable row, returning false if any step throws.
            ISheet sheet = null;
            IFont fontOra;
            ICellStyle styleOra, styleHeader, styleGreen, styleYellow, styleBlue;
            int iRiga = 0, j;
            IRow r;
            ICell cell;
            try
            {
                // An existing "Rules" sheet is removed first so that the new sheet starts empty
                // and its name stays unique.
                sheet = wb.GetSheet("Rules");
                if (sheet != null)
                {
                    wb.RemoveSheetAt(wb.GetSheetIndex(sheet));
                    Thread.Sleep(200);
                }
                wb.CreateSheet("Rules");
                sheet = wb.GetSheet("Rules");
                // Row 0 gets the eight titles; data rows start at 1 because iRiga is incremented
                // before each CreateRow.
                ScriviRigaTitoliModello770(wb, sheet);
                fontOra = wb.CreateFont();
                fontOra.FontHeightInPoints = 11;
                fontOra.FontName = "Arial";
                styleOra = wb.CreateCellStyle();
                styleOra.FillForegroundColor = IndexedColors.LightOrange.Index;
                styleOra.FillPattern = FillPattern.SolidForeground;
                styleOra.SetFont(fontOra);
                styleGreen = wb.CreateCellStyle();
                styleGreen.FillForegroundColor = IndexedColors.LightGreen.Index;
                styleGreen.FillPattern = FillPattern.SolidForeground;
                styleGreen.SetFont(fontOra);
                styleYellow = wb.CreateCellStyle();
                styleYellow.FillForegroundColor = IndexedColors.LightYellow.Index;
                styleYellow.FillPattern = FillPattern.SolidForeground;
                styleYellow.SetFont(fontOra);
                styleBlue = wb.CreateCellStyle();
                styleBlue.FillForegroundColor = IndexedColors.LightBlue.Index;
                styleBlue.FillPattern = FillPattern.SolidForeground;
                styleBlue.SetFont(fontOra);
                styleHeader = wb.CreateCellStyle();
                styleHeader.Alignment = HorizontalAlignment.Center;
                
                // Every value is written as text, DBNull included, which becomes an empty string
                // through ToString.
                foreach (DataRow row in dt.Rows)
                {
                    j = 0;
                    iRiga++;
                    r = sheet.CreateRow(iRiga);
                    foreach (Object obj in row.ItemArray)
                    {
                        cell = r.CreateCell(j++, CellType.String);
                        string value = obj.ToString();
                        // The colour of a whole row depends on its first value: "-1" orange, "-2"
                        // yellow, "-3" blue, anything else green.
                        if (row.ItemArray[0].ToString().CompareTo("-1") == 0)
                            cell.CellStyle = styleOra;
                        else if (row.ItemArray[0].ToString().CompareTo("-2") == 0)
                            cell.CellStyle = styleYellow;
                        else if (row.ItemArray[0].ToString().CompareTo("-3") == 0)
                            cell.CellStyle = styleBlue;
                        else
                            cell.CellStyle = styleGreen;
                        cell.SetCellValue(value);
                    }
                }
                ICellStyle styleEditable = wb.CreateCellStyle();
                styleEditable.FillForegroundColor = IndexedColors.SkyBlue.Index;
                styleEditable.FillPattern = FillPattern.SolidForeground;
                styleEditable.SetFont(fontOra);
                //aree editabili
                r = sheet.GetRow(1);
                // Columns 4 to 7 of the first data row, under the titles from "Presenza
                // intestazione" to "Inversione segno dare avere", are shaded as editable. This
                // needs row 1 with at least eight cells: an empty table or a shorter row throws,
                // and the method returns false.
                for (int n = 4; n < 8; n++)
                {
                    cell = r.GetCell(n);
                    cell.CellStyle = styleEditable;
                }
                //autosize columns
                r = sheet.GetRow(0);
                // Autosizing walks the header row's cells, so only columns that have a title are
                // resized.
                List<ICell> cells = r.Cells;
                foreach (ICell c in cells)
                {
                    sheet.AutoSizeColumn(c.ColumnIndex);
                }
                Thread.Sleep(200);
                return true;
            }
            catch (Exception expt)
            {
                // The log label differs from the method name, so search the log for
                // "ScriviFoglioRegole".
                _Registratore.Write(string.Format("ScriviFoglioRegole " + expt.ToString()));
                return false;
            }
        }

        /// <summary>
        /// PreparaDatiDaSalvareModello770
        /// </summary>
        /// <param name="tabCtrlStruttura"></param>
        /// <returns></returns>
        public static DataTable PreparaDatiDaSalvareModello770(TabControl tabCtrlStruttura)
        {
            // Builds a one-row table in the column order of the "Rules" header, filled from
            // FrmMain statics and from controls of the tab page named "parametri".
            DataTable dt;
            DataRow dr;
            try
            {
                _Registratore.Write("Entro in PreparaDatiDaSalvareModello770");
                dt = new DataTable();
                dt.Columns.Add("NumeroColonna");
                dt.Columns.Add("IntestazioneColonna");
                dt.Columns.Add("TagXMLFepa");
                dt.Columns.Add("NomeFoglio");
                dt.Columns.Add("PresenzaIntestazione");
                dt.Columns.Add("NumRigheIntestazione");
                dt.Columns.Add("Splitcodicedescrizioneconto");
                dt.Columns.Add("InversioneSegnoDareAvere");
                // Changing the type is allowed here only because the table has no rows yet;
                // NumeroColonna stays DBNull in the single row.
                dt.Columns[0].DataType = typeof(int);
                dr = null;
                //solo una riga per l'array della Struttura
                dr = dt.NewRow();
                // Both values start from FrmMain statics; NomeFoglio may be replaced below by the
                // matching combo box.
                dr["NumRigheIntestazione"] = FrmMain._nNumeroRigheIntestazione;
                dr["NomeFoglio"] = FrmMain._sNomeFoglioDatiModello770;
                foreach (TabPage t in tabCtrlStruttura.TabPages)
                {
                    _Registratore.Write("\t esamino il tab " + t.Name.ToString());
                    // The tab name is compared case-insensitively, and only its direct child
                    // controls are examined, so controls nested in panels are not found.
                    if (t.Name.ToString().ToLower().CompareTo("parametri") == 0)
                    {
                        foreach (Control control in t.Controls)
                        {
                            if (control is CheckBox)
                            {
                                _Registratore.Write($"\t\t esamino il Checkbox " + control.Name.ToString());
                                string text = ((CheckBox)control).Text;
                                // The check box is recognised by its Tag, compared
                                // case-insensitively, not by its name; without it
                                // PresenzaIntestazione stays DBNull.
                                if (((CheckBox)control).Tag != null)
                                {
                                    string tag = ((CheckBox)control).Tag.ToString();
                                    if (tag.ToLower().CompareTo("presenza intestazione") == 0)
                                    {
                                        if (((CheckBox)control).Checked)
                                            dr["PresenzaIntestazione"] = "Si";
                                        else
                                            dr["PresenzaIntestazione"] = "No";
                                    }
                                }
                            }
                            if ((control is ComboBox) && (((ComboBox)control).Tag != null))
                            {
                                string tag = ((ComboBox)control).Tag.ToString();
                                // A combo box tagged "selezione foglio dati bilancio" overrides
                                // the sheet name with its current text.
                                if (tag.ToLower().CompareTo("selezione foglio dati bilancio") == 0)
                                {
                                    if (dr == null)
                                        dr = dt.NewRow();
                                    dr["NomeFoglio"] = ((ComboBox)control).Text.ToString();
                                }
                            }
                        }
                    }
                }
                // Exactly one row is added, even when no matching tab or control was found.
                dt.Rows.Add(dr);
                dr = null;
                _Registratore.Write("Esco da PreparaDatiDaSalvareModello770");
                return dt;
            }

            catch (Exception expt)
            {
                _Registratore.Write(string.Format("PreparaDatiDaSalvareModello770 " + expt.ToString()));
                return null;
            }
        }
        #endregion

        #region Funzioni Private

        /// <summary>
        /// Writes the eight red, centred Arial 13 titles into a new row 0, in the column order
        /// PreparaDatiDaSalvareModello770 uses, and returns false if any step throws.
        /// </summary>
        private static Boolean ScriviRigaTitoliModello770(IWorkbook wb, ISheet sheet)
        {
            try
            {
                int j = 0;
                IRow header;
                ICell cell;

                // CreateRow(0) on an existing row 0 would replace it, so this is meant for the
                // freshly created sheet.
                header = sheet.CreateRow(0);
                var CellStyle = wb.CreateCellStyle();
                var font = wb.CreateFont();
                font.Color = IndexedColors.Red.Index;
                font.FontHeightInPoints = 13;
                font.FontName = "Arial";
                CellStyle.SetFont(font);
                CellStyle.Alignment = HorizontalAlignment.Center;

                // j is pre-incremented before every later cell, so the titles fill columns 0 to 7
                // in order.
                cell = header.CreateCell(j, CellType.String);
                cell.CellStyle = CellStyle;
                cell.SetCellValue("Colonna");
                cell = header.CreateCell(++j, CellType.String);
                cell.CellStyle = CellStyle;
                cell.SetCellValue("Intestazione Colonna");
                cell = header.CreateCell(++j, CellType.String);
                cell.CellStyle = CellStyle;
                cell.SetCellValue("Tag");
                cell = header.CreateCell(++j, CellType.String);
                cell.CellStyle = CellStyle;
                cell.SetCellValue("Nome foglio");
                cell = header.CreateCell(++j, CellType.String);
                cell.CellStyle = CellStyle;
                cell.SetCellValue("Presenza intestazione");
                cell = header.CreateCell(++j, CellType.String);
                cell.CellStyle = CellStyle;
                cell.SetCellValue("Numero righe intestazione");
                cell = header.CreateCell(++j, CellType.String);
                cell.CellStyle = CellStyle;
                cell.SetCellValue("Split codice descrizione conto");
                cell = header.CreateCell(++j, CellType.String);
                cell.CellStyle = CellStyle;
                cell.SetCellValue("Inversione segno dare avere");
                return true;
            }
            catch (Exception expt)
            {
                // On any exception the error is logged and false is returned.
                _Registratore.Write(string.Format("ScriviRigaTitoliModello770 " + expt.ToString()));
                return false;
            }
        }

        #endregion
    }
}
