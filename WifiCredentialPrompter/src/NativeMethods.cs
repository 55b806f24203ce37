/*
 * Imports the Win32 SetWindowPos function and two of its flags. SetLastError lets
 * Marshal.GetLastWin32Error report why a false return failed.
 */
using System;
using System.Runtime.InteropServices;

namespace WifiCredentialPrompter
{
    internal static class NativeMethods
    {
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOZORDER = 0x0004
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
    }
}
