// Stand-in for the Windows registry (Microsoft.Win32.Registry), which .NET can't reach off Windows.
// HKEY_LOCAL_MACHINE is kept in a JSON file: an object of key paths, each an object of value names
// and values (a DWORD is a number, a string a string). The path comes from INTELCONNECT_REGISTRY_FILE,
// else ~/.local/share/IntelConnect/registry.json. Every call reads the file and every write is kept at once.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Microsoft.Win32
{
    internal enum RegistryValueKind
    {
        String = 1,
        DWord = 4
    }

    internal static class Registry
    {
        public static readonly RegistryKey LocalMachine = new RegistryKey("HKEY_LOCAL_MACHINE");
    }

    internal sealed class RegistryKey : IDisposable
    {
        private static readonly object FileLock = new object();
        private readonly string _name;

        internal RegistryKey(string name)
        {
            _name = name;
        }

        private static string FilePath =>
            Environment.GetEnvironmentVariable("INTELCONNECT_REGISTRY_FILE") is { Length: > 0 } path ? path
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IntelConnect", "registry.json");

        public RegistryKey? OpenSubKey(string name) => OpenSubKey(name, false);

        /// <summary>
        /// The writable argument is ignored in this stub, so a key opened read-only still accepts
        /// SetValue, unlike the Windows registry, where SetValue on a key opened without write
        /// access throws UnauthorizedAccessException.
        /// </summary>
        public RegistryKey? OpenSubKey(string name, bool writable)
        {
            var path = SubKeyPath(name);
            lock (FileLock)
            {
                return Load().Any(key => key.Key.Equals(path, StringComparison.OrdinalIgnoreCase)
                    || key.Key.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase)) ? new RegistryKey(path) : null;
            }
        }

        public RegistryKey CreateSubKey(string name)
        {
            var path = SubKeyPath(name);
            lock (FileLock)
            {
                var keys = Load();
                if (keys[path] is null)
                {
                    keys[path] = new JsonObject();
                    Save(keys);
                }
            }
            return new RegistryKey(path);
        }

        public object? GetValue(string name)
        {
            lock (FileLock)
            {
                var value = Load()[_name]?[name]?.AsValue();
                if (value is null)
                    return null;
                return value.GetValueKind() == JsonValueKind.Number ? value.GetValue<int>() : value.GetValue<string>();
            }
        }

        public string[] GetValueNames()
        {
            lock (FileLock)
            {
                return (Load()[_name] as JsonObject)?.Select(value => value.Key).ToArray() ?? [];
            }
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            lock (FileLock)
            {
                var keys = Load();
                var values = keys[_name] as JsonObject ?? new JsonObject();
                values[name] = valueKind == RegistryValueKind.DWord ? JsonValue.Create(Convert.ToInt32(value)) : JsonValue.Create(value.ToString());
                keys[_name] = values;
                Save(keys);
            }
        }

        /// <summary>
        /// This does nothing in this stub, unlike the Windows registry, where Dispose closes the
        /// key's handle.
        /// </summary>
        public void Dispose()
        {
        }

        private string SubKeyPath(string name) => _name + "\\" + name.Trim('\\');

        private static JsonObject Load()
        {
            var options = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
            return File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath), options) as JsonObject ?? new JsonObject(options) : new JsonObject(options);
        }

        private static void Save(JsonObject keys)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath))!);
            File.WriteAllText(FilePath, keys.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
