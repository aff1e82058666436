/*
 * Tests of RangeToFile, which finds the byte offset of each chapter marker in a book file and
 * reports duplicate or out-of-order chapters. The file is read from disk when no Unzip is given
 * and from the loaded archive otherwise. Offsets are compared with string IndexOf, which matches
 * byte positions only while the text before them is single-byte UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class RangeToFileTests
    {
        /// <summary>
        /// The bytes searched for. "\c" also begins "\cp", which the scan must pass over.
        /// </summary>
        static readonly byte[] ChapterMarker = Encoding.UTF8.GetBytes("\\c");

        static string MatthewFile()
        {
            // Reading Folder makes sure the example project TST is set up and in the collection.
            _ = TestSettings.Folder;
            return ScrTextCollection.Get("TST").FileName(40);
        }

        static string Chapter(RangeToFile range, int chapter)
        {
            // A chapter runs from its start offset to iChapterEndOffset, which is the next
            // chapter's start or, for the last chapter, the file's length.
            int start = range.iChapterOffset(chapter);
            return Encoding.UTF8.GetString(range.Read(start, range.iChapterEndOffset(chapter) - start));
        }

        [Fact]
        public void TheOffsetsOfEachChapterOfABookFile()
        {
            byte[] book = File.ReadAllBytes(MatthewFile());
            string text = Encoding.UTF8.GetString(book);
            RangeToFile range = new RangeToFile(MatthewFile(), null, ChapterMarker, new VerseRef("MAT 1:1"));

            // Chapter 1 starts at 0, so it takes the \id and any other lines before \c 1.
            Assert.Equal(new[] { 0, text.IndexOf("\\c 2"), text.IndexOf("\\c 3") }, new[] { 1, 2, 3 }.Select(range.iChapterOffset));
            Assert.Equal(new[] { text.IndexOf("\\c 2"), text.IndexOf("\\c 3"), book.Length }, new[] { 1, 2, 3 }.Select(range.iChapterEndOffset));
            Assert.Equal(3, range.iMaxChapter());
            Assert.Equal(RangeToFile.ChapterStatus.allOk, range.ChapterOffsetStatus);
            Assert.Equal("NO ERROR", range.ChapterError());
            Assert.StartsWith("\\c 2\r\n\\s The visit of the wise men", Chapter(range, 2));
            // A chapter past the last one gives notFound, cast to int, in place of an offset.
            Assert.Equal((int)RangeToFile.ChapterStatus.notFound, range.iChapterOffset(4));
        }

        [Fact]
        public void TheOffsetsOfEachChapterOfAZippedBookFile()
        {
            byte[] book = File.ReadAllBytes(MatthewFile());
            string zipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
            {
                zip.PutNextEntry(new ZipEntry("41MAT.SFM"));
                zip.Write(book, 0, book.Length);
            }
            Unzip unzip = new Unzip();
            unzip.Load(zipPath);
            RangeToFile range = new RangeToFile("41MAT.SFM", unzip, ChapterMarker, new VerseRef("MAT 1:1"));

            // The offset and chapter text are taken before MyDispose and the file deletion, since
            // reads go through the loaded archive.
            int third = range.iChapterOffset(3);
            string chapter3 = Chapter(range, 3);
            unzip.MyDispose();
            File.Delete(zipPath);

            Assert.Equal(Encoding.UTF8.GetString(book).IndexOf("\\c 3"), third);
            // iSize is the length of the unzipped entry, not of the zip file.
            Assert.Equal(book.Length, range.iSize());
            Assert.StartsWith("\\c 3\r\n\\s John the Baptizer", chapter3);
            Assert.EndsWith("\\nd Lord\\nd*.\"\r\n", chapter3);
        }

        [Fact]
        public void DuplicateOrOutOfOrderChaptersAreReported()
        {
            // The file is never read here. ScanForChapterOffsets is called on bytes directly, the
            // list collects offsets, and bad receives the chapter number at fault.
            RangeToFile range = new RangeToFile("unused", null, ChapterMarker, new VerseRef("MAT 1:1"));
            int bad = 0;

            // Traced: chapters 1, 2, 2 give duplicate with bad = 2.
            Assert.Equal(RangeToFile.ChapterStatus.duplicate, range.ScanForChapterOffsets(Encoding.UTF8.GetBytes("\\c 1\n\\v 1 a\n\\c 2\n\\c 2\n"), new List<int>(), ref bad));
            Assert.Equal(2, bad);
            // Traced: chapters 1, 3, then \cp, which is not a chapter, then 2, which comes after
            // 3, so the result is outOfOrder with bad = 2.
            Assert.Equal(RangeToFile.ChapterStatus.outOfOrder, range.ScanForChapterOffsets(Encoding.UTF8.GetBytes("\\c 1\n\\c 3\n\\cp x\n\\c 2\n"), new List<int>(), ref bad));
            Assert.Equal(2, bad);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".SFM");
            File.WriteAllText(file, "\\id MAT\r\n\\c 1\r\n\\c 2\r\n\\c 2\r\n");
            RangeToFile duplicate = new RangeToFile(file, null, ChapterMarker, new VerseRef("MAT 1:1"));
            // On a real file the duplicated chapter gives the duplicate status in place of an
            // offset, and ChapterError names the chapter.
            Assert.Equal((int)RangeToFile.ChapterStatus.duplicate, duplicate.iChapterOffset(2));
            Assert.Equal("Duplicate chapter number 2", duplicate.ChapterError());
            File.Delete(file);
        }
    }
}
