using System.Diagnostics;
using System.Text.Json.Nodes;
using Xunit;

// The tests share the registry file's environment variable and the XtuService process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IntelConnect.Tests
{
    internal static class Repo
    {
        /// <summary>
        /// Walks up from the test binary folder to the first folder holding IntelConnect.sln. If no
        /// ancestor holds it, Directory.GetParent returns null at the root and the walk throws.
        /// </summary>
        private static readonly string Root = FindRoot(AppContext.BaseDirectory);

        // The configuration (Debug, Release) the tests were built in.
        public static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        public static string PluginFile => Path("Overclocking.Plugin/bin", Configuration, "net10.0/Overclocking.Plugin.dll");

        /// <summary>
        /// Parts may hold '/' themselves, as in "net10.0/Overclocking.Plugin.dll"; Path.Combine
        /// keeps them as they are.
        /// </summary>
        public static string Path(params string[] parts) => System.IO.Path.Combine([Root, .. parts]);

        private static string FindRoot(string directory) =>
            File.Exists(System.IO.Path.Combine(directory, "IntelConnect.sln")) ? directory : FindRoot(Directory.GetParent(directory).FullName);
    }

    /// <summary>
    /// A registry file of the test's own, in the form of the registry stand-in.
    /// </summary>
    internal static class TestRegistry
    {
        public const string EligibleProcessor = "Intel(R) Core(TM) Ultra 9 285K";
        private const string ProcessorKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private const string ParametersKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Intel Network Helper Service\Parameters";

        /// <summary>
        /// Writes a new registry file with the processor's name and the plug-in's parameters and points
        /// the registry of this process at it.
        /// </summary>
        public static string Create(string processorName = EligibleProcessor, params (string Name, int Value)[] parameters)
        {
            // A name given twice keeps its last value, since the indexer overwrites.
            var values = new JsonObject();
            foreach (var (name, value) in parameters)
                values[name] = value;
            return Write(new JsonObject
            {
                [ProcessorKey] = new JsonObject { ["ProcessorNameString"] = processorName },
                [ParametersKey] = values
            });
        }

        public static string Write(JsonObject keys)
        {
            // Each call creates a new empty file, so a test never reads values left by another
            // test.
            var file = System.IO.Path.GetTempFileName();
            File.WriteAllText(file, keys.ToJsonString());
            // Only this process's registry reads follow the variable; PluginHost passes the file
            // to the host explicitly.
            Environment.SetEnvironmentVariable("INTELCONNECT_REGISTRY_FILE", file);
            return file;
        }

        /// <summary>
        /// Null when the parameters key or the name is absent from the file.
        /// </summary>
        public static int? Parameter(string file, string name) => (int?)JsonNode.Parse(File.ReadAllText(file))[ParametersKey]?[name];
    }

    /// <summary>
    /// The XTU service stand-in, a process named XtuService.
    /// </summary>
    internal sealed class XtuService : IDisposable
    {
        private readonly Process _process = Process.Start(Repo.Path("stubs/XtuService"));

        public XtuService()
        {
            // Any process named XtuService satisfies this, not only the one just started. The test
            // fails if none appears within 5 seconds.
            Assert.True(SpinWait.SpinUntil(() => Process.GetProcessesByName("XtuService").Length > 0, 5000));
        }

        public void Dispose()
        {
            // Waiting for exit keeps a dying process from satisfying the name check in the next
            // test.
            _process.Kill();
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// examples/PluginHost running the plug-in: requests in, responses and events out.
    /// </summary>
    internal sealed class PluginHost : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _output = new();
        private readonly List<string> _log = new();

        public PluginHost(string registryFile)
        {
            // Stdin carries requests, stdout carries responses and events, and stderr is kept as
            // the log.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Repo.Path("examples/PluginHost/bin", Repo.Configuration, "net10.0/PluginHost.dll"));
            start.ArgumentList.Add(Repo.PluginFile);
            start.Environment["INTELCONNECT_REGISTRY_FILE"] = registryFile;
            _process = Process.Start(start);
            // Handlers are attached before reading begins so no line is missed.
            _process.OutputDataReceived += (_, line) => Add(_output, line.Data);
            _process.ErrorDataReceived += (_, line) => Add(_log, line.Data);
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>
        /// Sends a request and returns the response.
        /// </summary>
        public JsonNode Send(string executer, string request = "{}")
        {
            // One request per line: the executer name, a space, then the JSON body.
            _process.StandardInput.WriteLine($"{executer} {request}");
            // Only responses start with '{'; event and cancel lines start with a word, so they
            // stay queued for NextEvent and NextCancel.
            return JsonNode.Parse(NextOutput(line => line.StartsWith('{')));
        }

        public JsonNode RegisterEvent(string topic, bool register = true) =>
            Send("Overclocking.Plugin.RegisterEvent", $$"""{"Topics":["{{topic}}"],"Register":{{(register ? "true" : "false")}}}""");

        /// <summary>
        /// The next event of the topic.
        /// </summary>
        public JsonNode NextEvent(string topic, int timeoutMs = 20000) =>
            JsonNode.Parse(NextOutput(line => line.StartsWith($"event {topic} "), timeoutMs)[$"event {topic} ".Length..]);

        /// <summary>
        /// The next cancellation of the topic: "cancel topic code reason".
        /// </summary>
        public string NextCancel(string topic) => NextOutput(line => line.StartsWith($"cancel {topic} "));

        /// <summary>
        /// The first line printed that matches and is not taken yet.
        /// </summary>
        public string NextOutput(Func<string, bool> match, int timeoutMs = 20000) => Next(_output, match, timeoutMs);

        public string NextLog(Func<string, bool> match, int timeoutMs = 20000) => Next(_log, match, timeoutMs);

        /// <summary>
        /// Drops what the host has printed so far.
        /// </summary>
        public void Drain()
        {
            // Only the output is cleared; the log keeps its lines.
            lock (_output)
                _output.Clear();
        }

        /// <summary>
        /// Ends the input, so that the host stops the plug-in and exits.
        /// </summary>
        public void Stop()
        {
            // End of input is the host's signal to stop the plug-in; it gets 30 seconds to exit.
            _process.StandardInput.Close();
            Assert.True(_process.WaitForExit(30000));
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
        }

        private static void Add(List<string> lines, string line)
        {
            lock (lines)
            {
                if (line != null)
                    lines.Add(line);
                // Waiters are woken even for the null that ends a stream, so they recheck and can
                // time out.
                Monitor.PulseAll(lines);
            }
        }

        private static string Next(List<string> lines, Func<string, bool> match, int timeoutMs)
        {
            // The deadline is fixed once, so repeated wake-ups never extend the total wait.
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (lines)
            {
                while (true)
                {
                    // The first match is taken wherever it sits; earlier lines that don't match
                    // stay for other callers.
                    var index = lines.FindIndex(line => match(line));
                    if (index >= 0)
                    {
                        var line = lines[index];
                        lines.RemoveAt(index);
                        return line;
                    }
                    var left = deadline - DateTime.UtcNow;
                    // Wait releases the lock so Add can append; a false result means the time ran
                    // out.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(lines, left))
                        throw new TimeoutException("The host printed no line expected");
                }
            }
        }
    }
}
