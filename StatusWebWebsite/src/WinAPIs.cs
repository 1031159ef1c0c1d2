/*
 * Declares P/Invoke entry points for the Win32 LogonUser and CloseHandle functions, defining only
 * the network logon type (3) and the default provider (0).
 */
using System;
using System.Runtime.InteropServices;

namespace StatusWebWebsite
{
    // Windows API calls of the site.
    public static class WinAPIs
    {
        public enum LogonType
        {
            LOGON32_LOGON_NETWORK = 3,
        }

        public enum LogonProvider
        {
            LOGON32_PROVIDER_DEFAULT = 0,
        }

        /// <summary>
        /// With SetLastError set, a false result's cause can be read through
        /// Marshal.GetLastWin32Error. The token written to phToken must be released with
        /// CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            LogonType dwLogonType, LogonProvider dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);
    }
}
