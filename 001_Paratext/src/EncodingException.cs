/*
 * Thrown when text holds a character that the project's encoding cannot write.
 */
using System;

namespace Paratext
{
	public class EncodingException : ApplicationException
	{
		public readonly char ProblemCharacter;

		public EncodingException(string message, char problemCharacter) : base(message)
		{
			ProblemCharacter = problemCharacter;
		}
	}
}
