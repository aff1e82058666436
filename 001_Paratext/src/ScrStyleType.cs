/*
 * What kind of style a stylesheet marker is. A tag whose entry names no style type keeps the
 * first value, unknown.
 */
namespace Paratext
{
	public enum ScrStyleType
	{
		scUnknownStyle,
		scCharacterStyle,
		scParagraphStyle,
		scNoteStyle,
		scNoteContent,
		scEndStyle
	}
}
