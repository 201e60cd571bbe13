using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common.NET
{
    /// <summary>
    /// Reads and writes a Windows INI file. Sections and keys match regardless of case.
    /// </summary>
    public class IniFile
    {
        private readonly string m_path;

        public IniFile(string path)
        {
            m_path = path;
        }

        public string IniReadValue(string section, string key)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key);
            // A missing section or key reads as "". The value runs from the first '=', so "a=b=c"
            // gives "b=c".
            return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// A null value removes the key, a null key removes the whole section.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int start = FindSection(lines, section);
            if (key == null)
            {
                if (start >= 0)
                    lines.RemoveRange(start, SectionEnd(lines, start) - start);
            }
            else
            {
                int index = FindKey(lines, section, key);
                if (value == null)
                {
                    if (index >= 0)
                        lines.RemoveAt(index);
                }
                else if (index >= 0)
                {
                    // The line is rewritten with the caller's key spelling and no spaces around
                    // '='.
                    lines[index] = key + "=" + value;
                }
                else if (start >= 0)
                {
                    int end = SectionEnd(lines, start);
                    // The new key goes before the section's trailing blank lines, so a blank
                    // separator stays ahead of the next header.
                    while (end > start + 1 && lines[end - 1].Trim().Length == 0)
                        end--;
                    lines.Insert(end, key + "=" + value);
                }
                else
                {
                    // A section that does not exist is appended at the end of the file.
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
            }
            // Every write rewrites the whole file, in the ANSI code page, as it is read.
            File.WriteAllLines(m_path, lines.ToArray(), Encoding.Default);
        }

        public List<string> IniGetKeys(string section)
        {
            List<string> keys = new List<string>();
            foreach (string entry in iniGetKeysAndValues(section))
                keys.Add(entry.Substring(0, entry.IndexOf('=')));
            return keys;
        }

        /// <summary>
        /// The section's entries as "key=value".
        /// </summary>
        public List<string> iniGetKeysAndValues(string section)
        {
            List<string> lines = ReadLines();
            List<string> entries = new List<string>();
            int start = FindSection(lines, section);
            if (start < 0)
                return entries;
            for (int i = start + 1; i < SectionEnd(lines, start); i++)
            {
                int eq = lines[i].IndexOf('=');
                // Lines without a key before '=' and lines starting with ';' are skipped.
                if (eq > 0 && !lines[i].TrimStart().StartsWith(";"))
                    entries.Add(lines[i].Substring(0, eq).Trim() + "=" + lines[i].Substring(eq + 1).Trim());
            }
            return entries;
        }

        private List<string> ReadLines()
        {
            return File.Exists(m_path) ? new List<string>(File.ReadAllLines(m_path, Encoding.Default)) : new List<string>();
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // A header matches trimmed and regardless of case. With duplicate headers, the
                // first one wins.
                if (line.StartsWith("[") && line.EndsWith("]") &&
                    string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private static int SectionEnd(List<string> lines, int start)
        {
            int i = start + 1;
            // A section ends at the next line starting with '[', ignoring leading spaces, or at
            // the end of the file.
            while (i < lines.Count && !lines[i].TrimStart().StartsWith("["))
                i++;
            return i;
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            int start = FindSection(lines, section);
            if (start < 0)
                return -1;
            for (int i = start + 1; i < SectionEnd(lines, start); i++)
            {
                int eq = lines[i].IndexOf('=');
                // The first key in the section that matches trimmed and regardless of case is
                // returned.
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
