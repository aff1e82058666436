/*
 * A piece of text that a scripture check looks at; TextTokenSubstring marks spans within one.
 */

namespace GALBEDEX.ScriptureChecks
{
	/// <summary>
	/// A token of text handed to the checks.
	/// </summary>
	public interface ITextToken
	{
		/// <summary>The text of the token.</summary>
		string Text { get; }
	}
}
