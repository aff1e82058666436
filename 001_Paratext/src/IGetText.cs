/*
 * A source of scripture text: a book or one chapter as USFM, and notice when text changes.
 */
using System;

namespace Paratext
{
	public interface IGetText
	{
		string GetText(VerseRef vref, bool singleChapter, bool doMapIn);

		event EventHandler<TextChangedEventArgs> TextChanged;
	}
}
