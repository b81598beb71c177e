/*
 * Enables a named privilege on the current process token. It opens the token, looks up the
 * privilege's LUID and applies a one-entry privilege set with it enabled.
 * HasBackupAndRestorePrivileges runs this each time it is read and stops at the first privilege
 * that fails.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NorlaVex.Helper
{
    /// <summary>
    /// Raw volume reads need the backup and restore privileges of the process token.
    /// </summary>
    public static class Privileges
    {
        /// <summary>
        /// Windows values for TOKEN_ADJUST_PRIVILEGES, TOKEN_QUERY and SE_PRIVILEGE_ENABLED.
        /// </summary>
        private const uint TokenAdjustPrivileges = 0x20, TokenQuery = 0x8, SePrivilegeEnabled = 2;
        /// <summary>
        /// AdjustTokenPrivileges can return true even when the token does not hold the privilege;
        /// only this last-error code shows that case.
        /// </summary>
        private const int ErrorNotAllAssigned = 1300;

        /// <summary>
        /// Pack 4 matches the native TOKEN_PRIVILEGES with one entry: count at 0, LUID at 4,
        /// attributes at 12, 16 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivilege
        {
            public uint Count;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivilege newState, int length, IntPtr previous, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Enables SeBackupPrivilege and SeRestorePrivilege; true when the token holds both.
        /// </summary>
        public static bool HasBackupAndRestorePrivileges => Enable("SeBackupPrivilege") && Enable("SeRestorePrivilege");

        private static bool Enable(string privilege)
        {
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TokenAdjustPrivileges | TokenQuery, out var token))
                return false;
            try
            {
                var state = new TokenPrivilege { Count = 1, Attributes = SePrivilegeEnabled };
                if (!LookupPrivilegeValue(null, privilege, out state.Luid))
                    return false;
                // The previous state is not requested, so nothing turns the privilege off again.
                return AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero)
                       && Marshal.GetLastWin32Error() != ErrorNotAllAssigned;
            }
            finally
            {
                // Runs on every path after the token was opened, including the early false return.
                CloseHandle(token);
            }
        }
    }
}
