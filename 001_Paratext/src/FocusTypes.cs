/*
 * The kind of focus that FocusSharer shares between programs; the focus message carries it in
 * its wParam, so a receiver can ignore kinds it does not handle.
 */
namespace Paratext
{
	public enum FocusTypes
	{
		ScriptureReferenceFocus = 1
	}
}
