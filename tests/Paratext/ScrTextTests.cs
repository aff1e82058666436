/*
 * Tests of ScrText, a project set up in the shared settings folder. They cover getting a chapter's
 * or a book's text, writing a chapter back under a lock, saving settings, tokenizing USFM, the
 * parser's verse text and text tokens, language files, and books that are deleted or kept in a
 * zip. Several tests work on TST itself, so what one saves is what the next one reads from that
 * project. Others use copies from CopyOfExample and remove them from the collection when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GALBEDEX.ScriptureChecks;
using ICSharpCode.SharpZipLib.Zip;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class ScrTextTests
    {
        [Fact]
        public void GetTextGivesAChaptersUsfm()
        {
            // The result runs from \c 2 up to, but not including, \c 3, and ends with the line
            // break.
            string chapter = TestSettings.Example().GetText(new VerseRef("MAT 2:1"), true, true);
            Assert.StartsWith("\\c 2", chapter);
            Assert.Contains("wise men from the east", chapter);
            Assert.DoesNotContain("\\c 3", chapter);
            Assert.EndsWith("\r\n", chapter);
            // A chapter past the book's end gives only "\r\n", while a book the project lacks
            // gives "".
            Assert.Equal("\r\n", TestSettings.Example().GetText(new VerseRef("MAT 9:1"), true, true));
            Assert.Equal("", TestSettings.Example().GetText(new VerseRef("GEN 1:1"), true, true));
        }

        [Fact]
        public void PutTextWritesTheBookKeepsABackupAndReadsBack()
        {
            ScrText scrText = new ScrText("TST");
            VerseRef mrk2 = new VerseRef("MRK 2:1");
            string before = File.ReadAllText(scrText.FileName(41));
            string edited = scrText.GetText(mrk2, true, true).Replace("Capernaum", "Kafarnaum");

            // The lock on chapter 2 of MRK is taken before PutText and released after it.
            ITextLock textLock = scrText.ObtainLock("MRK", "2");
            scrText.PutText("MRK", "2", true, edited, textLock);
            textLock.Release();

            // A fresh ScrText reads the edit back, chapter 1 is untouched, and the file's previous
            // contents are kept in a .BAK beside it.
            Assert.Equal(edited, new ScrText("TST").GetText(mrk2, true, true));
            Assert.Contains("John the Baptizer prepares", scrText.GetText(new VerseRef("MRK 1:1"), true, true));
            Assert.Equal(before, File.ReadAllText(Path.ChangeExtension(scrText.FileName(41), ".BAK")));
            // Putting chapter 2's text as chapter "1" throws ChapterizationException.
            Assert.Throws<ChapterizationException>(() => scrText.PutText("MRK", "1", true, edited, null));
        }

        [Fact]
        public void SettingsSurviveSaveAndReload()
        {
            ScrText scrText = new ScrText("TST");
            string fullName = scrText.FullName;
            scrText.FullName = "Example project, saved";
            // A space-separated caller list, from which the reloaded project's NthCaller(4) reads
            // "+".
            scrText.SetParameterValue("CallerSequence", "* +");
            scrText.Save();
            // The reload happens before the full name is restored and saved again, so reloaded
            // holds the saved values while TST ends with its original name.
            ScrText reloaded = new ScrText("TST");
            scrText.FullName = fullName;
            scrText.Save();

            Assert.Equal("Example project, saved", reloaded.FullName);
            Assert.Equal("+", reloaded.NthCaller(4));
            Assert.Equal(new[] { 40, 41 }, reloaded.BooksPresentSet.SelectedBookNumbers());
            // The reloaded project keeps only books 40 and 41 and a default font size of 12.
            Assert.Equal(12, reloaded.DefaultFontSize);
        }

        [Fact]
        public void TokenizeAndToUsfmRoundTripTheExample()
        {
            ScrText scrText = TestSettings.Example();
            string usfm = scrText.GetText(40);
            List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, usfm);

            // Joining every token's ToUsfm equals the input after RegularizeSpaces, so tokenizing
            // loses only spacing.
            Assert.Equal(UsfmToken.RegularizeSpaces(usfm), string.Concat(tokens.Select(t => t.ToUsfm())));
            Assert.Equal(UsfmTokenType.Book, tokens[0].Type);
            UsfmToken note = tokens.First(t => t.Type == UsfmTokenType.Note);
            // A footnote token carries its caller "+" as its first data item, together with its
            // end marker.
            Assert.Equal(new[] { "f", "+", "f*" }, new[] { note.Marker, note.Data[0], note.EndMarker });
            Assert.Contains(tokens, t => t.Type == UsfmTokenType.End && t.Marker == "nd*");
            // A marker missing from the stylesheet gives an Unknown token.
            Assert.Equal(UsfmTokenType.Unknown, UsfmToken.Tokenize(scrText, "\\zz text")[0].Type);
        }

        [Fact]
        public void ParserGivesAVersesPlainTextAndAChaptersTextTokens()
        {
            ScrText scrText = TestSettings.Example();
            // Verse text comes without markers and with a trailing space, and Parser() gives text
            // of the same form.
            Assert.Equal("The book of the genealogy of Jesus Christ, the son of David, the son of Abraham. ",
                scrText.GetVerseText(new VerseRef("MAT 1:1"), true));
            Assert.Equal("Now when Jesus was born in Bethlehem of Judea in the days of King Herod, behold, wise men from the east came to Jerusalem, saying, ",
                scrText.Parser().GetVerseText(new VerseRef("MAT 2:1"), true));

            List<ParatextTextToken> tokens = new ScrParser(scrText, false).GetTextTokens(40, 1, true);
            Assert.Equal("1", tokens.Single(t => t.TextType == TextType.ChapterNumber).Text);
            ParatextTextToken note = tokens.First(t => t.TextType == TextType.Note);
            // The first note in chapter 1 belongs to verse 1.
            Assert.Equal("1", note.VerseRef.Verse);
            ParatextTextToken heading = tokens.First(t => t.Text.StartsWith("The genealogy"));
            Assert.Equal(TextType.Other, heading.TextType);
            ParatextTextToken verse2 = tokens.First(t => t.Text.StartsWith("Abraham became"));
            Assert.Equal(TextType.Verse, verse2.TextType);
            Assert.Equal("\\v 2 ".Length, verse2.Offset);
            // Tokens link both ways, so the previous token's NextToken is the token itself.
            Assert.Same(verse2, verse2.PrevToken.NextToken);
        }

        [Fact]
        public void LanguageFileLoadsAndSaves()
        {
            _ = TestSettings.Folder;
            // GetLanguage reads the English language file from the settings folder.
            ScrLanguage english = ScrTextCollection.GetLanguage("English");
            Assert.Equal("English", english.Name);
            Assert.Equal(12, english.FontSize);
            Assert.Contains("z/Z", english.Characters);

            // Save("Copy") writes a new language file. A change to the copy's font size survives a
            // save and reload, and the copy gives "'" as medial punctuation.
            english.Save("Copy");
            ScrLanguage copy = new ScrLanguage("Copy");
            copy.FontSize = 14;
            copy.Save();
            Assert.Equal(14, new ScrLanguage("Copy").FontSize);
            Assert.Equal("'", new ScrLanguage("Copy").MedialPunctuation);
            // A language with no file throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new ScrLanguage("Nowhere"));
        }

        [Fact]
        public void ALanguageFileWithoutASizeGivesTheDefaultSize()
        {
            // A language file with no size line: both the language and a project set to it give a
            // font size of 10.
            File.WriteAllText(Path.Combine(TestSettings.Folder, "NoSize.lds"), "[General]\r\nname=NoSize\r\nfont=DejaVu Sans\r\n");
            ScrText scrText = TestSettings.CopyOfExample("NSZ", true);
            scrText.Language = "NoSize";

            Assert.Equal(10, new ScrLanguage("NoSize").FontSize);
            Assert.Equal(10, scrText.DefaultFontSize);
            ScrTextCollection.Remove(scrText);
        }

        [Fact]
        public void ABookWhoseFileIsGoneIsNoLongerPresent()
        {
            ScrText scrText = TestSettings.CopyOfExample("GON", true);
            // Mark's file is deleted after the copy is made, yet GetText gives "" and
            // BooksPresentSet drops book 41.
            File.Delete(scrText.FileName(41));

            Assert.Equal("", scrText.GetText(new VerseRef("MRK 1:1"), true, true));
            Assert.Equal(new[] { 40 }, scrText.BooksPresentSet.SelectedBookNumbers());
            ScrTextCollection.Remove(scrText);
        }

        [Fact]
        public void ABookIsReadFromAZippedProject()
        {
            string folder = TestSettings.Folder;
            // A Zipped element set to T makes ZIP read its books from ZIP/ZIP.zip, which holds
            // only Mark.
            string ssf = File.ReadAllText(Path.Combine(folder, "TST.ssf"))
                .Replace("<Name>TST</Name>", "<Name>ZIP</Name><Zipped>T</Zipped>");
            File.WriteAllText(Path.Combine(folder, "ZIP.ssf"), ssf);
            Directory.CreateDirectory(Path.Combine(folder, "ZIP"));
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(folder, "ZIP", "ZIP.zip"))))
            {
                zip.PutNextEntry(new ZipEntry("42MRK.SFM"));
                byte[] book = Encoding.UTF8.GetBytes("\\id MRK\r\n\\c 1\r\n\\p\r\n\\v 1 Zipped text.\r\n");
                zip.Write(book, 0, book.Length);
            }

            ScrText zipped = new ScrText("ZIP");
            Assert.Equal("Zipped text. ", zipped.GetVerseText(new VerseRef("MRK 1:1"), true));
            // Matthew is not in the archive and gives "\r\n".
            Assert.Equal("\r\n", zipped.GetText(40));
            // Writing to a zipped project throws ApplicationException.
            Assert.Throws<ApplicationException>(() => zipped.PutText("MRK", null, true, "\\id MRK", null));
        }
    }
}
