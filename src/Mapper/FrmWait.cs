using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using VelveDex;

namespace Mapper
{
    /// <summary>
    /// Modal wait window: once shown it opens the workbook to map into FrmMain._wb and, when a
    /// second name is given (modello770), that workbook into FrmMain._wbModello770, then closes
    /// itself. A workbook that cannot be opened is only logged and leaves its field null.
    /// </summary>
    public class FrmWait : Form
    {
        private string _sNomeFileExcel;
        private string _sNomeFileExcelModello770;
        private Log _Registratore;

        public FrmWait()
        {
            Label lblAttesa = new Label();
            lblAttesa.Text = "Caricamento in corso...";
            lblAttesa.TextAlign = ContentAlignment.MiddleCenter;
            lblAttesa.Dock = DockStyle.Fill;
            Controls.Add(lblAttesa);
            ClientSize = new Size(300, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Mapper";
            Shown += new EventHandler(FrmWait_Shown);
        }

        public void SetNomeFileExcel(string sNomeFileExcel)
        {
            _sNomeFileExcel = sNomeFileExcel;
        }

        public void SetNomeFileExcelModello770(string sNomeFileExcelModello770)
        {
            _sNomeFileExcelModello770 = sNomeFileExcelModello770;
        }

        public void SetLog(Log registratore)
        {
            _Registratore = registratore;
        }

        private void FrmWait_Shown(object sender, EventArgs e)
        {
            Application.DoEvents();
            FrmMain._wb = ApriWorkbook(_sNomeFileExcel);
            if (!_sNomeFileExcelModello770.Equals(""))
            {
                FrmMain._wbModello770 = ApriWorkbook(_sNomeFileExcelModello770);
            }
            Close();
        }

        /// <summary>
        /// Reads the whole file into memory (.xls or .xlsx, told apart by content), so the file is
        /// not kept open and can be replaced when the mapping is saved.
        /// </summary>
        private IWorkbook ApriWorkbook(string sNomeFile)
        {
            try
            {
                _Registratore.Write("FrmWait apro il file " + sNomeFile);
                using (FileStream fs = new FileStream(sNomeFile, FileMode.Open, FileAccess.Read))
                {
                    return WorkbookFactory.Create(fs);
                }
            }
            catch (Exception ex)
            {
                _Registratore.Write("FrmWait " + ex.ToString());
                return null;
            }
        }
    }
}
