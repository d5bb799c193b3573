/*
 * Wraps kernel32's GetVersionEx to read the running Windows version, throwing when the call fails.
 */
using System;
using System.Runtime.InteropServices;

namespace VelveDex
{
    /*
    *   See MSDN for a list of Windows Server 2003, Windows XP, 
    *   and Windows 2000 Version Numbers
    *   http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/osversioninfo_str.asp
    */
    public static class OSInfo
    {
        [DllImport("kernel32")]
        private static extern bool GetVersionEx(ref OSVersionInfo osvi);

        public static OSVersionInfo GetWinOS()
        {
            OSVersionInfo osvi = new OSVersionInfo();
            // The API requires the size field to be set to the structure's size before the call,
            // and uses it to tell which structure layout was passed.
            osvi.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osvi);

            if (GetVersionEx(ref osvi))
            {
                return osvi;
            }
            else
            {
                throw new Exception("GetVersionEx returned false");
            }
        }
    }
}
