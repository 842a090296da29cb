// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): the
// plug-in attributes, BaseUnityPlugin with its Config and Logger, a config file that really reads
// and writes its file, and a log source that writes its lines out.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public readonly string GUID;
        public readonly string Name;
        public readonly string Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }

        public readonly string DependencyGUID;
    }

    public static class Paths
    {
        // The loader's config folder; the host names it.
        public static string ConfigPath = "BepInEx/config";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
            Logger = new ManualLogSource(meta.Name);
        }

        public readonly ConfigFile Config;
        protected readonly ManualLogSource Logger;
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public readonly string SourceName;

        public void LogError(object data) { Console.WriteLine("[Error  :" + SourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract bool IsValid(object value);
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }

        public readonly T[] AcceptableValues;

        public override bool IsValid(object value) { return Array.IndexOf(AcceptableValues, (T)value) >= 0; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public readonly string Description;
        public readonly AcceptableValueBase AcceptableValues;
    }

    public abstract class ConfigEntryBase
    {
        public string Section;
        public string Key;
        public ConfigDescription Description;
        public abstract string text { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;

        internal ConfigEntry(ConfigFile file, T defaultValue)
        {
            this.file = file;
            value = defaultValue;
        }

        // A value the acceptable list refuses is not taken.
        public T Value
        {
            get { return value; }
            set
            {
                if (Description.AcceptableValues != null && !Description.AcceptableValues.IsValid(value)) return;
                this.value = value;
                if (file.SaveOnConfigSet) file.Save();
            }
        }

        public override string text
        {
            get { return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value); }
            set
            {
                try { Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value); }
                catch (Exception) { }
            }
        }
    }

    public class ConfigFile
    {
        readonly Dictionary<string, string> fromfile = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public bool SaveOnConfigSet = true;
        public readonly string ConfigFilePath;

        /// <summary>
        /// Reads the file if it is there, so saved values come back when their entries are bound.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    fromfile[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> e = new ConfigEntry<T>(this, defaultValue);
            e.Section = section;
            e.Key = key;
            e.Description = configDescription;
            bool saving = SaveOnConfigSet;
            SaveOnConfigSet = false;
            string saved;
            if (fromfile.TryGetValue(section + "\n" + key, out saved)) e.text = saved;
            SaveOnConfigSet = saving;
            entries.Add(e);
            if (SaveOnConfigSet) Save();
            return e;
        }

        /// <summary>
        /// Writes every bound entry under its section.
        /// </summary>
        public void Save()
        {
            List<string> sections = new List<string>();
            foreach (ConfigEntryBase e in entries)
            {
                if (!sections.Contains(e.Section)) sections.Add(e.Section);
            }
            StringBuilder sb = new StringBuilder();
            foreach (string s in sections)
            {
                sb.Append("[" + s + "]\n\n");
                foreach (ConfigEntryBase e in entries)
                {
                    if (e.Section != s) continue;
                    sb.Append("## " + e.Description.Description + "\n");
                    sb.Append(e.Key + " = " + e.text + "\n\n");
                }
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (dir.Length > 0) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}
