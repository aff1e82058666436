/*
 * Turns a user's changes table into an ordered list of regex replacement rules and applies them to
 * text. Each line that is not blank and does not start with # is parsed into several parts: up to
 * two optional in "..." contexts, then a quoted find pattern, an optional >, and a quoted
 * replacement. MapText runs the rules in list order, and each rule works on the previous rule's
 * output. An outer context limits a rule to the stretches that the outer regex matches, and an
 * inner context narrows each of those again. The rule being applied sits in a field that the match
 * callbacks read, so one instance must not run MapText on two threads at once.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace Paratext
{
	/// <summary>
	/// This class handles changing text according to a series of rules given it.
	/// </summary>
	public class TextMapper
	{
		String changesTable;
		Encoding changesEncoding;
		RegexReplacement currentPattern;

		public TextMapper()
		{
			// Encoding used by ReadMap(ScrText) when the caller gives none.
			changesEncoding = System.Text.Encoding.UTF8;
		}

		public List<RegexReplacement> ReadMap(ScrText scrText)
		{
			return ReadMap(scrText, changesEncoding);
		}

		public List<RegexReplacement> ReadMap(ScrText scrText, Encoding encoding)
		{
			// The table is always PrintDraftChanges.txt in the project directory;
			// File.ReadAllLines throws if it is missing, and nothing here catches that.
			return ReadMap(Path.Combine(scrText.Directory, "PrintDraftChanges.txt"), encoding);
		}

		public List<RegexReplacement> ReadMap(string changesFile, Encoding encoding)
		{
			string[] changes = File.ReadAllLines(changesFile, encoding);
			return InputMap(changes);
		}

		private List<RegexReplacement> InputMap(string[] changes)
		{
			List<RegexReplacement> replacements = new List<RegexReplacement>();
			foreach (var changeLine in changes)
			{
				string line = changeLine.Trim();
				// Lines are trimmed first, so an indented # still marks a comment.
				if (line == "" || line.StartsWith("#"))
					continue;

				RegexReplacement repl = new RegexReplacement();
				String before;
				String after;

				// Worked example: in "\(.*?\)": "a" > "b" loses its "in ", then yields the outer
				// context \(.*?\) with rest : "a" > "b"; the colon is stripped, no second "in "
				// follows, and the find becomes a and the replacement b.
				try
				{
					//optional outer context: in "..." :
					if (line.StartsWith("in "))
					{
						// The opening quote must follow "in " directly, because the remainder goes
						// to GetQuotedString untrimmed and an extra space makes it throw.
						line = line.Substring(3, line.Length - 3);

						GetQuotedString(line, out before, out after);
						repl.ContextOuter = new Regex(before);

						//skip optional ":"
						line = Regex.Replace(after, @"^\s*:\s*", "");
					}

					//optional inner context: in "..." :
					if (line.StartsWith("in "))
					{
						// A second in clause becomes the inner context, searched only inside each
						// outer-context match.
						line = line.Substring(3, line.Length - 3);

						GetQuotedString(line, out before, out after);
						repl.ContextInner = new Regex(before);

						//skip optional ":"
						line = Regex.Replace(after, @"^\s*:\s*", "");
					}

					// The find string comes first. What follows it, once an optional > and spaces
					// are removed, must start with the quoted replacement. Text after the
					// replacement's closing quote is ignored.
					GetQuotedString(line, out before, out after);

					//skip optional ">"
					after = Regex.Replace(after, @"^\s*>?\s*", "");

					String find = before;
					GetQuotedString(after, out before, out after);
					String replace = before;
					replace = AdaptPyRegExPattern(replace);

					repl.Find = new Regex(find);
					repl.Replace = replace;
				}
				catch (Exception e)
				{
					// A bad line shows an error, but the loop goes on, and the rule below is still
					// added with whichever parts were set before the failure; MapText's catch
					// passes over any rule that throws.
					MessageBox.Show(NetLoc.Localizer.Str("There is a problem with an expression in the changes table.\n") + changeLine + "\n\n" + e.Message,
						"Changes Table Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				replacements.Add(repl);
			}
			return replacements;
		}
		/// <summary>
		/// Reads the string at the beginning of the line and puts the contents in the quoted out variable, the rest
		/// goes in the rest variable, and hold only the quoted string.
		/// If there is an escaped quote inside of the string, that is treated as part of the string, and the escape
		/// is removed.  
		/// </summary>
		/// <param name="text"> text to scan beginning with quote </param>
		/// <param name="quoted"> output ... without quote marks </param>
		/// <param name="rest"> output ... with the string removed from the beginning and trimmed</param>
		void GetQuotedString(string text, out string quoted, out string rest)
		{
			if (text.StartsWith("'"))
			{
				text = text.Substring(1, text.Length - 1);
				Regex regex = new Regex("(?<!\\\\)'");
				// Every unescaped quote of this kind in the whole remaining text counts, and there
				// must be an odd number of them so the split gives an even number of pieces. For
				// a' > 'c' (opening quote already removed) there are three, which gives four
				// pieces. A missing closing quote makes the count even and throws.
				if (regex.Split(text).Length % 2 != 0)
				{
					throw new ArgumentException(NetLoc.Localizer.Str("Unmatched single quote marks in the expression:\n") + "'" + text);
				}
				// Splitting at most once keeps everything after the first closing quote intact.
				// Escaped quotes are unescaped only after the split, so \' never ends the string.
				string[] split = regex.Split(text, 2);
				quoted = split[0];
				quoted = quoted.Replace("\\'", "'");
				quoted = Regex.Replace(quoted, @"\\u....", UndoEscape);
				rest = split[1];
			}
			else if (text.StartsWith("\""))
			{
				text = text.Substring(1, text.Length - 1);
				Regex regex = new Regex("(?<!\\\\)\"");
				if (regex.Split(text).Length % 2 != 0)
				{
					throw new ArgumentException(NetLoc.Localizer.Str("Unmatched double quote marks in the expression:\n") + "\"" + text);
				}
				string[] split = regex.Split(text, 2);
				quoted = split[0];
				quoted = quoted.Replace("\\\"", "\"");
				quoted = Regex.Replace(quoted, @"\\u....", UndoEscape);
				rest = split[1];
			}
			else
			{
				throw new ArgumentException(NetLoc.Localizer.Str("Expression string does not begin with a quote:\n") + text);
			}
		}
		/// <summary>
		/// Converts the \n escape sequences to $n escape sequences, and \r\n to CRLF and \t to a single tab character.
		/// </summary>
		string AdaptPyRegExPattern(string pattern)
		{
			string returnVal = "";
			// Group references \1, \2 become $1, $2: in the .NET replacement "$$" gives a literal
			// $ and "$1" the captured digits, so \2x becomes $2x. Only the pair \r\n together and
			// \t become control characters; a lone \n stays as typed.
			returnVal = Regex.Replace(pattern, @"\\(\d+)", "$$$1");
			returnVal = returnVal.Replace(@"\r\n", "\r\n");
			returnVal = returnVal.Replace(@"\t", "\t");
			return returnVal;
		}

		string UndoEscape(Match m)
		{
			string returnVal = "";
			try
			{
				int val = Int32.Parse(m.Value.Substring(2, 4), System.Globalization.NumberStyles.HexNumber);
				returnVal = Convert.ToChar(val).ToString();
			}
			catch
			{
				throw new ArgumentException(NetLoc.Localizer.Str("Invalid hex value used in an expression: ") + m.ToString());
			}
			return returnVal;
		}

		/// <summary>
		/// Replace whatever substrings in the text are matched by the patterns, with the replacement string they point to.
		/// </summary>
		public String MapText(List<RegexReplacement> replacements, String text)
		{
			foreach (RegexReplacement r in replacements)
			{
				// Kept in a field because the MatchEvaluator callbacks receive only the Match.
				currentPattern = r;
				try
				{
					// Without an outer context the find runs over the whole text; with one,
					// DoReplacement rewrites each outer match alone. For example, outer \([^)]*\),
					// find a and replacement b turn "a (a)" into "a (b)".
					if (currentPattern.ContextOuter != null)
						text = currentPattern.ContextOuter.Replace(text, DoReplacement);
					else
						text = currentPattern.Find.Replace(text, currentPattern.Replace);
				}
				catch (System.Exception)
				{
					//ignore failed replacements and just move on
				}
			}
			return text;
		}

		string DoReplacement(Match m)
		{
			string s = m.ToString();
			if (currentPattern.ContextInner != null)
			{
				// Only the inner context's matches inside this outer match reach the find pattern.
				s = currentPattern.ContextInner.Replace(s, DoReplacement2);
			}
			else
			{
				s = currentPattern.Find.Replace(s, currentPattern.Replace);
			}
			return s;
		}

		string DoReplacement2(Match m)
		{
			string s = m.ToString();
			s = currentPattern.Find.Replace(s, currentPattern.Replace);
			return s;
		}
	}

	/// <summary>
	/// One parsed rule; a null context means that level places no limit on where Find is searched.
	/// </summary>
	public class RegexReplacement
	{
		public Regex ContextOuter
		{
			get { return regexContextOuter; }
			set { regexContextOuter = value; }
		}
		public Regex ContextInner
		{
			get { return regexContextInner; }
			set { regexContextInner = value; }
		}
		public Regex Find
		{
			get { return regexFind; }
			set { regexFind = value; }
		}
		public string Replace
		{
			get { return replacementString; }
			set { replacementString = value; }
		}
		Regex regexContextInner;
		Regex regexContextOuter;
		Regex regexFind;
		string replacementString = "";


	}
}
