/*
 * Carries the book, chapter and text lock of a change to event handlers. The three fields are set
 * once in the constructor and are readonly, so a handler cannot reassign them.
 */
using System;

namespace Paratext
{
	/// <summary>
	/// Argument to the event IGetText.TextChanged.
	/// </summary>
	public class TextChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Creates new instance of the event argument. Some of the fields are readonly to
		/// ensure immutability of the event argument itself.
		/// </summary>
		/// <param name="book">Book with changes</param>
		/// <param name="chapter">Chapter with changes</param>
		/// <param name="textLock">Text lock for the text that has been changed.</param>
		public TextChangedEventArgs(string book, string chapter, ITextLock textLock)
		{
			Book = book;
			Chapter = chapter;
			TextLock = textLock;
		}
		public readonly string Book;
		public readonly string Chapter;
		public readonly ITextLock TextLock;
	}
}
