// Stand-in for BepInEx: a small working replacement of the parts Diversity uses. A plug-in gets a log
// source and a config file, BepInEx/config/<GUID>.cfg, which Bind reads and fills with the entries it lacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public static class Paths
    {
        /// <summary>
        /// This stub builds the path from the working directory; BepInEx builds it from its own
        /// root folder.
        /// </summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = BepInEx.Logging.Logger.CreateLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// This stub has three levels, while BepInEx's LogLevel is a flags enum with more, such as
    /// Fatal, Warning and Debug.
    /// </summary>
    public enum LogLevel { Error, Message, Info }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        /// <summary>
        /// This stub prints to the console only, while BepInEx passes each message to its
        /// registered log listeners.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it, while in BepInEx the setter raises SettingChanged and
        /// can save the file.
        /// </summary>
        public T Value { get; set; }
        internal ConfigEntry(T value) => Value = value;
    }

    public class ConfigFile
    {
        private readonly List<(string section, string key, string value, string description)> entries = new List<(string, string, string, string)>();
        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "", description = null;
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Trim('[', ']');
                else if (line.StartsWith("## ")) description = line.Substring(3);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    string[] parts = line.Split('=', 2);
                    entries.Add((section, parts[0].Trim(), parts[1].Trim(), description));
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var found = entries.FirstOrDefault(e => e.section == section && e.key == key);
            if (found.key != null)
            {
                try { return new ConfigEntry<T>((T)Convert.ChangeType(found.value, typeof(T), CultureInfo.InvariantCulture)); }
                catch (FormatException) { entries.Remove(found); }
            }
            entries.Add((section, key, Format(defaultValue), description));
            Save();
            return new ConfigEntry<T>(defaultValue);
        }

        private static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using StreamWriter writer = new StreamWriter(ConfigFilePath);
            foreach (var group in entries.GroupBy(e => e.section))
            {
                writer.WriteLine($"[{group.Key}]");
                foreach (var e in group) writer.WriteLine($"\n## {e.description}\n{e.key} = {e.value}\n");
            }
        }
    }
}
