/*
 * Stand-in for the BepInEx 5 plug-in loader (not the loader): the plug-in attribute, the base
 * class that gives a plug-in its Info, Logger and Config as the loader does, a log source that
 * writes "[Level: Source] text" lines to the console, and a config file kept under
 * BepInEx/config and saved whenever a value is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = new Version(version); }
    }

    public class PluginInfo
    {
        public string Location;
        public BepInPlugin Metadata;
    }

    public static class Paths
    {
        public static string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location, Metadata = meta };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        /// <summary>
        /// Writes straight to the console in this form; BepInEx instead hands each line to its log
        /// listeners.
        /// </summary>
        void Log(string level, object data) => Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> read = new Dictionary<string, string>();   // "section|key" → text
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    string[] kv = line.Split('=', 2);
                    read[section + "|" + kv[0].Trim()] = kv[1].Trim();
                }
            }
        }

        /// <summary>
        /// Binding the same section and key a second time adds a second entry here, so the file
        /// lists it twice; BepInEx gives back the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var e = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (read.TryGetValue(section + "|" + key, out string text))
                e.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.Add(e);
            Save();
            return e;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Only the section headers, each description and each value are written; BepInEx also
            // writes the setting's type and default value as comments.
            File.WriteAllLines(path, entries.GroupBy(e => e.section).SelectMany(g => new[] { "[" + g.Key + "]" }
                .Concat(g.SelectMany(e => new[] { "## " + e.description, e.key + " = " + e.Text, "" }))));
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string section, key, description;
        internal abstract string Text { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;
        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
        {
            this.file = file; this.section = section; this.key = key; this.description = description; this.value = value;
        }
        public T Value { get => value; set { this.value = value; file.Save(); } }
        internal override string Text => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
