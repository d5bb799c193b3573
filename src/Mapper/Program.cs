/*
 * Starts the mapper from the command line: validates the arguments, checks that both files exist,
 * and hands them to the main form before running it.
 */
using System;
using System.Windows.Forms;

namespace Mapper
{
    /// <summary>
    /// Command line: excel path, tag file path, N (new), M (modify) or V (view), and optionally the file
    /// content kind, which defaults to "fattura". Returns -1 on bad arguments or missing files, 0
    /// after the form closes.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Punto di ingresso principale dell'applicazione.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The log goes to Mapper.log under the folder chosen by VelveDex.Log. Each argument is
            // recorded with its index before validation, so even rejected calls leave a trace.
            VelveDex.Log localRegistratore = new VelveDex.Log();
            localRegistratore.Init("Mapper.log");
            localRegistratore.Write("-------------- INIZIO LOG --------------");

            int i = 0;
            foreach (string parametri in args)
            {
                localRegistratore.Write("Parametro " + i++ + "  " + parametri);
            }

            if (args.Length < 3)
            {
                string messaggio;
                messaggio = "Formato Mapper.exe\n\t[Path file excel da mappare]\n\t[Path file tag XML fepa]\n\t[N|M]Nuovo oppure Modifica\n\n";

                MessageBox.Show(messaggio, "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                localRegistratore.Write("Errore parametri su riga di comando");
                localRegistratore.Close();
                return (-1);
            }

            // All arguments are lowercased, paths included, so an operation code of N reaches the
            // form as n. Windows paths still resolve because its file system ignores case.
            string sPathFileExcel = args[0].ToLower();
            string sPathFileTagXMLFepa = args[1].ToLower();
            string sTipoOperazione = args[2].ToLower();
            string sContenutoFile;
            if (args.Length >= 4)
            {
                sContenutoFile = args[3].ToLower();
            }
            else
            {
                sContenutoFile = "fattura";
            }

            // The form is configured through its setters before Application.Run, which blocks
            // until the window closes; only then does Main return 0.
            if (System.IO.File.Exists(sPathFileExcel) && System.IO.File.Exists(sPathFileTagXMLFepa))
            {
                FrmMain frmMain = new FrmMain();
                frmMain.SetPathFileDaMappare(sPathFileExcel);
                frmMain.SetPathFileXMLFepa(sPathFileTagXMLFepa);
                frmMain.SetTipoOperazione(sTipoOperazione);
                frmMain.SetContenutoFile(sContenutoFile);
                frmMain.SetLog(localRegistratore);

                Application.Run(frmMain);
            }
            else
            {
                localRegistratore.Write("Errore il file " + sPathFileExcel + " oppure il file " + sPathFileTagXMLFepa + " non e' presente.");
                localRegistratore.Close();
                return (-1);
            }
            return (0);
        }
    }
}
