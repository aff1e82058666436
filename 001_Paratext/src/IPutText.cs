/*
 * A place scripture text can be written to: a lock on a book or chapter first, then the text.
 */
namespace Paratext
{
	public interface IPutText
	{
		void PutText(string book, string chapter, bool doMapOut, string usfm, ITextLock textLock);

		ITextLock ObtainLock(string book, string chapter);
	}
}
