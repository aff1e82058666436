/*
 * ScriptureSelection records a selection inside one verse as a verse reference, the selected text
 * and a start position within that verse. It gives selections a total order for sorting: by verse,
 * then by start position, then by text. One constructor turns a raw offset into a text into that
 * start position by leaving carriage returns out of the count.
 */
namespace Paratext.ScriptureEditor
{
	using System;

	public class ScriptureSelection : IComparable<ScriptureSelection>
	{
		VerseRef verseRef;
		string selectedText;
		int startPosition;

		public ScriptureSelection()
		{
			verseRef = null;
			selectedText = "";
			startPosition = 0;
		}

		/// <summary>
		/// Make a VerseSelection with a zero length selection
		/// </summary>
		public ScriptureSelection(VerseRef verseRef)
		{
			VerseRef = verseRef;
			SelectedText = "";
			StartPosition = 0;
		}
		public ScriptureSelection(VerseRef verseRef, string selectionText, int startPosition)
		{
			this.VerseRef = verseRef;
			this.SelectedText = selectionText;
			this.StartPosition = startPosition;
		}

		/// <summary>
		/// Create a new ScriptureSelection
		/// </summary>
		/// <param name="verseRef">the verse ref</param>
		/// <param name="selectionText">the actual text selected</param>
		/// <param name="text">a verse of text from 0..? - includes carriage returns </param>
		/// <param name="verseOffset">the start of the verse in the text string</param>
		/// <param name="offset">the offset from the start of the verse</param>
		public ScriptureSelection(
			VerseRef verseRef,
			string selectionText,
			string text,
			int verseOffset,
			int offset)
		{
			// Each '\r' between the verse start and the offset is subtracted: for verseOffset 10,
			// offset 20 and one '\r' at index 15, StartPosition is 20 - 10 - 1 = 9.
			int offsetDelta = 0;
			for (int i = verseOffset; i < offset; ++i)
			{
				if (text[i] == '\r')
					++offsetDelta;
			}

			StartPosition = offset - verseOffset - offsetDelta;
			this.VerseRef = verseRef;
			this.SelectedText = selectionText;
		}

		public VerseRef VerseRef
		{
			get{return verseRef;}
			set{verseRef = value;}
		}

		public string SelectedText
		{
			get{return selectedText;}
			set{selectedText = value;}

		}

		public int StartPosition
		{
			get{return startPosition;}
			set{startPosition = value;}
		}


		public int CompareTo(ScriptureSelection other)
		{
			int ret;
			// A selection with no verse reference compares equal to any other, so it has no
			// defined place in a sort.
			if (this.VerseRef == null || other.VerseRef == null)
				return 0;

			ret = this.VerseRef.CompareTo(other.VerseRef);
			if (ret != 0) return ret;

			ret = this.StartPosition.CompareTo(other.StartPosition);
			if (ret != 0) return ret;

			ret = this.SelectedText.CompareTo(other.SelectedText);
			return ret;
		}

		public override string ToString()
		{
			return VerseRef + ": " + SelectedText + "[" + StartPosition.ToString() + "]";
		}
	}
}
