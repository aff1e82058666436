/*
 * One piece of text found by a scripture check's walk through a chapter: its text, its verse and
 * offset in the verse's USFM, the paragraph, note and character styles it is in, what kind of
 * text it is, and its neighbours. The parser also tells whether it starts a paragraph or a note,
 * which nothing reads.
 */
using GALBEDEX.ScriptureChecks;

namespace Paratext
{
	public class ParatextTextToken : ITextToken
	{
		public ParatextTextToken(string text, VerseRef vref, int offset, ScrTag paraTag, ScrTag noteTag, ScrTag charTag,
			TextType type, bool isParaStart, bool isNoteStart)
		{
			Text = text;
			VerseRef = vref;
			Offset = offset;
			ParaTag = paraTag;
			NoteTag = noteTag;
			CharTag = charTag;
			TextType = type;
		}

		public string Text { get; private set; }

		public VerseRef VerseRef { get; private set; }

		public int Offset { get; private set; }

		public ScrTag ParaTag { get; private set; }

		public ScrTag NoteTag { get; private set; }

		public ScrTag CharTag { get; private set; }

		public TextType TextType { get; private set; }

		/// <summary>
		/// The locale of text not in the project's language, such as a figure's file name.
		/// </summary>
		public string Locale { get; set; }

		public ParatextTextToken PrevToken { get; set; }

		public ParatextTextToken NextToken { get; set; }
	}
}
