/*
 * Kernel32 entry points for a process's full image path, the process id behind a handle, and the
 * client or server process id at either end of a named pipe.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Intel.IntelConnect.Utils
{
    public static class Win32Api
    {
        /// <summary>
        /// On input, lpdwSize is the buffer size in characters. On success, it is set to the number
        /// of characters written.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern bool QueryFullProcessImageName(
            [In] nint hProcess,
            [In] uint dwFlags,
            [Out] StringBuilder lpExeName,
            [In, Out] ref uint lpdwSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int GetProcessId(nint handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetNamedPipeClientProcessId(nint pipe, out int clientProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetNamedPipeServerProcessId(nint pipe, out int clientProcessId);
    }
}
