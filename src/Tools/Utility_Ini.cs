/*
 * Reads and writes a plain Windows INI file ([Section] lines, Key=Value lines) in managed code.
 * Section and key names match without regard to case. A read gives the default when the file, the
 * section or the key is missing; a write creates what is missing and keeps every other line.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Tools
{
    public class IniManager
    {
        private string mIniPath;

        public IniManager(string iniPath)
        {
            mIniPath = iniPath;
        }

        public string ReadIniFile(string section, string key, string defaultValue)
        {
            if (!File.Exists(mIniPath))
            {
                return defaultValue;
            }
            List<string> lines = new List<string>(File.ReadAllLines(mIniPath));
            int sectionEnd;
            int keyIndex = FindKey(lines, section, key, out sectionEnd);
            if (keyIndex < 0)
            {
                return defaultValue;
            }
            string line = lines[keyIndex];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// value is a string or a CheckBox's bool?, which is stored as True or False.
        /// </summary>
        public void WriteIniFile(string section, string key, object value)
        {
            List<string> lines = new List<string>();
            if (File.Exists(mIniPath))
            {
                lines.AddRange(File.ReadAllLines(mIniPath));
            }
            string newLine = key + "=" + Convert.ToString(value);
            int sectionEnd;
            int keyIndex = FindKey(lines, section, key, out sectionEnd);
            if (keyIndex >= 0)
            {
                lines[keyIndex] = newLine;
            }
            else if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd, newLine);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(newLine);
            }
            File.WriteAllLines(mIniPath, lines);
        }

        /// <summary>
        /// Gives the index of the key's line under [section], or -1. sectionEnd is the index after
        /// the section's last non-empty line, or -1 when the section is missing.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.IndexOf(']') > 0)
                {
                    if (inSection)
                    {
                        break;
                    }
                    string name = line.Substring(1, line.IndexOf(']') - 1).Trim();
                    inSection = string.Equals(name, section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                }
                else if (inSection && line.Length > 0)
                {
                    sectionEnd = i + 1;
                    int equals = line.IndexOf('=');
                    if (!line.StartsWith(";") && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
