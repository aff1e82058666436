/*
 * What a token of a difference is: unchanged, added in the new text, or removed from the old one.
 */
namespace Paratext.UsfmDiff
{
	/// <summary>
	/// The operation of a DiffToken.
	/// </summary>
	public enum DiffTokenOps
	{
		None,
		Add,
		Remove
	}
}
