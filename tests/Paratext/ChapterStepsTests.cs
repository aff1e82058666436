/*
 * Checks VerseRef's chapter and book steps. Each successful step lands on verse 1 of the new
 * chapter and returns true. At the first and last books of the canon, a step that would leave the
 * canon returns false and leaves the reference unchanged, verse included.
 */
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class ChapterStepsTests
    {
        [Fact]
        public void ChapterStepsCrossIntoTheNextOrPreviousBookAndStopAtTheEndsOfTheCanon()
        {
            VerseRef reference = new VerseRef("MAT 27:5");
            Assert.True(reference.NextChapter());
            Assert.Equal("MAT 28:1", reference.ToString());
            // From MAT 28, the last chapter of the book, NextChapter crosses into chapter 1 of the
            // next book.
            Assert.True(reference.NextChapter());
            Assert.Equal("MRK 1:1", reference.ToString());
            Assert.True(reference.PreviousChapter());
            Assert.Equal("MAT 28:1", reference.ToString());
            Assert.True(reference.NextBook());
            Assert.Equal("MRK 1:1", reference.ToString());
            // PreviousBook goes to chapter 1 of the previous book, not to its last chapter.
            Assert.True(reference.PreviousBook());
            Assert.Equal("MAT 1:1", reference.ToString());

            VerseRef first = new VerseRef("GEN 1:4");
            Assert.False(first.PreviousChapter());
            Assert.False(first.PreviousBook());
            Assert.Equal("GEN 1:4", first.ToString());
            // The last book is taken from Canon.LastBook rather than named, so this check follows
            // wherever the canon ends.
            VerseRef last = new VerseRef(Canon.BookNumberToId(Canon.LastBook) + " 1:1");
            Assert.False(last.NextChapter());
            Assert.False(last.NextBook());
            Assert.Equal(Canon.BookNumberToId(Canon.LastBook) + " 1:1", last.ToString());
        }
    }
}
