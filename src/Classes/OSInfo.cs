/*
 * Works out the Windows version once and caches it as an OSVersion value. Major versions below 5,
 * and versions 5.0 and 5.1, come from Environment.OSVersion alone. Every other version calls
 * GetVersionEx to get the product type, which splits workstation from server editions of 5.2, 6.0
 * and 6.1. A version with no match, a failed native call or an exception yields Unknown.
 */
using System;
using System.Runtime.InteropServices;

namespace MusicManager.Classes
{
    class OSInfo
    {
        /// <summary>
        /// Sequential layout, with the string marshalled inline as a 128-character buffer, mirrors
        /// the native struct, so Marshal.SizeOf gives the size the API expects in
        /// dwOSVersionInfoSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// No CharSet is given, so the ANSI form is bound, which matches the struct's default ANSI
        /// string marshalling.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        private const int VER_SUITE_SMALLBUSINESS = 1;
        private const int VER_SUITE_ENTERPRISE = 2;
        private const int VER_SUITE_TERMINAL = 16;
        private const int VER_SUITE_DATACENTER = 128;
        private const int VER_SUITE_SINGLEUSERTS = 256;
        private const int VER_SUITE_PERSONAL = 512;
        private const int VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Null until the first read; after that the result, Unknown included, is cached for the
        /// life of the process. No lock guards it, so two first reads on different threads may both
        /// compute it.
        /// </summary>
        private static OSVersion? Version = null;

        public static OSVersion pOSVersion
        {
            get
            {
                if (Version == null)
                    Version = GetOSVersion();

                return (OSVersion)Version;
            }
        }

        private static OSVersion GetOSVersion()
        {
            try
            {
                System.OperatingSystem osInfo = System.Environment.OSVersion;

                if (osInfo.Version.Major < 5)
                {
                    //Windows 95, Windows 98, Windows 98 Second Edition, Windows ME
                    return OSVersion.Windows_98_Or_Older;
                }
                else if (osInfo.Version.Major == 5 && osInfo.Version.Minor == 0)
                {
                    //Windows 2000
                    return OSVersion.Windows_2000;
                }
                else if (osInfo.Version.Major == 5 && osInfo.Version.Minor == 1)
                {
                    //Windows XP
                    return OSVersion.Windows_XP;
                }
                else
                {
                    //Distinguish between remaining OS versions

                    OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();

                    osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                    // A false return means the struct was not filled. Example: version 5.2 with
                    // product type 1 is XP x64, while 5.2 with any other type falls through to
                    // Unknown at the end.
                    if (!GetVersionEx(ref osVersionInfo))
                    {
                        return OSVersion.Unknown;
                    }
                    else if (osInfo.Version.Major == 5 && osInfo.Version.Minor == 2 && osVersionInfo.wProductType == VER_NT_WORKSTATION)
                    {
                        //Windows XP Professional x64 Edition
                        return OSVersion.Windows_XP_64;
                    }
                    else if (osInfo.Version.Major == 6 && osInfo.Version.Minor == 0)
                    {
                        if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                        {
                            //Windows Vista
                            return OSVersion.Windows_Vista;
                        }
                        else if (osVersionInfo.wProductType != VER_NT_WORKSTATION)
                        {
                            //Windows Server 2008
                            return OSVersion.Windows_Server_2008;
                        }
                    }
                    else if (osInfo.Version.Major == 6 && osInfo.Version.Minor == 1)
                    {
                        // Example: 6.1 with product type 1 returns Windows_7, and 6.1 with type 3
                        // returns Windows_Server_2008_R2.
                        if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                        {
                            //Windows 7
                            return OSVersion.Windows_7;
                        }
                        else if (osVersionInfo.wProductType != VER_NT_WORKSTATION)
                        {
                            //Windows Server 2008 R2
                            return OSVersion.Windows_Server_2008_R2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("9cc4360a-6272-4627-adc9-596d4db93780", ex);
            }

            // Reached for any version that no branch matches, such as 6.2, and after a logged
            // exception.
            return OSVersion.Unknown;
        }
    }
}
