/*
 * Escapes chosen characters of a string, and undoes it: each such character, and the escape
 * character itself, becomes the escape character followed by the character's code in four hex
 * digits, so with '#' a '(' becomes "#0028".
 */
using System.Globalization;
using System.Text;

namespace Utilities
{
    public static class StringUtils
    {
        public static string EscapeString(string s, char escapeChar, char[] charsToEscape)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == escapeChar || System.Array.IndexOf(charsToEscape, c) >= 0)
                    sb.Append(escapeChar).Append(((int)c).ToString("X4"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static string UnescapeString(string s, char escapeChar)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == escapeChar && i + 4 < s.Length)
                {
                    sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber));
                    i += 4;
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
