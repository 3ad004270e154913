// Stand-in for BepInEx, the plug-in loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): plug-in metadata,
// a log source, a cfg file that does the real file work, and main-thread dispatch onto the stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) =>
            (this.GUID, this.Name, this.Version) = (GUID, Name, new Version(Version));

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>Where plug-in cfg files live; the host may point it elsewhere.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = metadata };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.GetFullPath(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg")), false);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class ThreadingHelper
    {
        /// <summary>Runs what it is handed on the next frame of the stand-in's loop.</summary>
        public static ISynchronizeInvoke SynchronizingObject { get; } = new FrameInvoker();

        private sealed class FrameInvoker : ISynchronizeInvoke
        {
            /// <summary>
            /// Always true in this stub, even on the main thread, whereas BepInEx's ThreadingHelper
            /// reports false there.
            /// </summary>
            public bool InvokeRequired => true;
            public object EndInvoke(IAsyncResult result) => ((Task<object>)result).Result;
            public object Invoke(Delegate method, object[] args) => EndInvoke(BeginInvoke(method, args));

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                var task = new Task<object>(() => method.DynamicInvoke(args));
                Application.MainThread.Enqueue(task.RunSynchronously);
                return task;
            }
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        /// <summary>
        /// This stub writes messages straight to standard error, while BepInEx hands them to its
        /// log listeners.
        /// </summary>
        public void LogWarning(object data) => System.Console.Error.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> _fileValues = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Takes the value already in the file, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key again adds a second entry in this stub, whereas
            // BepInEx returns the existing entry.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            _entries.Add(entry);
            if (_fileValues.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Reload()
        {
            _fileValues.Clear();
            string section = "";
            foreach (string line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
                else if (equals > 0) _fileValues[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
            foreach (ConfigEntryBase entry in _entries)
                if (_fileValues.TryGetValue((entry.Section, entry.Key), out string text)) entry.SetSerializedValue(text);
        }

        /// <summary>
        /// Writes only bound entries with their descriptions, so keys read from the file but never
        /// bound are dropped. BepInEx also writes those orphaned keys back and adds type and
        /// default-value comments.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            var text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (ConfigEntryBase entry in section.OrderBy(e => e.Key, StringComparer.Ordinal))
                    text.AppendLine("## " + entry.Description.Description)
                        .AppendLine($"{entry.Key} = {entry.GetSerializedValue()}").AppendLine();
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) =>
            (Description, AcceptableValues, Tags) = (description, acceptableValues, tags);

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min, _max;
        public AcceptableValueRange(T minValue, T maxValue) => (_min, _max) = (minValue, maxValue);
        public override object Clamp(object value) => _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
    }

    public sealed class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        private readonly T[] _values;
        public AcceptableValueList(params T[] acceptableValues) => _values = acceptableValues;
        public override object Clamp(object value) => _values.Contains((T)value) ? value : _values[0];
    }

    public abstract class ConfigEntryBase
    {
        private protected ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description) =>
            (ConfigFile, Section, Key, Description) = (file, section, key, description);

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }

        internal void SetSerializedValue(string text)
        {
            try
            {
                BoxedValue = SettingType.IsEnum ? Enum.Parse(SettingType, text, true) : Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception error) when (error is FormatException || error is ArgumentException || error is OverflowException)
            {
                System.Console.Error.WriteLine($"[Warning:BepInEx] {Key}: \"{text}\" is not a {SettingType.Name}; kept {GetSerializedValue()}");
            }
        }

        internal string GetSerializedValue() =>
            BoxedValue is bool flag ? (flag ? "true" : "false") : Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, description) => _value = Clamp(defaultValue);

        public override Type SettingType => typeof(T);
        public override object BoxedValue { get => Value; set => Value = (T)value; }

        /// <summary>Kept within the acceptable values; saved when the file saves on set.</summary>
        public T Value
        {
            get => _value;
            set
            {
                // This stub raises no SettingChanged event here, unlike BepInEx's ConfigEntry.
                _value = Clamp(value);
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        private T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }
}
