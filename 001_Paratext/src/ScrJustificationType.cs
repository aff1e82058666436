/*
 * How a paragraph style aligns its lines.
 */
namespace Paratext
{
	public enum ScrJustificationType
	{
		scLeft,
		scCenter,
		scRight,
		scBoth
	}
}
