// Stand-in for the IniFile library (Ini, Section, Property) that PublicUtilities/INIOperator.cs
// uses; no package registry serves it. It holds only the members INIOperator calls: it loads an
// INI file of [Section] headers and key=value lines, and writes it back.
using System;
using System.Collections.Generic;
using System.IO;

namespace IniFile
{
    /// <summary>
    /// An INI file's sections, in file order.
    /// </summary>
    public class Ini
    {
        private readonly List<Section> _sections = new List<Section>();

        public Ini(string path)
        {
            Section current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    current = this[name];
                    if (current == null)
                        Add(current = new Section(name));
                    continue;
                }
                int equals = line.IndexOf('=');
                if (current == null || line.StartsWith(";") || equals <= 0)
                    continue;
                current[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// The section with this name, or null when the file has none.
        /// </summary>
        public Section this[string name]
        {
            get { return _sections.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Add(Section section)
        {
            _sections.Add(section);
        }

        public void SaveTo(string path)
        {
            List<string> lines = new List<string>();
            foreach (Section section in _sections)
            {
                if (lines.Count > 0)
                    lines.Add("");
                lines.Add("[" + section.Name + "]");
                foreach (Property property in section.Properties)
                    lines.Add(property.Name + "=" + property.Value);
            }
            File.WriteAllLines(path, lines);
        }
    }

    /// <summary>
    /// One [Name] section and its key=value lines.
    /// </summary>
    public class Section
    {
        public string Name { get; }
        internal List<Property> Properties { get; } = new List<Property>();

        public Section(string name)
        {
            Name = name;
        }

        public void Add(Property property)
        {
            Properties.Add(property);
        }

        /// <summary>
        /// The key's value, empty when the key is missing; setting a missing key adds it.
        /// </summary>
        public Value this[string key]
        {
            get { return new Value(Find(key)?.Value); }
            set
            {
                Property property = Find(key);
                if (property == null)
                    Add(new Property(key, (string)value));
                else
                    property.Value = (string)value;
            }
        }

        private Property Find(string key)
        {
            return Properties.Find(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// One key=value line.
    /// </summary>
    public class Property
    {
        public string Name { get; }
        public string Value { get; set; }

        public Property(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// A value read from a section, converted to and from string.
    /// </summary>
    public struct Value
    {
        private readonly string _text;

        public Value(string text)
        {
            _text = text;
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(_text);
        }

        public static explicit operator string(Value value)
        {
            return value._text ?? "";
        }

        public static implicit operator Value(string text)
        {
            return new Value(text);
        }
    }
}
