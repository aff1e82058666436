/*
 * Wraps one language settings file, held in an IniFile, and exposes its "Section.key" entries as
 * typed properties. It also builds a CharacterCategorizer from the character, separator, medial
 * punctuation and diacritic entries; that categorizer is built once on first use and then cached.
 * Searching turns a search term into a regular expression built from the categorizer's character
 * classes. It can run that expression over FormD-normalized text and then map match positions back
 * to the original text by counting base characters. FindChapterVerseOffset scans backward for
 * chapter and verse markers, and StringInContext marks a found range with double backslashes,
 * adding zero-width joiners where the two lookup tables say the neighbouring letters join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANGUAGEENGINELib;
using GALBEDEX.ScriptureChecks;
using Utilities;
using System.Text.RegularExpressions;
using System.IO;

namespace Paratext
{
	public class ScrLanguage
	{
		private string language;
		/// <summary>
		/// Always non-null after either constructor; every property read and write goes through it,
		/// and nothing reaches disk until a Save call.
		/// </summary>
		private IniFile ldsfile;
		/// <summary>
		/// Filled lazily by the CharacterCategorizer property and never cleared, so later setter
		/// calls or Reload leave the earlier categorizer in place.
		/// </summary>
		private CharacterCategorizer characterCategorizer;
		/// <summary>
		/// How many characters StringInContext looks at on each side of a match when searching for
		/// a word boundary.
		/// </summary>
		private readonly int contextSize = 30;

		/// <summary>
		/// Leaves language unset, so callers work by explicit name through LoadLDS(string) and
		/// Save(string).
		/// </summary>
		public ScrLanguage()
		{
			ldsfile = new IniFile();
		}

		/// <summary>
		/// Loads the file immediately, so constructing with an unknown name throws
		/// ArgumentException.
		/// </summary>
		public ScrLanguage(string language)
		{
			this.language = language;
			ldsfile = new IniFile();
			LoadLDS(language);
		}

		/// <summary>
		/// Each get creates a new engine and loads the same language name into it; nothing is
		/// cached, so every access repeats the load.
		/// </summary>
		public SCLanguageEngine OldLang
		{
			get
			{
				var ol = new SCLanguageEngineClass();
				ol.LoadLDS(language);
				return ol;
			}
		}

		/// <summary>
		/// A bare name gets ".lds" appended and is placed in the settings directory, e.g. "abc"
		/// becomes SettingsDirectory\abc.lds, while a name that already has a directory is used as
		/// given.
		/// </summary>
		public void LoadLDS(string name)
		{
			var filename = name;
			if (Path.GetExtension(filename) == "")
				filename += ".lds";
			if (Path.GetDirectoryName(filename) == "")
				filename = Path.Combine(ScrTextCollection.SettingsDirectory, filename);
			// Checking first makes a missing language surface as an ArgumentException that names
			// what was asked for.
			if (!File.Exists(filename))
				throw new ArgumentException(string.Format("Language {0} does not exist", name));
			ldsfile.Load(filename);
		}

		/// <summary>
		/// Only the settings are re-read; a CharacterCategorizer built earlier is kept.
		/// </summary>
		public void Reload()
		{
			LoadLDS(language);
		}

		/// <summary>
		/// Resolves the name the same way as LoadLDS but has no existence check, so it can create a
		/// new file; language is not changed, so FileName and Save() still target the original
		/// name.
		/// </summary>
		public void Save(string name)
		{
			var filename = name;
			if (Path.GetExtension(filename) == "")
				filename += ".lds";
			if (Path.GetDirectoryName(filename) == "")
				filename = Path.Combine(ScrTextCollection.SettingsDirectory, filename);
			ldsfile.Save(filename);
		}

		/// <summary>
		/// filename to store ldsfile for this language in
		/// </summary>
		public string FileName
		{
			get { return Path.Combine(ScrTextCollection.SettingsDirectory, language + ".lds"); }
		}

		/// <summary>
		/// save language with current name
		/// </summary>
		public void Save()
		{
			// The existing file may be read-only; clearing that first lets the overwrite succeed.
			if (File.Exists(FileName))
				FileUtilities.MakeFileWritable(FileName);
			ldsfile.Save(FileName);
		}

		/// <summary>
		/// The name must contain a dot or the second index throws; text after a second dot is
		/// ignored ("A.b.c" reads section A, key b), and a missing entry comes back as an empty
		/// string, which the properties below treat as unset.
		/// </summary>
		public string GetParameterValue(string name)
		{
			var section = name.Split('.')[0];
			var key = name.Split('.')[1];
			return ldsfile.Read(section, key) ?? "";
		}

		public void SetParameterValue(string name, string value)
		{
			ldsfile.Write(name.Split('.')[0], name.Split('.')[1], value);
		}

		public string Name
		{
			get { return GetParameterValue("General.name"); }
			set { SetParameterValue("General.name", value); }
		}

		public int FontSize
		{
			get
			{
				int size; if (!int.TryParse(GetParameterValue("General.size"), out size)) size = 10;
				return size;
			}

			set { SetParameterValue("General.size", value.ToString()); }
		}

		public string FontName
		{
			get { return GetParameterValue("General.font"); }
			set { SetParameterValue("General.font", value.Trim()); }
		}

		/// <summary>
		/// An empty stored value reads as "/", the same default the CharacterCategorizer uses for
		/// its separator.
		/// </summary>
		public string Separator
		{
			get
			{
				var sep = GetParameterValue("General.separator");
				if (sep == "")
					sep = "/";
				return sep;
			}
			set { SetParameterValue("General.separator", value.Trim()); }
		}

		public string MedialPunctuation
		{
			get { return GetParameterValue("Punctuation.medial"); }
			set { SetParameterValue("Punctuation.medial", value.Trim()); }
		}

		public string Diacritics
		{
			get { return GetParameterValue("Punctuation.diacritics"); }
			set { SetParameterValue("Punctuation.diacritics", value.Trim()); }
		}

		public string FootnoteCallers
		{
			get { return GetParameterValue("Punctuation.footnotes"); }
			set { SetParameterValue("Punctuation.footnotes", value.Trim()); }
		}

		public string VerseSegments
		{
			get { return GetParameterValue("Punctuation.versesegments"); }
			set { SetParameterValue("Punctuation.versesegments", value.Trim()); }
		}

		/// <summary>
		/// Only the exact text "Yes" reads as true; any other value, including a missing one, is
		/// false. RightToLeft below works the same way with "T".
		/// </summary>
		public bool DiacriticsFollow
		{
			get { return GetParameterValue("Punctuation.diacriticsfollow") == "Yes"; }
			set { SetParameterValue("Punctuation.diacriticsfollow", value ? "Yes" : "No"); }
		}

		public bool RightToLeft
		{
			get { return GetParameterValue("General.RTL") == "T"; }
			set { SetParameterValue("General.RTL", value ? "T" : "F"); }
		}

		public string Characters
		{
			get
			{
				// Keys are ordered by the number after "Chr", and a suffix that doesn't parse
				// sorts first. For example, Chr02=b and Chr01=a yield "a\r\nb\r\n", always with a
				// trailing CRLF.
				var chars = from x in ldsfile.ReadSection("Characters").Where(x => x.Key.StartsWith("Chr"))
							orderby SafeParse(x.Key.Substring(3))
							select x.Value;
				return String.Join("\r\n", chars) + "\r\n";
			}

			set
			{
				// Splitting on both CR and LF and dropping empty entries removes blank lines, so
				// numbering restarts densely: "a\r\n\r\nb" writes Chr01=a, Chr02=b, in the
				// two-digit form the CharacterCategorizer reads.
				var lines = value.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
				ldsfile.WriteSection("Characters",
					lines.Select((line, index) => new KeyValuePair<string, string>(string.Format("Chr{0:00}", index + 1), line)));
			}
		}

		/// <summary>
		/// Returns -1 for a suffix that doesn't parse, so such keys sort before all numbered ones.
		/// </summary>
		int SafeParse(string str)
		{
			Int32 val;
			if (Int32.TryParse(str, out val))
				return val;
			else
				return -1;
		}

		public string Errors
		{
			get { return GetParameterValue("General.errors"); }
		}

		/// <summary>
		/// Returns only the first match, or null when there is none.
		/// </summary>
		public MatchRange SearchText(string text, int start, string searchFor,
			bool matchCase, bool ignoreDiacritics, bool matchAtBeginningOfWord, bool matchAtEndOfWord)
		{
			return SearchTextAllNew(text, start, searchFor, matchCase,
								   ignoreDiacritics, matchAtBeginningOfWord, matchAtEndOfWord).FirstOrDefault();
		}

		public IEnumerable<MatchRange> SearchTextAll(string text, int start, string searchFor,
			bool matchCase, bool ignoreDiacritics, bool matchAtBeginningOfWord, bool matchAtEndOfWord)
		{
			return SearchTextAllNew(text, start, searchFor, matchCase,
								   ignoreDiacritics, matchAtBeginningOfWord, matchAtEndOfWord);
		}

		/// <summary>
		/// Lazy iterator: the regex is built only when enumeration starts. Group 1 holds the search
		/// term, and the optional boundary patterns on each side match a neighbouring character
		/// outside it.
		/// </summary>
		public IEnumerable<MatchRange> SearchTextAllNew(string text, int start, string searchFor,
			bool matchCase, bool ignoreDiacritics, bool matchAtBeginningOfWord, bool matchAtEndOfWord)
		{
			StringBuilder regex = new StringBuilder();

			// Match at the start of word
			if (matchAtBeginningOfWord)
			{
				// Gotta separate the word medials into two case, it seems that a question mark can serve
				// as either a word medial or a separate word.
				// indeed, before or not
				regex.AppendFormat("(?:^|[^{0}{1}{2}]|[^{0}{1}][{2}])",
					CharacterCategorizer.BaseCharacterRegex, CharacterCategorizer.DiacriticCharacterRegex,
					CharacterCategorizer.WordMedialCharactersRegex);
			}
			// Group 1 wraps only the term, so the boundary characters consumed around it stay out
			// of the reported range.
			regex.Append("(");
			// Ignore preceding diacritics
			if (ignoreDiacritics && !CharacterCategorizer.DiacriticsFollowBaseCharacters())
			{
				// When diacritics are stored before their base letters, this lets a match absorb
				// the marks in front of its first letter.
				regex.AppendFormat("[{0}]*", CharacterCategorizer.DiacriticCharacterRegex);
			}
			// matchCase && ignoreDiacritics requires not switching to normalized form.
			string normSearchFor = ignoreDiacritics ? searchFor.Normalize(NormalizationForm.FormD) : searchFor;
			// With ignoreDiacritics the term is decomposed first, so a precomposed letter such as
			// "é" becomes "e" plus a combining mark, and the loop drops the mark if the
			// categorizer counts it as a diacritic.
			foreach (char c in normSearchFor)
			{
				if (ignoreDiacritics && CharacterCategorizer.IsDiacritic(c))
					continue; // skip over diacritics.
				string charPattern;
				if (matchCase)
				{
					charPattern = Regex.Escape(c.ToString());
				}
				else
				{
					// Uses the categorizer's case mapping rather than the culture's; a letter with
					// distinct forms becomes a class, e.g. "a" gives "[Aa]".
					char ucChar = CharacterCategorizer.ToUpper(c);
					char lcChar = CharacterCategorizer.ToLower(c);
					if (ucChar != lcChar)
					{
						charPattern = String.Format("[{0}{1}]", Regex.Escape(ucChar.ToString()), Regex.Escape(lcChar.ToString()));
					}
					else
					{
						charPattern = Regex.Escape(lcChar.ToString());
					}
				}

				// Compose regex from scratch
				regex.Append(charPattern);
				// Ignore diacritics.
				if (ignoreDiacritics)
				{
					// Any run of diacritics may follow each letter, so "e" also matches "e"
					// followed by marks.
					regex.AppendFormat("[{0}]*", CharacterCategorizer.DiacriticCharacterRegex);
				}

			}

			regex.Append(")");
			// Match at the end of word

			if (matchAtEndOfWord)
			{
				// Gotta separate the word medials into two case, it seems that a question mark can serve
				// as either a word medial or a separate word.
				// after or not, and the letter following.
				regex.AppendFormat("(?:$|[^{0}{1}{2}]|[{2}][^{0}{1}])",
								   CharacterCategorizer.BaseCharacterRegex, CharacterCategorizer.DiacriticCharacterRegex,
								   CharacterCategorizer.WordMedialCharactersRegex);

			}


			// Multiline lets ^ and $ in the boundary patterns match at line breaks, so line starts
			// and ends count as word edges.
			Regex rx = new Regex(regex.ToString(), RegexOptions.Multiline | RegexOptions.CultureInvariant);
			string normText = null;
			MatchCollection matches;

			// Only the text after start is normalized, so indexes from this branch are relative to
			// that substring and need mapping back; the other branch gets original indexes
			// directly.
			if (ignoreDiacritics)
			{
				// If we are ignoring diacritics we're totally normalizing our text.
				normText = (start > 0 ? text.Substring(start) : text).Normalize(NormalizationForm.FormD);
				matches = rx.Matches(normText);
			}
			else
			{
				matches = rx.Matches(text, start);
			}

			// opos walks the original text and dpos the normalized text; matches arrive in
			// increasing order, so each mapping resumes where the previous one stopped.
			int opos = start;
			int dpos = 0;
			foreach (Match match in matches)
			{
				// We only return a match on the first group
				Capture capture = match.Groups[1];
				int index = capture.Index;
				int length = capture.Length;
				if (!ignoreDiacritics)
				{ // Easy
					yield return new MatchRange(index, length);
					continue;
				}

				//// Not so easy, must adapt positions from the normalized text to
				//// the unnormalized text in two directions

				// First, count the nondiacritic base characters in the normalized text.
				// N.B. DiacriticCulprit is correct, but we use the regular expression,
				// and normalization will only combine Latin characters so the expression still works.
				int bases = 0;
				// Counts base characters in the normalized text from the previous position up to
				// the match start.
				while (dpos < index)
				{
					if (!CharacterCategorizer.IsDiacritic(normText[dpos]))
						bases++;
					dpos++;
				}

				// Second, find our place in the unnormalized text,
				// incrementing whenever we find a base letter until we run out.
				while (bases > 0)
				{
					if (!CharacterCategorizer.IsDiacritic(text[opos]))
						bases--;
					opos++;
				}
				int oindex = opos;

				// Our unnormalized index is at the first base character of our match,
				// so this becomes a start position. Even if our match starts with diacritics.

				// Continue counting nondiacritic base characters
				while (dpos < index + length)
				{
					if (!CharacterCategorizer.IsDiacritic(normText[dpos]))
						bases++;
					dpos++;
				}
				// keep looking for the same number of bases
				while (bases > 0)
				{
					if (!CharacterCategorizer.IsDiacritic(text[opos]))
						bases--;
					opos++;
				}

				// The length counts original characters, so a precomposed letter counts once even
				// though it was two characters after normalization.
				int olength = opos - oindex;

				yield return new MatchRange(oindex, olength);
			}

		}

		/// <summary>
		/// return the offset in the string to the start of the chapter/verse data,
		/// as well as the verse
		/// </summary>
		/// <param name="text">string to be searched</param>
		/// <param name="foundPos">starting offset</param>
		/// <param name="chapter">receives the found chapter number</param>
		/// <param name="verse">receives the found verse number</param>
		/// <param name="verseOffset">receives the offset of the start of the chapter/verse data</param>
		public void FindChapterVerseOffset(string text, int foundPos, out string chapter, out string verse, out int verseOffset)
		{
			// These defaults are returned when no markers precede the position.
			verseOffset = 0;
			verse = "0";
			chapter = "1";
			// Clamps so Substring(foundPos, 3) can always read three characters; text shorter than
			// three makes foundPos negative and the loop never runs.
			if (foundPos + 3 > text.Length)
				foundPos = text.Length - 3;

			// Scans backward and stops at the nearest chapter marker. The first usable verse
			// marker met is the nearest one, and later ones are ignored because verse is no longer
			// "0".
			while (foundPos >= 0)
			{
				if (text[foundPos] != '\\')
				{
					foundPos--;
					continue;
				}
				string curr = text.Substring(foundPos, 3);
				if (curr == @"\c ")
				{
					chapter = GetToken(text, foundPos + 3);
					return;
				}
				// A token not starting with a digit leaves verse at "0", so scanning keeps looking
				// further back, and verseOffset moves to each such marker it meets.
				if (verse == "0" && curr == @"\v ")
				{
					verseOffset = foundPos;
					// might be a verse bridge, get only first number
					string verseref = GetToken(text, foundPos + 3);
					if (verseref.Length > 0 && Char.IsDigit(verseref[0]))
						verse = verseref;
				}
				foundPos--;
			}
		}

		/// <summary>
		/// Returns the characters from pos up to whitespace, a backslash or the end; the result is
		/// empty when pos is already at one of those.
		/// </summary>
		string GetToken(string text, int pos)
		{
			int i = pos;
			for (; i < text.Length; i++)
			{
				char c = text[i];
				if (Char.IsWhiteSpace(c) || c == '\\')
					break;
			}
			return text.Substring(pos, i - pos);
		}

		/// <summary>
		/// Return a string to show the context of the given string in the given text.
		/// Finds the beginning and ending of the nearest words to show of context, and
		/// puts double backslashes around the offending string.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public string StringInContext(string text, int offset, int length)
		{
			// Walking back at most contextSize characters, start ends just after the farthest
			// space seen, on a backslash, which stops the walk, or at 0 when the walk reaches the
			// text start.
			int start = offset;
			for (int j = offset - 1; offset - j <= contextSize; j--)
			{
				if (j <= 0) { start = 0; break; }
				if (text[j] == ' ')
				{
					start = j + 1;
				}
				else if (text[j] == '\\')
				{
					start = j;
					break;
				}
			}
			// good becomes the last space within the window or the first backslash; with neither,
			// it stays at end and post is empty.
			int end = offset + length;
			int good = end;
			for (int j = end; j - end <= contextSize && j < text.Length; j++)
			{
				if (text[j] == ' ')
				{
					good = j;
				}
				else if (text[j] == '\\')
				{
					good = j;
					break;
				}
			}
			string pre = text.Substring(start, offset - start);
			string mid = text.Substring(offset, length);
			string post = text.Substring(end, good - end);
			string j1 = DetermineJoiner(pre, mid);
			string j2 = DetermineJoiner(mid, post);
			// Example: "one two three", offset 4, length 3: the backward walk reaches index 0, so
			// pre is "one "; forward, only the space at 7 qualifies, so post is empty; the result
			// is "one \\two\\" when no joiners apply.
			return pre + j1 + @"\\" + j1 + mid + j2 + @"\\" + j2 + post.TrimEnd();
		}

		/// <summary>
		/// Skips diacritics to find the last base character of first and the first base character
		/// of second; it returns U+200D only when the former is in LeftJoining and the latter in
		/// RightJoining, and otherwise returns an empty string.
		/// </summary>
		private string DetermineJoiner(string first, string second)
		{
			int j1 = first.Length - 1;
			for (; j1 > 0; j1--)
				if (!CharacterCategorizer.IsDiacritic(first[j1]))
					break;
			if (j1 < 0)
				return "";
			if (!IsJoiner(first[j1], LeftJoining))
				return "";
			j1 = 0;
			for (; j1 < second.Length; j1++)
				if (!CharacterCategorizer.IsDiacritic(second[j1]))
					break;
			if (j1 >= second.Length)
				return "";
			if (!IsJoiner(second[j1], RightJoining))
				return "";
			return "\u200D";
		}


		/// <summary>
		/// Reads the table as inclusive low/high pairs until a 0 in a low slot, so every table
		/// passed in must end with that sentinel.
		/// </summary>
		bool IsJoiner(char cc, int[] joining)
		{
			for (int i = 0; joining[i] != 0; i += 2)
			{
				if (cc >= joining[i] && cc <= joining[i + 1])
					return true;
			}
			return false;
		}

		/// <summary>
		/// Reads Chr01, Chr02, … in order and stops at the first empty or missing entry, so a gap
		/// in the numbering hides every later line.
		/// </summary>
		public CharacterCategorizer CharacterCategorizer
		{
			get
			{
				if (characterCategorizer != null)
					return characterCategorizer;
				// Uses the first character of the stored separator, or '/' when it is empty,
				// matching the Separator property's default.
				char punctuationBreaker = GetParameterValue("General.separator").Length > 0 ? GetParameterValue("General.separator")[0] : '/';
				int i = 0;
				string wordForming = "";
				string caseInsensitiveLowers = "";
				string caseInsensitiveUppers = "";
				while (true)
				{
					i++;
					string key = "Chr" + i.ToString("D2");
					string value = GetParameterValue("Characters." + key);
					if (value == "")
						break;

					// Word forming characters are all characters, bars are that plus some punctuation.
					foreach (char c in value)
						if (c != punctuationBreaker)
							wordForming += c;

					// Check case insensitivity
					foreach (string s in value.Split())
					{
						// An entry of exactly three characters with the separator in the middle,
						// e.g. "a/A" with the default separator, is a case pair; it is recorded
						// only when char.ToUpper of the first character differs from the third.
						if (s.Length == 3 && s[1] == punctuationBreaker)
						{
							// there is a separate upper and lower case alternate here.
							char lower = s[0];
							char upper = s[2];
							if (char.ToUpper(lower) != upper)
							{
								// They are in fact different cases.
								caseInsensitiveUppers += lower;
								caseInsensitiveLowers += upper;
							}

						}
					}
				}

				string wordMedialPunctuation = GetParameterValue("Punctuation.medial");
				wordMedialPunctuation += " \u200C \u200D"; // non-joiner and joiner are formatting not punct, but handled like this
				string diacritics = GetParameterValue("Punctuation.diacritics");
				characterCategorizer = new CharacterCategorizer(wordForming, wordMedialPunctuation, diacritics, caseInsensitiveLowers, caseInsensitiveUppers);
				return characterCategorizer;
			}
		}

		// These two tables are required for working out where to put ZWJ in the replace
		// dialog when replacing with a string containing diacritics.
		static int[] LeftJoining =
			{
				0x0628, 0x0628,
				0x062A, 0x062B,
				0x0679, 0x0680,
				0x0646, 0x0646,
				0x06B9, 0x06BD,
				0x0626, 0x0626,
				0x0649, 0x0649,
				0x064A, 0x064A,
				0x0678, 0x0678,
				0x06CC, 0x06CC,
				0x06CE, 0x06CE,
				0x06D0, 0x06D1,
				0x062C, 0x062E,
				0x0681, 0x0687,
				0x06BF, 0x06BF,
				0x0633, 0x0634,
				0x069A, 0x069C,
				0x06FA, 0x06FA,
				0x0635, 0x0636,
				0x069D, 0x06DE,
				0x06FB, 0x06FB,
				0x0637, 0x0638,
				0x069F, 0x069F,
				0x0639, 0x0639,
				0x063A, 0x063A,
				0x06A0, 0x06A0,
				0x06FC, 0x06FC,
				0x0641, 0x0641,
				0x06A1, 0x06A6,
				0x0642, 0x0642,
				0x06A7, 0x06A8,
				0x0645, 0x0645,
				0x0647, 0x0647,
				0x06BE, 0x06BE,
				0x06C1, 0x06C1,
				0x0643, 0x0643,
				0x06AC, 0x06AE,
				0x06AA, 0x06AA,
				0x06A9, 0x06A9,
				0x06AB, 0x06AB,
				0x06AF, 0x06B4,
				0x0644, 0x0644,
				0x06B5, 0x06B8,
				0 };

		/// <summary>
		/// Same layout and terminating 0 as LeftJoining; it has every range of that table plus
		/// further ones, so some characters qualify only as the second letter of a pair.
		/// </summary>
		static int[] RightJoining =
			{
				0x0628, 0x0628,
				0x062A, 0x062B,
				0x0679, 0x0680,
				0x0646, 0x0646,
				0x06B9, 0x06BD,
				0x0626, 0x0626,
				0x0649, 0x0649,
				0x064A, 0x064A,
				0x0678, 0x0678,
				0x06CC, 0x06CC,
				0x06CE, 0x06CE,
				0x06D0, 0x06D1,
				0x062C, 0x062E,
				0x0681, 0x0687,
				0x06BF, 0x06BF,
				0x0633, 0x0634,
				0x069A, 0x069C,
				0x06FA, 0x06FA,
				0x0635, 0x0636,
				0x069D, 0x06DE,
				0x06FB, 0x06FB,
				0x0637, 0x0638,
				0x069F, 0x069F,
				0x0639, 0x0639,
				0x063A, 0x063A,
				0x06A0, 0x06A0,
				0x06FC, 0x06FC,
				0x0641, 0x0641,
				0x06A1, 0x06A6,
				0x0642, 0x0642,
				0x06A7, 0x06A8,
				0x0645, 0x0645,
				0x0647, 0x0647,
				0x06BE, 0x06BE,
				0x06C1, 0x06C1,
				0x0643, 0x0643,
				0x06AC, 0x06AE,
				0x06AA, 0x06AA,
				0x06A9, 0x06A9,
				0x06AB, 0x06AB,
				0x06AF, 0x06B4,
				0x0644, 0x0644,
				0x06B5, 0x06B8,
				0x0622, 0x0623,
				0x0625, 0x0625,
				0x0627, 0x0627,
				0x0671, 0x0673,
				0x0675, 0x0675,
				0x0624, 0x0624,
				0x0648, 0x0648,
				0x0676, 0x0677,
				0x06C4, 0x06CB,
				0x06CF, 0x06CF,
				0x062F, 0x062F,
				0x0630, 0x0630,
				0x0688, 0x0690,
				0x0631, 0x0632,
				0x0691, 0x0699,
				0x0629, 0x0629,
				0x06C0, 0x06C0,
				0x06C2, 0x06C3,
				0x06CD, 0x06CD,
				0x06D2, 0x06D3,
				0 };
		/// <summary>
		/// Lazily yields file names without extension from the settings directory; a file named
		/// just ".lds" gives an empty name and is skipped.
		/// </summary>
		public static IEnumerable<string> GetLanguageNames()
		{
			var dir = ScrTextCollection.SettingsDirectory;
			foreach (var curFile in Directory.GetFiles(dir, "*.lds"))
			{
				var lf = Path.GetFileNameWithoutExtension (curFile);
				if (lf != "")
					yield return lf;
			}
		}
	}

	/// <summary>
	/// Start and Length are in original-text positions. Equality compares both fields, and the hash
	/// is their sum, so (2,3) and (3,2) share a hash but stay unequal; the fields are public and
	/// mutable, so changing one alters the hash.
	/// </summary>
	public class MatchRange
	{
		public int Start;
		public int Length;
		public MatchRange(int start, int length)
		{
			Start = start;
			Length = length;
		}
		public override bool Equals(object obj)
		{
			return obj is MatchRange && ((MatchRange)obj).Start == Start && ((MatchRange)obj).Length == Length;
		}

		public override int GetHashCode()
		{
			return Start + Length;
		}
	}

}
