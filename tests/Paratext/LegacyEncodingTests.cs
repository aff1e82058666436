/*
 * Reads and writes legacy test projects whose book files are stored as non-Unicode bytes and
 * converted through a mapping: a TECkit source table (LEG), a compiled table (LGT), or a pair of
 * CC tables (CCT). Saves go through PutText under a chapter lock. The tests check the Unicode
 * read, the bytes written back through the reverse mapping, and the failure cases: a character the
 * mapping lacks, output larger than one buffer, and broken mapping files.
 */
using System;
using System.IO;
using System.Linq;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class LegacyEncodingTests
    {
        static ScrText Project(string name)
        {
            // LegacyProjects.Folder must be non-null before a project is opened by name.
            Assert.NotNull(LegacyProjects.Folder);
            return new ScrText(name);
        }

        static void Save(ScrText scrText, string chapter, string usfm)
        {
            // The lock covers one chapter of MAT and is released in finally, so a save that throws
            // leaves no lock behind.
            ITextLock textLock = scrText.ObtainLock("MAT", chapter);
            try
            {
                scrText.PutText("MAT", chapter, true, usfm, textLock);
            }
            finally
            {
                textLock.Release();
            }
        }

        [Fact]
        public void ProjectWithAMappingSourceReadsAsUnicode()
        {
            string chapter = Project("LEG").GetText(new VerseRef("MAT 1:1"), true, true);
            Assert.Equal("\\id MAT Legacy project\r\n\\c 1\r\n\\p\r\n\\v 1 \u025B t\u0254 \u014B\u0254\u0301.\r\n", chapter);
        }

        [Fact]
        public void EditSavedIsWrittenBackAsBytesThroughTheReverseMapping()
        {
            ScrText scrText = Project("LEG");
            VerseRef mat2 = new VerseRef("MAT 2:1");
            string edited = scrText.GetText(mat2, true, true).Replace("s\u025B", "s\u025B \u0254\u0301");

            Save(scrText, "2", edited);

            // Book 40 is Matthew, and FileName gives the path of its file on disk.
            byte[] written = File.ReadAllBytes(scrText.FileName(40));
            // Only eight bytes, starting ten from the end, are compared: the tail of the edited
            // verse. The file's last two bytes are left out of the comparison.
            Assert.Equal(new byte[] { 0x84, (byte)'a', (byte)' ', (byte)'s', 0x80, (byte)' ', 0x83, (byte)'.' },
                written.Skip(written.Length - 10).Take(8).ToArray());
            // A new ScrText reads the file again, so the equality shows a full round trip through
            // both mappings.
            Assert.Equal(edited, new ScrText("LEG").GetText(mat2, true, true));
        }

        [Fact]
        public void CharacterTheMappingLacksIsReportedAndNothingIsWritten()
        {
            ScrText scrText = Project("LEG");
            byte[] before = File.ReadAllBytes(scrText.FileName(40));
            string edited = scrText.GetText(new VerseRef("MAT 1:1"), true, true).Replace("t\u0254", "Stra\u00DFe");

            EncodingException error = Assert.Throws<EncodingException>(() => Save(scrText, "1", edited));

            // The save throws with the file name in the message, and the file's bytes are
            // unchanged, so nothing was written.
            Assert.Equal("Encoding error for " + scrText.FileName(40), error.Message);
            Assert.Equal(before, File.ReadAllBytes(scrText.FileName(40)));
        }

        [Fact]
        public void ProjectWithACompiledTableReadsAndWrites()
        {
            ScrText scrText = Project("LGT");
            VerseRef mat1 = new VerseRef("MAT 1:1");
            string edited = scrText.GetText(mat1, true, true).Replace("t\u0254", "t\u025B\u014B");

            Save(scrText, "1", edited);

            // Each byte is turned into one char, so a byte run can be searched for as a substring
            // of the file.
            Assert.Contains(new byte[] { (byte)'t', 0x80, 0x82, (byte)' ' }.Aggregate("", (s, b) => s + (char)b),
                string.Concat(File.ReadAllBytes(scrText.FileName(40)).Select(b => (char)b)));
            Assert.Equal(edited, new ScrText("LGT").GetText(mat1, true, true));
        }

        [Fact]
        public void ProjectWithCcTablesReadsThroughMapinAndWritesThroughMapout()
        {
            ScrText scrText = Project("CCT");
            VerseRef mat1 = new VerseRef("MAT 1:1");
            string chapter = scrText.GetText(mat1, true, true);
            Assert.Contains("\\v 1 \u201CRepent,\u201D he said.", chapter);
            // With the last argument false, the stored text comes back without mapin applied,
            // showing <<…>> where the Unicode text has curly quotes.
            Assert.Contains("<<Repent,>>", scrText.GetText(mat1, true, false));

            Save(scrText, "1", chapter.Replace("he said", "he said, \u201Cbelieve\u201D"));

            // The new curly quotes are written back through mapout as << and >>.
            Assert.Contains("\\v 1 <<Repent,>> he said, <<believe>>.", File.ReadAllText(scrText.FileName(40)));
        }

        [Fact]
        public void BookLargerThanTheOutputBufferConvertsWhole()
        {
            TECKitWrapper wrapper = new TECKitWrapper("legacy.map", LegacyProjects.Folder);
            // Each of the 20,000 bytes becomes a three-character string, 60,000 characters in all,
            // more than one output buffer holds, so the conversion has to continue until all input
            // is used.
            string text = wrapper.Convert(Enumerable.Repeat((byte)0x84, 20000).ToArray());
            Assert.Equal(string.Concat(Enumerable.Repeat("\u014Bgb", 20000)), text);
        }

        [Fact]
        public void BadMappingFilesAreRefusedWithTheCodesMessage()
        {
            string folder = LegacyProjects.Folder;
            // One file is a source table with a line that can't be read, and the other a compiled
            // file with no usable table; both are refused in the constructor.
            File.WriteAllText(Path.Combine(folder, "bad.map"), "0x80 <> U+ZZZZ\r\n");
            File.WriteAllText(Path.Combine(folder, "bad.tec"), "qMap and then no table");

            Exception source = Assert.Throws<Exception>(() => new TECKitWrapper("bad.map", folder));
            Exception compiled = Assert.Throws<Exception>(() => new TECKitWrapper("bad.tec", folder));

            // The message begins with a letter in parentheses, which differs by the kind of file,
            // then the full path and TECkit's status code. The code is -9 for this source table,
            // and any code is accepted for the compiled file.
            Assert.Equal("(c) " + Path.Combine(folder, "bad.map") + ": Invalid TECkit table (-9)", source.Message);
            Assert.StartsWith("(a) " + Path.Combine(folder, "bad.tec") + ": Invalid TECkit table (", compiled.Message);
        }
    }
}
