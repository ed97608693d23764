// Stand-in for BepInEx, the plug-in loader: a small working replacement for the parts that the
// plug-in calls. Settings are real .cfg files, read and written with the ini-parser package.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using IniParser;
using IniParser.Model;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are ignored in this stub, whereas BepInEx's BepInPlugin keeps both as
        /// properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The dependency GUID is dropped here. BepInEx keeps it, and its loader checks that a hard
        /// dependency is present before loading the plug-in.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // The settings file is BepInEx/config/<plug-in GUID>.cfg under the current folder.
        protected BaseUnityPlugin()
        {
            Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        internal static readonly List<BaseUnityPlugin> Plugins = new List<BaseUnityPlugin>();

        // As the loader does: the class marked BepInPlugin goes on a new GameObject, which runs its Awake.
        public static BaseUnityPlugin LoadPlugin(Assembly assembly)
        {
            var type = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            var plugin = (BaseUnityPlugin)new GameObject(type.Name).AddComponent(type);
            Plugins.Add(plugin);
            return plugin;
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private static readonly FileIniDataParser parser = new FileIniDataParser();
        private readonly string path;
        private readonly IniData data;
        internal readonly List<ConfigEntryBase> Entries = new List<ConfigEntryBase>();

        static ConfigFile() { parser.Parser.Configuration.CommentString = "#"; }

        public ConfigFile(string path)
        {
            this.path = path;
            data = parser.Parser.Parse(File.Exists(path) ? File.ReadAllText(path) : "");
        }

        internal string Read(string section, string key) => data[section][key];

        // Takes the saved value (or the default where none parses), then saves the file.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            entry.SetSerializedValue(Read(section, key));
            Entries.Add(entry);
            data[section][key] = ConfigEntryBase.Serialize(entry.Value);
            data[section].GetKeyData(key).Comments = new List<string>
            {
                "# " + configDescription.Description,
                " Default value: " + ConfigEntryBase.Serialize(defaultValue),
                configDescription.AcceptableValues?.ToDescriptionString(),
            }.Where(line => line != null).ToList();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            parser.WriteFile(path, data);
            return entry;
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;

        internal abstract void SetSerializedValue(string text);

        // Colours are saved as hex RRGGBBAA; other values in the invariant culture.
        internal static string Serialize(object value) => value is Color c
            ? string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(part => ((int)Math.Round(part * 255)).ToString("X2")))
            : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static object Deserialize(string text, Type type)
        {
            if (type != typeof(Color))
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            var hex = uint.Parse(text, NumberStyles.HexNumber);
            if (text.Length != 8) throw new FormatException(text);
            return new Color((hex >> 24) / 255f, (hex >> 16 & 255) / 255f, (hex >> 8 & 255) / 255f, (hex & 255) / 255f);
        }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        private readonly T defaultValue;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
            this.defaultValue = defaultValue;
        }

        // A value outside the entry's acceptable range is brought into it.
        public T Value
        {
            get => value;
            set => this.value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
        }

        internal override void SetSerializedValue(string text)
        {
            try { Value = (T)Deserialize(text, typeof(T)); }
            catch (Exception) { Value = defaultValue; }
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);

        internal abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue) { min = minValue; max = maxValue; }

        internal override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;

        internal override string ToDescriptionString() => $" Acceptable value range: From {min} to {max}";
    }
}
