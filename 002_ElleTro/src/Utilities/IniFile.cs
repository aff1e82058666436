/*
 * Reads and edits an INI-style file kept in memory as its list of raw lines. Comments, blank lines
 * and layout survive every edit. A section starts at a trimmed line in square brackets and runs
 * until the next such line. A key line is any line that contains '=' and does not start with '#'.
 * Backslashes, carriage returns and line feeds in values are stored as the two-character escapes
 * \\, \r and \n and turned back on read. Load or the path constructor fills the list, Write,
 * WriteSection, Read and ReadSection work on it, and Save writes it back as UTF-8.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Utilities
{
    /// <summary>
    /// This class will read and write to a ini file
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Every line of the file in order, blank lines and '#' comments included. Each operation
        /// indexes into this list directly.
        /// </summary>
        List<string> lines;

        /// <summary>
        /// create a blank inifile class
        /// </summary>
        public IniFile()
        {
            lines = new List<string>();
        }

        /// <summary>
        /// create an inifile class and load data from the given path
        /// </summary>
        /// <param name="path">the path to load from</param>
        public IniFile(string path)
        {
            Load(path);
        }

        /// <summary>
        /// load the data from the given path
        /// </summary>
        /// <param name="path">the path to the file</param>
        public void Load(string path)
        {
            // Replaces everything held before; nothing from a previous load or from earlier edits
            // is kept.
            lines = new List<string>(File.ReadAllLines(path, Encoding.UTF8));
        }

        /// <summary>
        /// write the ini file to the given path
        /// </summary>
        /// <param name="path">The path to write the filke</param>
        public void Save(string path)
        {
            File.WriteAllLines(path, lines.ToArray(), Encoding.UTF8);
        }

        /// <summary>
        /// Write a key to a given section
        /// </summary>
        /// <param name="section">the section to write to</param>
        /// <param name="key">the key to set</param>
        /// <param name="value">the value associated with the key</param>
        public void Write(string section, string key, string value)
        {
            string newLine = FormatLine(key, value);

            // Only the first header with this name is edited. Read and ReadSection still scan
            // every section with the same name.
            int secIndex = lines.FindIndex(l => GetSection(l) == section);
            if (secIndex >= 0) // section exists
            {
                bool keyFound = false;
                // Starting at the header means that in a section with no keys the new key goes
                // straight after the header.
                int insIndex = secIndex; // where this key should be placed

                // look for existing key
                for (int i = secIndex + 1; i < lines.Count; i++)
                {
                    // Blank and comment lines don't move insIndex, so a new key lands after the
                    // last key, ahead of trailing blanks. For [a], x=1, "", [b] the insert goes at
                    // index 2, before the blank.
                    if (GetSection(lines[i]) != null) // end of section
                        break;
                    string k = GetKey(lines[i]);
                    if (k != null) // key line
                    {
                        insIndex = i;
                        // Keys are compared exactly: case-sensitive and untrimmed, so the line "x
                        // = 1" has the key "x " and does not match "x".
                        if (k == key) // existing key
                        {
                            keyFound = true;
                            break;
                        }
                    }
                }

                if (keyFound)
                {
                    // replace existing value
                    lines[insIndex] = newLine;
                }
                else
                {
                    // insert new key after last key of section
                    lines.Insert(insIndex + 1, newLine);
                }
            }
            else // not one line in this section
            {
                // add new section
                lines.Add("[" + section + "]");
                // A new section is appended at the end of the file, followed by a blank separator
                // line.
                lines.Add(newLine);
                lines.Add("");
            }
        }

        /// <summary>
        /// Read a key from a given section
        /// </summary>
        /// <param name="section">the section to read from</param>
        /// <param name="key">the key to set</param>
        /// <returns>the value of the key if it exists</returns>
        public string Read(string section, string key)
        {
            string sec = null;
            for (int i = 0; i < lines.Count; i++)
            {
                // sec holds the most recent header seen. Lines before any header have a null
                // section, so Read(null, key) finds them. The first match in file order wins.
                sec = GetSection(lines[i]) ?? sec;
                if (sec == section && GetKey(lines[i]) == key)
                    return GetValue(lines[i]);
            }
            return null;
        }

        /// <summary>
        /// Read a section and provide an IEnumerable with the keys in the file that are
        /// part of the section.
        /// </summary>
        /// <param name="section">the section to get keys from</param>
        /// <returns></returns>
        public IEnumerable<KeyValuePair<string, string>> ReadSection(string section)
        {
            int i = 0;
            string s = null;
            while (i < lines.Count)
            {
                // Runs lazily, so it reads the lines as they are at enumeration time, not at the
                // call.
                s = GetSection(lines[i]) ?? s;
                if (s == section)
                {
                    string key = GetKey(lines[i]);
                    if (key != null)
                        yield return new KeyValuePair<string, string>(key, GetValue(lines[i]));
                }
                i++;
            }
        }

        /// <summary>
        /// Write a series of keys and values to a specific section and add a space too.
        /// </summary>
        /// <param name="section">the section to "write" the values to.</param>
        /// <param name="items">the keys and values</param>
        public void WriteSection(string section, IEnumerable<KeyValuePair<string, string>> items)
        {
            int secIndex = lines.FindIndex(l => GetSection(l) == section);
            if (secIndex != -1)
            {
                // Everything between the header and the next header is removed, comments and blank
                // lines included. With no later header, the removal runs to the end of the file.
                int endIndex = lines.FindIndex(secIndex + 1, l => GetSection(l) != null);
                if (endIndex != -1)
                {
                    lines.RemoveRange(secIndex + 1, endIndex - secIndex - 1);
                }
                else
                {
                    lines.RemoveRange(secIndex + 1, lines.Count - secIndex - 1);
                }
            }
            else
            {
                lines.Add("[" + section + "]");
                secIndex = lines.Count - 1;
            }
            // The blank line goes in first and the items are then inserted at the same index ahead
            // of it. The result is the header, the items in their given order, then one blank
            // line.
            lines.Insert(secIndex + 1, "");
            lines.InsertRange(secIndex + 1, items.Select(item => FormatLine(item.Key, item.Value)));
        }

        /// <summary>
        /// Format a key and value so they go together and are encoded properly.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FormatLine(string key, string value)
        {
            // value must not be null. Only backslash, CR and LF are escaped, and the key is written
            // as given.
            return key + "=" + value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Get the section in from a line that is enclosed in [].
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private string GetSection(string line)
        {
            // Surrounding whitespace is ignored, so indented headers count. Spaces inside the
            // brackets stay part of the name, so "[ a ]" gives " a ".
            line = line.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
                return line.Substring(1, line.Length - 2);
            return null;
        }

        /// <summary>
        /// Get the left hand side of a key/value pair.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private string GetKey(string line)
        {
            line = line.TrimStart();
            if (line.StartsWith("#"))
                return null;

            // The key is the text before the first '='. A line with no '=' yields a single part
            // and is not a key line.
            string[] parts = line.Split('=');
            if (parts.Length <= 1)
                return null;
            return parts[0];
        }

        /// <summary>
        /// Get the value from a key/value pair.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private string GetValue(string line)
        {
            line = line.TrimStart();
            if (line.StartsWith("#"))
                return null;
            // The limit of 2 keeps later '=' signs in the value: "q=a=b" gives "a=b". Spaces after
            // the first '=' remain part of the value.
            string[] parts = line.Split(new char[] { '=' }, 2);
            if (parts.Length <= 1)
                return null;

            // One pass, so a stored \\n gives back a backslash and an n, not a line feed.
            return Regex.Replace(parts[1], @"\\([\\rn])", m => m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "n" ? "\n" : "\\");
        }
    }
}
