/*
 * Resolves the executable file behind a process. The process id is opened, and its handle is
 * queried for the full image path. The result comes back as a FileInfo, or null when the query
 * fails.
 */
using Intel.IntelConnect.Utils;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace Intel.IntelConnect.FenriTro
{
    public static class ProcessUtils
    {
        public static FileInfo GetProcessFile(int processId)
        {
            // The Process is disposed once the path is read; an unknown id makes GetProcessById
            // throw.
            using var process = Process.GetProcessById(processId);
            return GetProcessFilePath(process);
        }

        private static FileInfo GetProcessFilePath(Process process)
        {
            var buffer = new StringBuilder(2048);
            var size = (uint)(buffer.Capacity + 1);

            if (!Win32Api.QueryFullProcessImageName(process.Handle, 0, buffer, ref size))
            {
                return null;
            }
            return new FileInfo(buffer.ToString());
        }

        public static string CurrentExePath() => Process.GetCurrentProcess()?.MainModule?.FileName ?? "File not found";
    }
}
