// Stand-in for BepInEx (the plug-in loader): plug-in attributes, paths, the base plug-in, the .cfg file and the log.
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; } = DependencyGUID;
        public DependencyFlags Flags { get; } = Flags;
    }

    public static class Paths
    {
        /// <summary>
        /// This stub roots the config folder at the current working directory, whereas BepInEx
        /// derives it from its own root folder beside the game.
        /// </summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, $"{info.GUID}.cfg"), false);
        }

        public ManualLogSource Log { get; }

        public ConfigFile Config { get; }

        public abstract void Load();

        public virtual bool Unload() => false;
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase(string description)
    {
        public string Description { get; } = description;

        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T>(T value, string description) : ConfigEntryBase(description)
    {
        /// <summary>
        /// A plain property in this stub: setting it raises no SettingChanged event and does not
        /// save the file, whereas BepInEx's ConfigEntry does both by default.
        /// </summary>
        public T Value { get; set; } = value;

        public override object BoxedValue => Value;
    }

    /// <summary>
    /// A .cfg file of "[Section]" headers, "## description" lines and "Key = Value" lines. Entries
    /// read from the file but not bound are kept and written back on save.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), (string Value, string Description)> _stored = new();
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _bound = new();

        public ConfigFile(string path, bool saveOnInit)
        {
            _path = path;
            if (File.Exists(path))
            {
                string section = "", description = null;
                foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
                {
                    int equals = line.IndexOf('=');
                    if (line.StartsWith('[') && line.EndsWith(']'))
                        section = line[1..^1].Trim();
                    else if (line.StartsWith("## "))
                        description = line[3..];
                    else if (!line.StartsWith('#') && equals > 0)
                    {
                        _stored[(section, line[..equals].Trim())] = (line[(equals + 1)..].Trim(), description);
                        description = null;
                    }
                }
            }
            if (saveOnInit)
                Save();
        }

        /// <summary>
        /// Returns the entry already bound under that section and key, else a new one holding the
        /// file's value where it has one, else the default; the file is then written.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_bound.TryGetValue((section, key), out var bound))
                return (ConfigEntry<T>)bound;

            var entry = new ConfigEntry<T>(TryGetEntry(section, key, out ConfigEntry<T> stored) ? stored.Value : defaultValue, description);
            _bound[(section, key)] = entry;
            Save();
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = _bound.GetValueOrDefault((section, key)) as ConfigEntry<T>;
            if (entry != null || !_stored.TryGetValue((section, key), out var stored))
                return entry != null;
            try
            {
                entry = new ConfigEntry<T>((T)Convert.ChangeType(stored.Value, typeof(T), CultureInfo.InvariantCulture), stored.Description);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private void Save()
        {
            var entries = _stored.ToDictionary(s => s.Key, s => s.Value);
            foreach (var (name, entry) in _bound)
                entries[name] = (Format(entry.BoxedValue), entry.Description);

            var lines = new List<string>();
            foreach (var section in entries.GroupBy(e => e.Key.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var ((_, key), (value, description)) in section)
                {
                    lines.Add("");
                    if (description != null)
                        lines.Add($"## {description}");
                    lines.Add($"{key} = {value}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }

        private static string Format(object value) =>
            value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Prints straight to standard output; BepInEx's ManualLogSource instead hands each message to
    /// its log listeners, such as the console and the log file.
    /// </summary>
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}
