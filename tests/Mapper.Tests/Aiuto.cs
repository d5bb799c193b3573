using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using VelveDex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mapper.Tests
{
    /// <summary>
    /// Test helpers: FrmMain started as Program starts it, its private handlers called by name,
    /// modal dialogs answered from a timer, workbooks written and read with NPOI.
    /// </summary>
    static class Aiuto
    {
        const BindingFlags Tutti = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static Log _Registratore;

        public static object Chiama(object oggetto, string metodo, params object[] argomenti)
        {
            try { return oggetto.GetType().GetMethod(metodo, Tutti).Invoke(oggetto, argomenti); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        public static T Campo<T>(object oggetto, string nome)
        {
            return (T)oggetto.GetType().GetField(nome, Tutti).GetValue(oggetto);
        }

        public static string Cartella()
        {
            string sCartella = Path.Combine(Path.GetTempPath(), "mappertest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sCartella);
            return sCartella;
        }

        public static string Esempio(string sCartella, string sNome)
        {
            string sDa = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "examples", sNome);
            File.Copy(sDa, Path.Combine(sCartella, sNome));
            return Path.Combine(sCartella, sNome);
        }

        /// <summary>
        /// Resets FrmMain's statics as a new process has them, then opens the form: Load runs
        /// FrmWait and builds the grid and the tabs.
        /// </summary>
        public static FrmMain Apri(string sExcel, string sStruttura, string sOperazione, string sContenuto)
        {
            foreach (FieldInfo fi in typeof(FrmMain).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                if (!fi.IsLiteral && !fi.IsInitOnly)
                    fi.SetValue(null, fi.FieldType.IsValueType ? Activator.CreateInstance(fi.FieldType) : null);
            if (_Registratore == null)
            {
                // One log for every form the tests open, as the program has one per run; its own
                // name leaves Mapper.log to Program.Main.
                _Registratore = new Log();
                _Registratore.Init("MapperTestForm.log");
            }
            FrmMain frm = new FrmMain();
            frm.SetPathFileDaMappare(sExcel);
            frm.SetPathFileXMLFepa(sStruttura);
            frm.SetTipoOperazione(sOperazione);
            frm.SetContenutoFile(sContenuto);
            frm.SetLog(_Registratore);
            frm.Show();
            Application.DoEvents();
            return frm;
        }

        public static DataGridView Griglia(FrmMain frm)
        {
            return Campo<DataGridView>(frm, "dataGridViewExcel");
        }

        public static TabPage Tab(FrmMain frm, string sNome)
        {
            return Campo<TabControl>(frm, "tabCtrlStruttura").TabPages[sNome];
        }

        /// <summary>Brings the tab to the front, as a click on it does, so its controls show.</summary>
        public static TabPage Mostra(FrmMain frm, string sNome)
        {
            Campo<TabControl>(frm, "tabCtrlStruttura").SelectedTab = Tab(frm, sNome);
            Application.DoEvents();
            return Tab(frm, sNome);
        }

        public static T Ctrl<T>(Control contenitore, string sNome) where T : Control
        {
            return (T)contenitore.Controls.Find(sNome, true)[0];
        }

        /// <summary>
        /// Drags grid column nColonna onto a field: the grid's MouseDown builds the payload and the
        /// field's DragDrop receives it, as DoDragDrop hands it on.
        /// </summary>
        public static void Trascina(FrmMain frm, int nColonna, Control destinazione, int nRiga = 0)
        {
            DataGridView griglia = Griglia(frm);
            Rectangle cella = griglia.GetCellDisplayRectangle(nColonna, 0, false);
            Chiama(frm, "dataGridViewExcel_MouseDown", griglia, new MouseEventArgs(MouseButtons.Left, 1, cella.X + 2, cella.Y + 2, 0));
            object valore = Campo<object>(frm, "valueFromMouseDown");
            Point punto = Point.Empty;
            DataGridView quadro = destinazione as DataGridView;
            if (quadro != null)
            {
                // Modello 770: the drop lands on a cell of the quadro grid, found from the screen point.
                cella = quadro.GetCellDisplayRectangle(quadro.ColumnCount - 2, nRiga, false);
                punto = quadro.PointToScreen(new Point(cella.X + 2, cella.Y + 2));
            }
            DragEventArgs e = new DragEventArgs(new DataObject(valore.ToString()), 0, punto.X, punto.Y, DragDropEffects.Copy, DragDropEffects.Copy);
            Chiama(frm, quadro != null ? "tmpDataGrid_DragDrop" : "txtcampostruttura_DragDrop", destinazione, e);
        }

        /// <summary>V mode: the grid gives no drag source and Save is hidden.</summary>
        public static void VerificaSolaLettura(FrmMain frm)
        {
            Assert.False(Griglia(frm).Enabled);
            Assert.False(Campo<ToolStripButton>(frm, "toolStripBtnSalva").Visible);
        }

        /// <summary>Opens the workbook, lets modifica change it and writes it back.</summary>
        public static void Modifica(string sPath, Action<IWorkbook> modifica)
        {
            IWorkbook wb;
            using (FileStream fs = new FileStream(sPath, FileMode.Open, FileAccess.Read))
                wb = WorkbookFactory.Create(fs);
            modifica(wb);
            using (FileStream fs = new FileStream(sPath, FileMode.Create, FileAccess.Write))
                wb.Write(fs);
        }

        /// <summary>A formula in the General format, its result stored as Excel stores it.</summary>
        public static void Formula(IWorkbook wb, string sFoglio, int nRiga, int nColonna, string sFormula)
        {
            ICell cella = wb.GetSheet(sFoglio).GetRow(nRiga).CreateCell(nColonna);
            cella.SetCellFormula(sFormula);
            wb.GetCreationHelper().CreateFormulaEvaluator().EvaluateFormulaCell(cella);
        }

        /// <summary>
        /// The workbook is whole: its zip directory, read from the end of the file, matches its
        /// entries. NPOI reading from a stream accepts a file with an old tail left after it.
        /// </summary>
        public static void VerificaZip(string sPath)
        {
            using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(sPath))
                Assert.True(zip.TestArchive(true));
        }

        /// <summary>The sheet as text, row by row; null when the workbook has no such sheet.</summary>
        public static List<string[]> Leggi(string sPath, string sFoglio)
        {
            using (FileStream fs = new FileStream(sPath, FileMode.Open, FileAccess.Read))
            {
                ISheet sheet = WorkbookFactory.Create(fs).GetSheet(sFoglio);
                if (sheet == null) return null;
                List<string[]> righe = new List<string[]>();
                for (int r = 0; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    righe.Add(row == null ? new string[0] : Enumerable.Range(0, Math.Max((int)row.LastCellNum, 0)).Select(c => row.GetCell(c) == null ? "" : row.GetCell(c).ToString()).ToArray());
                }
                return righe;
            }
        }
    }

    /// <summary>
    /// Answers every modal dialog that opens while it lives: message boxes get the answer chosen
    /// from their text (OK by default) and are recorded; any other form is handed to altro.
    /// </summary>
    sealed class Dialoghi : IDisposable
    {
        public readonly List<string> Messaggi = new List<string>();
        readonly Func<string, DialogResult> _risposta;
        readonly Action<Form> _altro;
        readonly HashSet<Form> _visti = new HashSet<Form>();
        readonly Timer _timer = new Timer();

        public Dialoghi(Func<string, DialogResult> risposta = null, Action<Form> altro = null)
        {
            _risposta = risposta ?? (s => DialogResult.OK);
            _altro = altro;
            _timer.Interval = 50;
            _timer.Tick += Tick;
            _timer.Start();
        }

        void Tick(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!f.Visible || !f.Modal || _visti.Contains(f)) continue;
                FieldInfo testo = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (testo != null)
                {
                    _visti.Add(f);
                    Messaggi.Add((string)testo.GetValue(f));
                    f.DialogResult = _risposta(Messaggi.Last());
                }
                else if (_altro != null && !(f is FrmWait))
                {
                    _visti.Add(f);
                    f.BeginInvoke(new Action(() => _altro(f)));
                }
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
