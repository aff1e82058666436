/*
 * What part of the scripture a text token of a check comes from.
 */
namespace GALBEDEX.ScriptureChecks
{
	public enum TextType
	{
		Other,
		Note,
		Verse,
		ChapterNumber,
		VerseNumber
	}
}
