/*
 * Unit tests of the model's rules. They cover verse references, the canon's book numbers, book
 * sets, splitting a book into chapters, stylesheet lookups, text locks and escaped user names.
 * Most values are built in memory. The stylesheet test reads the example usfm.sty beside the test
 * binaries, plus a custom file written to a temporary folder. The lock test goes through the
 * static ScrTextLock.ObtainLock under the project name "LCK", so its locks are not tied to any
 * ScrText object.
 */
using System.Collections.Generic;
using System.IO;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class ModelRulesTests
    {
        [Fact]
        public void VerseRefParsesComparesAndOverlapsBridges()
        {
            // The lower-case "mat" still parses, giving book 40, MAT. The verse text "5a" is split
            // into number 5 and segment "a". ToString gives back the upper-case form.
            VerseRef mat = new VerseRef("mat 3:5a");
            Assert.Equal(new object[] { 40, "MAT", 3, "5a", 5, "a" },
                new object[] { mat.BookNum, mat.Book, mat.ChapterNum, mat.Verse, mat.VerseNum, mat.Segment });
            Assert.Equal("MAT 3:5a", mat.ToString());
            // Clone gives an equal reference. The same verse without its segment is not equal, so
            // equality includes the segment.
            Assert.Equal(mat, mat.Clone());
            Assert.NotEqual(new VerseRef("MAT 3:5"), mat);
            // BBBCCCVVV leaves the segment out, so 3:5 and 3:5a compare equal. BBBCCCVVVS keeps
            // it, so 3:5 sorts before 3:5a.
            Assert.Equal(0, new VerseRef("MAT 3:5").BBBCCCVVV().CompareTo(mat.BBBCCCVVV()));
            Assert.True(new VerseRef("MAT 3:5").BBBCCCVVVS().CompareTo(mat.BBBCCCVVVS()) < 0);
            // The comparison operators work across chapters: 3:6 is above 3:5a and 2:9 is below
            // it.
            Assert.True(new VerseRef("MAT 3:6") >= mat && new VerseRef("MAT 2:9") <= mat);

            // A bridge 4-6 in chapter 3, built from separate book, chapter and verse strings with
            // English versification. 3:5a lies inside it. 3:7 lies past its end. 4:5 has a verse
            // number inside the range but another chapter. So only the first overlaps.
            VerseRef bridge = new VerseRef("MAT", "3", "4-6", ScrVers.English);
            Assert.True(VerseRef.AreOverlappingVersesRanges(bridge, mat));
            Assert.False(VerseRef.AreOverlappingVersesRanges(bridge, new VerseRef("MAT 3:7")));
            Assert.False(VerseRef.AreOverlappingVersesRanges(bridge, new VerseRef("MAT 4:5")));
            // A null chapter with verse "0" gives chapter 0 instead of an exception.
            Assert.Equal(0, new VerseRef("MRK", null, "0", ScrVers.English).ChapterNum);
            // LastChapter is 28 for Matthew with this reference's versification.
            Assert.Equal(28, mat.LastChapter);

            // An unknown book id, and a reference with a chapter but no verse, both throw
            // VerseRefException.
            Assert.Throws<VerseRefException>(() => new VerseRef("XYZ 1:1"));
            Assert.Throws<VerseRefException>(() => new VerseRef("MAT 1"));
        }

        [Fact]
        public void CanonNumbersBooksAndBookSetKeepsThemAsZerosAndOnes()
        {
            // Book numbers start at 1 for GEN, and REV is 66. An unknown id gives 0 instead of
            // throwing. TOB counts as neither Old nor New Testament.
            Assert.Equal("GEN", Canon.BookNumberToId(1));
            Assert.Equal(66, Canon.BookIdToNumber("REV"));
            Assert.Equal(0, Canon.BookIdToNumber("ZZZ"));
            Assert.True(Canon.IsBookOT("MAL") && Canon.IsBookNT("MAT"));
            Assert.False(Canon.IsBookOT("TOB") || Canon.IsBookNT("TOB"));

            // The string holds one digit per book, starting at book 1, so "0101" selects books 2
            // and 4. Adding LEV (3) gives "0111", adding 6 gives "011101", and removing 4 gives
            // "011001". The string grows to the highest book added.
            BookSet books = new BookSet("0101");
            books.Add("LEV");
            books.Add(6);
            books.Remove(4);
            Assert.Equal("011001", books.Books);
            Assert.Equal(new[] { 2, 3, 6 }, books.SelectedBookNumbers());
            // Book 40 lies far past the string's end and reads as not selected.
            Assert.False(books.IsSelected(40));
        }

        [Fact]
        public void BooksSplitIntoChaptersAtTheirChapterMarkers()
        {
            // Text before the first \c stays with chapter 1. The absent chapter 2 becomes an empty
            // entry, so entry i holds chapter i+1: chapters 1 and 3 give three entries with the
            // middle one empty.
            List<string> chapters = ScrText.SplitIntoChapters("\\id MAT\r\n\\c 1 \\v 1 a\r\n\\c 3 \\v 1 c\r\n");
            Assert.Equal(new[] { "\\id MAT\r\n\\c 1 \\v 1 a\r\n", "", "\\c 3 \\v 1 c\r\n" }, chapters);
            // Text with no chapter marker comes back whole as a single entry.
            Assert.Equal(new[] { "\\id MAT only" }, ScrText.SplitIntoChapters("\\id MAT only"));
            // A repeated chapter number, or a \c followed by something that is not a number,
            // throws ChapterizationException.
            Assert.Throws<ChapterizationException>(() => ScrText.SplitIntoChapters("\\c 2 a \\c 2 b"));
            Assert.Throws<ChapterizationException>(() => ScrText.SplitIntoChapters("\\c x a"));
        }

        [Fact]
        public void StylesheetLooksUpMarkersEndMarkersAndCustomStyles()
        {
            // The folder is deleted straight after the constructor, so the stylesheet must read
            // the custom file completely while it is built.
            string dir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string custom = Path.Combine(dir, "custom.sty");
            File.WriteAllText(custom, "\\Marker p\n\\TextType Section\n\\StyleType Paragraph\n\n\\Marker zz\n\\StyleType Character\n");
            string usfmSty = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "example", "usfm.sty");
            // The custom file changes p's text type to Section and adds zz as a character style on
            // top of usfm.sty.
            ScrStylesheet stylesheet = new ScrStylesheet(usfmSty, custom);
            Directory.Delete(dir, true);

            Assert.Equal(ScrTextType.scSection, stylesheet.GetTag("p").TextType);
            Assert.Equal(ScrStyleType.scEndStyle, stylesheet.GetTag("f*").StyleType);
            // The custom character style zz gets the end marker "zz*", and looking that up gives
            // an end style.
            Assert.Equal("zz*", stylesheet.GetTag("zz").Endmarker);
            Assert.Equal(ScrStyleType.scEndStyle, stylesheet.GetTag("zz*").StyleType);
            Assert.True(stylesheet.GetTag("id").HasTextProperty(TextProperties.scBook));
            Assert.True(stylesheet.GetTag("v").HasTextProperty(TextProperties.scVerse));
            // An unknown marker still yields a tag with the unknown style type. GetTagIndex
            // reports -1 even after this lookup, so that tag is not found by index.
            ScrTag unknown = stylesheet.GetTag("qq");
            Assert.Equal(new object[] { ScrStyleType.scUnknownStyle, "qq" }, new object[] { unknown.StyleType, unknown.Marker });
            Assert.Equal(-1, stylesheet.GetTagIndex("qq"));
            // A known marker's tag is the very object stored at its index in Tags.
            Assert.Same(stylesheet.Tags[stylesheet.GetTagIndex("v")], stylesheet.GetTag("v"));
        }

        [Fact]
        public void ALockIsGivenUpOnRequestUnlessItsHolderRefuses()
        {
            // Null as the chapter locks the whole book. A later request raises LockRequested on
            // the holder, and setting Cancel keeps the lock.
            ITextLock book = ScrTextLock.ObtainLock("LCK", "MAT", null);
            bool refuse = true;
            book.LockRequested += (s, e) => e.Cancel = refuse;
            // While the holder refuses, a chapter lock inside the locked book gives null. A lock
            // on another book is still granted.
            Assert.Null(ScrTextLock.ObtainLock("LCK", "MAT", "2"));
            ITextLock other = ScrTextLock.ObtainLock("LCK", "MRK", "2");
            Assert.NotNull(other);
            refuse = false;
            // Once the handler stops cancelling, the same request succeeds, so the book lock has
            // been given up.
            ITextLock chapter = ScrTextLock.ObtainLock("LCK", "MAT", "2");
            Assert.NotNull(chapter);
            chapter.Release();
            other.Release();
            // With both chapter-level locks released, a lock on the whole project (null book and
            // chapter) can be had.
            Assert.NotNull(ScrTextLock.ObtainLock("LCK", null, null));
        }

        [Fact]
        public void SafeUserNamesEscapeBracketsAndComeBack()
        {
            // The safe name contains no "(", and NameFromSafeName restores the input exactly,
            // spaces and '#' included.
            string safe = ParatextUser.SafeNameFromName("Ann (Lee) #2");
            Assert.DoesNotContain("(", safe);
            Assert.Equal("Ann (Lee) #2", ParatextUser.NameFromSafeName(safe));
        }
    }
}
