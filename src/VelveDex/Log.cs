/*
 * Appends timestamped lines to a log file under a per-machine or per-user WSIOTEMP folder. Init
 * must be called first: it chooses the folder, deletes the file when it exceeds 10000 bytes and
 * opens it for appending. Write then flushes after each line, and Close releases the file.
 */
using System;
using System.IO;

namespace VelveDex
{
    public class Log
    {
        StreamWriter _fileLog;

        public void Init(string nomeFile)
        {
            string pathFileLog;
            string pathFile = "";

            pathFile = GetTempPath();

            try
            {
                if (!Directory.Exists(pathFile + @"\log"))
                {
                    Directory.CreateDirectory(pathFile + @"\log");
                }

                pathFileLog = pathFile + @"\log\" + nomeFile;
                Clear(pathFileLog);
                _fileLog = new StreamWriter(pathFileLog, true);
            }
            catch(Exception)
            {}

        }
        
        /// <summary>
        /// Failures are swallowed, including a call before Init or after a failed Init, so logging
        /// never interrupts the caller. Time fields are not zero-padded: 9:05:07.042 is written as
        /// 9:5.7.42, after an unpadded day/month/year.
        /// </summary>
        public void Write(string riga)
        {
            try
            {
                DateTime dtDataOra = DateTime.Now;
                string sData = dtDataOra.Day + "/" + dtDataOra.Month + "/" + dtDataOra.Year;
                string sOra = dtDataOra.Hour + ":" + dtDataOra.Minute + "." + dtDataOra.Second + "." + dtDataOra.Millisecond;
                _fileLog.WriteLine(sData + " " + sOra + "\t" + riga);
                _fileLog.Flush();
            }
            catch (Exception)
            {}
        }

        public void Close()
        {
            _fileLog.Close();
            _fileLog.Dispose();
        }

        /// <summary>
        /// Returns the drive root plus WSIOTEMP on Windows client editions, and adds the user name
        /// elsewhere, for example C:\WSIOTEMP\name on a server. The folder is created if possible,
        /// and the path is returned even when creation fails.
        /// </summary>
        private static string GetTempPath()
        {
            string path = string.Empty;

            // Mono on Linux has no system directory (an empty string, which GetPathRoot refuses):
            // there the temporary folder stands in for the system drive.
            String drive = Environment.SystemDirectory.Equals("") ? Path.GetTempPath() : Path.GetPathRoot(Environment.SystemDirectory);

            Boolean bVistaWin7Canonical = false;
            OperatingSystem osInfo = Environment.OSVersion;

            // The NT family uses Win32NT for Platform enum
            if (osInfo.Platform == PlatformID.Win32NT)
            {
                OSVersionInfo osvi = OSInfo.GetWinOS();

                // Solo versioni client (XP, Vista, 7, 8, 8.1, 10)
                if ((osvi.dwMajorVersion == 5 && osvi.dwMinorVersion == 1)
                    || ((osvi.dwMajorVersion == 6 && osvi.dwMinorVersion == 0) && osvi.wProductType == 1)
                    || ((osvi.dwMajorVersion == 6 && osvi.dwMinorVersion == 1) && osvi.wProductType == 1)
                    || ((osvi.dwMajorVersion == 6 && osvi.dwMinorVersion == 2) && osvi.wProductType == 1)
                    || ((osvi.dwMajorVersion == 6 && osvi.dwMinorVersion == 3) && osvi.wProductType == 1)
                    || ((osvi.dwMajorVersion == 10 && osvi.dwMinorVersion == 0) && osvi.wProductType == 1)
                    )
                {
                    bVistaWin7Canonical = true;
                }
            }

            try
            {
                if (bVistaWin7Canonical)
                {
                    path = drive + "WSIOTEMP";
                }
                else
                {
                    path = drive + "WSIOTEMP" + @"\" + Environment.UserName;
                }
            }
            catch
            {
                path = drive + "WSIOTEMP";
            }
            if (!System.IO.Directory.Exists(path))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                catch (Exception)
                { }
            }

            return path;
        }

        private void Clear(string pathFile)
        {
            try
            {
                System.IO.FileInfo flInfo = new System.IO.FileInfo(pathFile);
                // The log is kept across runs and is reset only at Init, once it has grown past
                // 10000 bytes.
                if (flInfo.Exists && flInfo.Length > 10000)
                {
                    System.IO.File.Delete(pathFile);
                }
            }
            catch (Exception)
            {
            }
        }
    }

}
