using System;
using System.Runtime.InteropServices;

namespace VelveDex
{
    /// <summary>
    /// OSVERSIONINFOEX, filled by GetVersionEx. The DllImport in OSInfo uses the default ANSI
    /// character set, so szCSDVersion is 128 single-byte characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct OSVersionInfo
    {
        public uint dwOSVersionInfoSize;
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        public uint dwBuildNumber;
        public uint dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public ushort wServicePackMajor;
        public ushort wServicePackMinor;
        public ushort wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }
}
