/*
 * The character classes of one language, built from the strings its language settings give:
 * word-forming characters, word-medial punctuation, diacritics, and the language's own case pairs
 * as two strings of equal length (the lower case letters and, at the same places, their upper case
 * letters; "A/a" in a language file gives "a" and "A"). Each class string is taken as a list of
 * characters in which white space only separates the entries, so white space is in no class.
 * The three ...Regex properties give the escaped contents of a character class, to be pasted
 * inside [...] or [^...]. Every Unicode non-spacing mark also counts as a diacritic, because
 * search decomposes text (FormD) into base letters and combining marks. ToUpper and ToLower use
 * the language's pairs first and the invariant culture's mapping for any other character.
 */
using System.Globalization;
using System.Text;

namespace GALBEDEX.ScriptureChecks
{
	/// <summary>
	/// Tells which characters of a language form words, join words or are diacritics, and maps
	/// case by the language's own pairs.
	/// </summary>
	public class CharacterCategorizer
	{
		private string diacritics;
		private string caseLowers;
		private string caseUppers;
		private string baseCharacterRegex;
		private string diacriticCharacterRegex;
		private string wordMedialCharactersRegex;

		/// <summary>
		/// caseLowers[i] and caseUppers[i] are the two cases of one letter.
		/// </summary>
		public CharacterCategorizer(string wordFormingChars, string wordMedialPunctuation, string diacritics,
			string caseLowers, string caseUppers)
		{
			this.diacritics = WithoutWhiteSpace(diacritics);
			this.caseLowers = caseLowers;
			this.caseUppers = caseUppers;
			baseCharacterRegex = ClassContents(WithoutWhiteSpace(wordFormingChars));
			diacriticCharacterRegex = ClassContents(this.diacritics) + @"\p{Mn}";
			wordMedialCharactersRegex = ClassContents(WithoutWhiteSpace(wordMedialPunctuation));
		}

		/// <summary>The word-forming characters, as the contents of a regex character class.</summary>
		public string BaseCharacterRegex
		{
			get { return baseCharacterRegex; }
		}

		/// <summary>The diacritics (the language's and all non-spacing marks), as the contents of a
		/// regex character class.</summary>
		public string DiacriticCharacterRegex
		{
			get { return diacriticCharacterRegex; }
		}

		/// <summary>The word-medial punctuation, as the contents of a regex character class.</summary>
		public string WordMedialCharactersRegex
		{
			get { return wordMedialCharactersRegex; }
		}

		/// <summary>
		/// Diacritics are stored after their base character, as Unicode orders combining marks.
		/// </summary>
		public bool DiacriticsFollowBaseCharacters()
		{
			return true;
		}

		/// <summary>True for one of the language's diacritics or any non-spacing mark.</summary>
		public bool IsDiacritic(char c)
		{
			return diacritics.IndexOf(c) >= 0 || char.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;
		}

		/// <summary>The upper case of c by the language's pairs, else by the invariant culture.</summary>
		public char ToUpper(char c)
		{
			int i = caseLowers.IndexOf(c);
			if (i >= 0)
				return caseUppers[i];
			return char.ToUpperInvariant(c);
		}

		/// <summary>The lower case of c by the language's pairs, else by the invariant culture.</summary>
		public char ToLower(char c)
		{
			int i = caseUppers.IndexOf(c);
			if (i >= 0)
				return caseLowers[i];
			return char.ToLowerInvariant(c);
		}

		private static string WithoutWhiteSpace(string s)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in s)
				if (!char.IsWhiteSpace(c))
					result.Append(c);
			return result.ToString();
		}

		/// <summary>
		/// Escapes the characters that have a meaning inside a character class: \ ] [ ^ -.
		/// </summary>
		private static string ClassContents(string chars)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in chars)
			{
				if ("\\][^-".IndexOf(c) >= 0)
					result.Append('\\');
				result.Append(c);
			}
			return result.ToString();
		}
	}
}
