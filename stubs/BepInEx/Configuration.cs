// Stand-in for BepInEx 5's configuration (ConfigFile, ConfigEntry, KeyboardShortcut): a settings
// file of "[section]" lines, "## " descriptions and "key = value" lines, read back when it exists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Holds a main key only. BepInEx's KeyboardShortcut also carries modifier keys, and its IsDown
    /// needs them held as well.
    /// </summary>
    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey)
        {
            MainKey = mainKey;
        }

        public KeyCode MainKey { get; }

        public bool IsDown() => Input.GetKeyDown(MainKey);
    }

    public abstract class ConfigEntryBase
    {
        internal string m_section;
        internal string m_key;
        internal string m_description;

        internal abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile m_file;
        private T m_value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            m_file = file;
            m_value = value;
        }

        public event EventHandler SettingChanged;

        /// <summary>A change is saved at once and raises SettingChanged.</summary>
        public T Value
        {
            get => m_value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_value, value))
                    return;
                m_value = value;
                m_file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override object BoxedValue => m_value;
    }

    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            m_path = configPath;
            if (File.Exists(m_path))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(m_path))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && eq > 0)
                        m_saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            else if (saveOnInit)
                Save();
        }

        /// <summary>The saved value where the file holds one that parses, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            if (m_saved.TryGetValue(section + "\n" + key, out string text) && TryRead(text, typeof(T), out object read))
                value = (T)read;
            var entry = new ConfigEntry<T>(this, value) { m_section = section, m_key = key, m_description = description };
            m_entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Writes only section headers, "## " description lines and key = value lines. BepInEx's
        /// own file also opens with a header naming the plug-in, and it adds "# Setting type" and
        /// "# Default value" lines to each entry.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            var sections = new List<string>();
            foreach (ConfigEntryBase entry in m_entries)
                if (!sections.Contains(entry.m_section))
                    sections.Add(entry.m_section);
            foreach (string section in sections)
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase entry in m_entries)
                {
                    if (entry.m_section != section)
                        continue;
                    foreach (string line in entry.m_description.Split('\n'))
                        text.Append("## ").Append(line).Append('\n');
                    text.Append(entry.m_key).Append(" = ").Append(Write(entry.BoxedValue)).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllText(m_path, text.ToString());
        }

        private static string Write(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                case KeyboardShortcut k: return k.MainKey.ToString();
                case Color c: return ColorUtility.ToHtmlStringRGBA(c);
                default: return value.ToString();
            }
        }

        private static bool TryRead(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(bool) && bool.TryParse(text, out bool b))
                value = b;
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                value = f;
            else if (type == typeof(KeyboardShortcut) && Enum.IsDefined(typeof(KeyCode), text))
                value = new KeyboardShortcut(Enum.Parse<KeyCode>(text));
            else if (type == typeof(Color) && ColorUtility.TryParseHtmlString("#" + text, out Color c))
                value = c;
            else if (type.IsEnum && Enum.IsDefined(type, text))
                value = Enum.Parse(type, text);
            return value != null;
        }
    }
}
