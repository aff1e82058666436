/*
 * What kind of text a style holds. A style whose entry names no text type keeps the first
 * value, other.
 */
namespace Paratext
{
	public enum ScrTextType
	{
		scOther,
		scTitle,
		scSection,
		scVerseText,
		scNoteText,
		scBackTranslation,
		scTranslationNote
	}
}
