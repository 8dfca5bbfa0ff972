// Stand-in for the BepInEx 5 mod loader's plugin base (BepInEx.dll): BaseUnityPlugin with its
// Config and Logger, a file-backed ConfigFile in the loader's "[Section]" / "Key = Value" layout,
// and a ManualLogSource that prints. Paths.ConfigPath is the host's setting of the config folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    /// <summary>
    /// The config file is named after the plugin's GUID and the log source after its name, both
    /// read from its BepInPlugin attribute.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private readonly string _id;
        private T _value;

        internal ConfigEntry(ConfigFile file, string id, T value)
        {
            _file = file;
            _id = id;
            _value = value;
        }

        /// <summary>
        /// Setting a new value saves the file.
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                {
                    return;
                }

                _value = value;
                _file.Store(_id, Serialized);
            }
        }

        internal string Serialized => _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Keys are kept as "section\nkey". Keys read from the file but not bound yet are written
    /// back too, so that binding one setting never drops a saved value of another.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values;
        private readonly Dictionary<string, string> _descriptions = new Dictionary<string, string>();

        public ConfigFile(string configPath)
        {
            _path = configPath;
            _values = ReadSaved();
        }

        /// <summary>
        /// A value saved in the file wins over the default when it reads as a T; the file is then
        /// written with the new key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string id = section + "\n" + key;
            T value = defaultValue;
            if (_values.TryGetValue(id, out string raw))
            {
                try
                {
                    value = typeof(T).IsEnum
                        ? (T)Enum.Parse(typeof(T), raw, true)
                        : (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    value = defaultValue;
                }
            }

            var entry = new ConfigEntry<T>(this, id, value);
            _descriptions[id] = description;
            Store(id, entry.Serialized);
            return entry;
        }

        internal void Store(string id, string serialized)
        {
            _values[id] = serialized;

            var sb = new StringBuilder();
            foreach (IGrouping<string, KeyValuePair<string, string>> section in _values.GroupBy(kv => kv.Key.Split('\n')[0]))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (KeyValuePair<string, string> kv in section)
                {
                    if (_descriptions.TryGetValue(kv.Key, out string description))
                    {
                        sb.Append("## ").Append(description).Append('\n');
                    }

                    sb.Append(kv.Key.Split('\n')[1]).Append(" = ").Append(kv.Value).Append("\n\n");
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }

        private Dictionary<string, string> ReadSaved()
        {
            var saved = new Dictionary<string, string>();
            if (!File.Exists(_path))
            {
                return saved;
            }

            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(_path))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    saved[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }

            return saved;
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Prints each message to the console as "[Level  :Source] message".
    /// </summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data)
        {
            Console.WriteLine($"[{level,-7}:{_sourceName}] {data}");
        }
    }
}
