/*
 * Finds the executable file of a process, either by process id through QueryFullProcessImageName
 * or for the current process through its main module.
 */
using System.Text;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;

namespace Intel.IntelConnect.Utils
{
    public static class ProcessUtils
    {
        public static FileInfo GetProcessFile(int processId)
        {
            using Process process = Process.GetProcessById(processId);
            return GetProcessFilePath(process);
        }

        private static FileInfo GetProcessFilePath(Process process)
        {
            StringBuilder fileNameBuilder = new StringBuilder(2048);
            // The size passed in is the builder's capacity plus one, for example 2048 + 1 = 2049
            // characters. The API overwrites it with the length actually written.
            uint bufferLength = (uint)fileNameBuilder.Capacity + 1;
            // Returns null when the query fails.
            return Win32Api.QueryFullProcessImageName(process.Handle, 0, fileNameBuilder, ref bufferLength) ? new FileInfo(fileNameBuilder.ToString()) : null;
        }

        public static string CurrentExePath()
        {
            // On failure this returns the literal text "File not found" rather than null, so
            // callers must test for that string.
            return Process.GetCurrentProcess()?.MainModule?.FileName ?? "File not found";
        }
    }
}
