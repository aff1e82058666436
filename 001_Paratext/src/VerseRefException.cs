/*
 * Thrown when text does not parse as a scripture reference.
 */
using System;

namespace Paratext
{
	public class VerseRefException : ApplicationException
	{
		public VerseRefException(string message) : base(message)
		{
		}
	}
}
