using System;
using System.Collections.Generic;
using System.Text;
using Paratext;
using System.IO;

namespace Paratext
{
    /// <summary>
    /// Represents an entry in an AutoCorrect file.
    /// </summary>
    public class AutoCorrectEntry
    {
        public string Pattern;
        public string Replacement;

        /// <summary>
        /// Loads an AutoCorrect file for the given ScrText project.
        /// </summary>
        /// <param name="scrText">Text project to load.</param>
        /// <returns>List of AutoCorrectEntry objects</returns>
        public static List<AutoCorrectEntry> Load(ScrText scrText)
        {
            string autoCorrectPath = Path.Combine(scrText.Directory, "AutoCorrect.txt");
            if (File.Exists(autoCorrectPath))
                return Load(autoCorrectPath);
            return new List<AutoCorrectEntry>();
        }

        /// <summary>
        /// Loads an AutoCorrect file from the specified path
        /// </summary>
        /// <param name="file">Path to load from</param>
        /// <returns>List of AutoCorrectEntry objects</returns>
        public static List<AutoCorrectEntry> Load(string file)
        {
            List<AutoCorrectEntry> value = new List<AutoCorrectEntry>();
            // Read and split lines from the file.
            foreach (string line in File.ReadAllLines(file, System.Text.Encoding.UTF8))
            {
                // skip comments.
                if (line.StartsWith("#") || line.Trim().Length == 0 || !line.Contains("-->"))
                {
                    continue;
                }
                // tokenleft --> tokenright
                string tok0, tok1;
                tok0 = line.Substring(0, line.IndexOf("-->"));
                tok1 = line.Substring(line.IndexOf("-->") + 3);
                // Now, parse the elements of the line for the escape characters \u...
                // This corresponds to Unicode characters in ASCII text files.
                tok0 = ReplaceEscapeCharacters(tok0);
                tok1 = ReplaceEscapeCharacters(tok1);
                AutoCorrectEntry entry = new AutoCorrectEntry();
                entry.Pattern = tok0;
                entry.Replacement = tok1;
                value.Add(entry);
            }
            return value;
        }

        private static string ReplaceEscapeCharacters(string str)
        {
            System.Text.RegularExpressions.Regex replacePattern = new System.Text.RegularExpressions.Regex(@"\\u[0-9a-fA-F]{4,4}");
            System.Text.RegularExpressions.MatchCollection matches = replacePattern.Matches(str);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                str = str.Replace(match.Value, ((char)(int.Parse(match.Value.Substring(2), System.Globalization.NumberStyles.HexNumber))).ToString());
            }
            return str;
        }
    }
}
