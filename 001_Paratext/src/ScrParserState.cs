/*
 * Follows the state of USFM while a parser walks its tokens one by one: the verse in force, the
 * paragraph, note and character styles open, whether the current text is verse text and whether
 * it is publishable, and the offset of the current token from the start of its verse, counted in
 * the lengths of the tokens' USFM.
 */
using System.Collections.Generic;

namespace Paratext
{
	public class ScrParserState
	{
		private readonly ScrText scrText;
		private readonly List<ScrTag> charTags = new List<ScrTag>();
		private int nextOffset;

		public ScrParserState(ScrText scrText, VerseRef start)
		{
			this.scrText = scrText;
			VerseRef = start.Clone();
		}

		/// <summary>
		/// The verse in force; a verse marker changes it, and a chapter marker moves to verse 0 of
		/// that chapter.
		/// </summary>
		public VerseRef VerseRef { get; private set; }

		public ScrTag ParaTag { get; private set; }

		public ScrTag NoteTag { get; private set; }

		/// <summary>
		/// The innermost character style open, or null.
		/// </summary>
		public ScrTag CharTag
		{
			get { return charTags.Count > 0 ? charTags[charTags.Count - 1] : null; }
		}

		/// <summary>
		/// True just after a paragraph marker.
		/// </summary>
		public bool ParaStart { get; private set; }

		public int VerseOffset { get; private set; }

		/// <summary>
		/// Text in a verse-text paragraph, outside notes and outside character styles of other
		/// text types.
		/// </summary>
		public bool IsVerseText
		{
			get
			{
				return NoteTag == null && ParaTag != null && ParaTag.TextType == ScrTextType.scVerseText
					&& (CharTag == null || CharTag.TextType == ScrTextType.scVerseText);
			}
		}

		/// <summary>
		/// The innermost style open is publishable.
		/// </summary>
		public bool IsPublishable
		{
			get
			{
				ScrTag tag = CharTag ?? NoteTag ?? ParaTag;
				return tag != null && tag.HasTextProperty(TextProperties.scPublishable);
			}
		}

		/// <summary>
		/// Takes in the token at index; tokens must be given in order.
		/// </summary>
		public void UpdateState(List<UsfmToken> tokens, int index)
		{
			UsfmToken token = tokens[index];
			ParaStart = false;
			VerseOffset = nextOffset;
			switch (token.Type)
			{
				case UsfmTokenType.Book:
				case UsfmTokenType.Paragraph:
					ParaTag = scrText.GetScrTag(token.Marker);
					ParaStart = token.Type == UsfmTokenType.Paragraph;
					NoteTag = null;
					charTags.Clear();
					break;
				case UsfmTokenType.Chapter:
					VerseRef = new VerseRef(VerseRef.Book, token.Data[0], "0", VerseRef.Versification);
					ParaTag = scrText.GetScrTag(token.Marker);
					NoteTag = null;
					charTags.Clear();
					VerseOffset = 0;
					break;
				case UsfmTokenType.Verse:
					VerseRef = VerseRef.Clone();
					VerseRef.Verse = token.Data[0];
					NoteTag = null;
					charTags.Clear();
					VerseOffset = 0;
					break;
				case UsfmTokenType.Note:
					NoteTag = scrText.GetScrTag(token.Marker);
					charTags.Clear();
					break;
				case UsfmTokenType.Character:
					charTags.Add(scrText.GetScrTag(token.Marker));
					break;
				case UsfmTokenType.End:
					if (NoteTag != null && NoteTag.Endmarker == token.Marker)
					{
						NoteTag = null;
						charTags.Clear();
					}
					else
						charTags.RemoveAll(t => t.Endmarker == token.Marker);
					break;
			}
			nextOffset = VerseOffset + token.ToUsfm().Length;
		}
	}
}
