/*
 * Thrown when a book's text does not split into chapters as its \c markers should; Book names the
 * book once a caller knows it.
 */
using System;

namespace Paratext
{
	public class ChapterizationException : ApplicationException
	{
		public string Book;

		public ChapterizationException(string message) : base(message)
		{
		}
	}
}
