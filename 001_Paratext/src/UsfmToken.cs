/*
 * Splits a USFM string into a flat list of tokens in document order, and gives each token value
 * equality, a hash and a way back to USFM text. Tokenize walks the string from one backslash to
 * the next. A run without a backslash becomes a Text token with regularized spaces. A marker is
 * looked up with scrText.GetScrTag, whose StyleType and TextProperties choose the token type.
 * Verse, chapter, book and note markers also take the following word as Data.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Paratext
{
	public class UsfmToken
	{
		#region Constructors
		/// ------------------------------------------------------------------------------------
		public UsfmToken(UsfmTokenType type, string marker, string text, string endMarker, params string[] data)
		{
			Type = type;
			Marker = marker;
			Text = text;
			EndMarker = endMarker;
			Data = data;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Breaks a string of USFM into a sequence of tokens.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public static List<UsfmToken> Tokenize(ScrText scrText, string usfm)
		{
			List<UsfmToken> list = new List<UsfmToken>();

			int i = 0;
			while (i < usfm.Length)
			{
				// Find the next symbol
				int endIndex = i < usfm.Length - 1 ? usfm.IndexOf('\\', i + 1) : -1;
				if (endIndex == -1)
					endIndex = usfm.Length;

				if (usfm[i] != '\\')
				{
					string text = usfm.Substring(i, endIndex - i);
					text = RegularizeSpaces(text);
					
					list.Add(new UsfmToken(UsfmTokenType.Text, null, text, null));
					i = endIndex;
				}
				else
				{
					++i;

					// Get the marker (everything up to the next space)
					int index = i;
					// The marker name ends at a backslash, which is not consumed, or at whitespace
					// or '*', which are consumed, e.g. "\v 3" reads "v " and TrimEnd leaves "v",
					// while "\f*" reads "f*".
					while (i < usfm.Length)
					{
						if (usfm[i] == '\\')
							break;
						if (IsNonSemanticWhiteSpace(usfm[i]) || usfm[i] == '*')
						{
							i++;	// Include '*' for Hebrew/Greek explicit markers
							break;
						}
						++i;
					}
					string marker = usfm.Substring(index, i - index).TrimEnd();
					// Don't trim Hebrew/Greek explicit data, which begins with a space and ends with \+w*
					if (!marker.EndsWith("*"))
					{
						// Whitespace after an opening marker is skipped so that the next text or
						// data starts at its first word; after an end marker it stays and becomes
						// part of the following Text token.
						while (i < usfm.Length && IsNonSemanticWhiteSpace(usfm[i]))
							++i;
					}

					// The tag's style type, not the marker spelling, decides the token type; a
					// style type outside the cases below adds no token, so the marker is dropped.
					ScrTag tag = scrText.GetScrTag(marker);
					
					switch (tag.StyleType)
					{
						// scVerse is a flag bit in TextProperties, and GetNextWord moves i past
						// the number, e.g. "\v 12 Text" gives Data ["12"] and leaves i at "Text".
						case ScrStyleType.scCharacterStyle:
							// The marker is for Scripture text (e.g. \v)
							if ((tag.TextProperties & TextProperties.scVerse) > 0)
							{
								// Add a verse number with its data
								list.Add(new UsfmToken(UsfmTokenType.Verse, tag.Marker, null, null, GetNextWord(usfm, ref i)));
							}
							else
							{		// Add a character style
								list.Add(new UsfmToken(UsfmTokenType.Character, tag.Marker, null, tag.Endmarker));
							}
							break;
						case ScrStyleType.scParagraphStyle:
							// Chapter and book markers are paragraph styles with a flag bit set;
							// their number or book id is read as Data in the same way as a verse
							// number.
							if ((tag.TextProperties & TextProperties.scChapter) > 0)
							{
								// Add a chapter number with its data
								list.Add(new UsfmToken(UsfmTokenType.Chapter, tag.Marker, null, null, GetNextWord(usfm, ref i)));
							}
							else if ((tag.TextProperties & TextProperties.scBook) > 0)
							{
								// Add a book with its data
								list.Add(new UsfmToken(UsfmTokenType.Book, tag.Marker, null, null, GetNextWord(usfm, ref i)));
							}
							else
							{
								// Add a new paragraph element
								list.Add(new UsfmToken(UsfmTokenType.Paragraph, tag.Marker, null, tag.Endmarker));
							}
							break;
						// The word after a note marker is its caller, e.g. "\f + text" gives Data
						// ["+"].
						case ScrStyleType.scNoteStyle:
							// Add a footnote style element and its data
							list.Add(new UsfmToken(UsfmTokenType.Note, tag.Marker, null, tag.Endmarker, GetNextWord(usfm, ref i)));
							break;
						case ScrStyleType.scEndStyle:
							// Add an end style
							list.Add(new UsfmToken(UsfmTokenType.End, tag.Marker, null, null));
							break;
						// A marker the lookup does not know is still kept: one ending in '*'
						// becomes an End token, and anything else becomes an Unknown token whose
						// end marker is its name plus '*'.
						case ScrStyleType.scUnknownStyle:
							// Add an unknown type
							if (tag.Marker.EndsWith("*"))
								list.Add(new UsfmToken(UsfmTokenType.End, tag.Marker, null, null));
							else
								list.Add(new UsfmToken(UsfmTokenType.Unknown, tag.Marker, null, tag.Marker + "*"));
							break;
					}
				}
			}

			return list;
		}

		public static string RegularizeSpaces(string str)
		{
			StringBuilder sbRegSpaces = new StringBuilder(str.Length);
			bool lastCharWasSpace = false;
			for (int i = 0; i < str.Length; i++)
			{
				// Control characters such as tab, CR and LF become a space, and a run of
				// whitespace keeps only its first character, e.g. "a\r\n  b" becomes "a b".
				if (str[i] < 32)
				{
					if (!lastCharWasSpace)
						sbRegSpaces.Append(' ');
					lastCharWasSpace = true;
				}
				else if (IsNonSemanticWhiteSpace(str[i]))
				{
					if (!lastCharWasSpace)
						sbRegSpaces.Append(str[i]);
					lastCharWasSpace = true;
				}
				else
				{
					sbRegSpaces.Append(str[i]);
					lastCharWasSpace = false;
				}
			}

			return sbRegSpaces.ToString();
		}

		/// ------------------------------------------------------------------------------------
		private static string GetNextWord(string usfm, ref int index)
		{
			// The word is empty when index already sits on whitespace or a backslash; in every
			// case index ends on the next non-whitespace character.
			int first = index;

			while (index < usfm.Length && !IsNonSemanticWhiteSpace(usfm[index]) && usfm[index] != '\\')
				index++;

			string word = usfm.Substring(first, index - first);

			while (index < usfm.Length && IsNonSemanticWhiteSpace(usfm[index]))
				++index;

			return word;
		}

		private static bool IsNonSemanticWhiteSpace(char c)
		{
			if (c == 0x3000) // Don't treat ideographic space as whitespace (it is semantic in Chinese)
				return false;
			return Char.IsWhiteSpace(c);
		}
		#endregion

		public override bool Equals(object obj)
		{
			UsfmToken token = obj as UsfmToken;
			if (token == null)
				return false;
			// Data arrays are compared item by item, so two tokens are equal only when their type,
			// text, marker, end marker and every data item match.
			if (token.Type != Type || token.Text != Text || token.Marker != Marker || token.EndMarker != EndMarker || token.Data.Length != Data.Length)
				return false;
			for (int i = 0; i < token.Data.Length; ++i)
			{
				if (token.Data[i] != Data[i])
					return false;
			}

			return true;
		}

		/// ------------------------------------------------------------------------------------
		public string ToUsfm()
		{
			StringBuilder builder = new StringBuilder();
			
			if (Text != null)
				builder.Append(Text);
			
			if (Marker != null)
			{
				builder.Append("\\");
				builder.Append(Marker);
				
				// An end marker such as "f*" gets no trailing space, and every data item is
				// followed by one, e.g. marker "v" with Data ["3"] gives "\v 3 ".
				if (!Marker.EndsWith("*"))
					builder.Append(" ");
				
				for (int i = 0; i < Data.Length; i++)
				{
					builder.Append(Data[i]);
					builder.Append(" ");
				}
			}

			return builder.ToString();
		}

		/// ------------------------------------------------------------------------------------
		#region Properties
		/// ------------------------------------------------------------------------------------
		public UsfmTokenType Type;
		
		/// ------------------------------------------------------------------------------------
		public string Marker;
		
		/// ------------------------------------------------------------------------------------
		public string Text;
		
		/// ------------------------------------------------------------------------------------
		public string[] Data;
		
		/// ------------------------------------------------------------------------------------
		public string EndMarker;
		
		/// ------------------------------------------------------------------------------------
		public bool HasData
		{
			get 
			{ 
				// Null Data, or Data made only of blank strings, counts as having no data.
				if (Data == null)
					return false;
				foreach (string str in Data)
				{
					if (str.Trim() != "")
						return true;
				}

				return false;
			}
		}
		#endregion

		/// ------------------------------------------------------------------------------------
		public override int GetHashCode()
		{
			// Hashing ToString stays consistent with Equals, because equal tokens share their text
			// or their marker and data count and so print the same.
			return ToString().GetHashCode();
		}

		/// ------------------------------------------------------------------------------------
		public override string ToString()
		{
			return (Marker == null ? string.Format("{0}", Text) :
				string.Format("[{0}] {1}", Marker, Data.Length));
		}
	}
}
