/*
 * What a USFM token is: a marker of one of the style kinds, or text.
 */
namespace Paratext
{
	public enum UsfmTokenType
	{
		Book,
		Chapter,
		Verse,
		Text,
		Paragraph,
		Character,
		Note,
		End,
		Unknown
	}
}
