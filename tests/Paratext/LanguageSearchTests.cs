/*
 * Searches the test project's Matthew text using the English language settings, checking the case,
 * diacritic and whole-word options, and maps a match back to its chapter, verse and surrounding
 * words. Each search takes the text, a start offset, the pattern and four flags: match case,
 * ignore diacritics, and two word-boundary flags. Results are MatchRange start and length values
 * in the original text. TestSettings.Folder is read first so the settings folder exists before
 * ScrTextCollection is asked for anything.
 */
using System.Collections.Generic;
using System.Linq;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class LanguageSearchTests
    {
        static ScrLanguage English()
        {
            // The discard only forces TestSettings.Folder to be evaluated.
            _ = TestSettings.Folder;
            return ScrTextCollection.GetLanguage("English");
        }

        static string Matthew()
        {
            _ = TestSettings.Folder;
            return ScrTextCollection.Get("TST").GetText(40);
        }

        static List<string> Found(string text, IEnumerable<MatchRange> matches)
        {
            // Each match is turned into the text it covers, so the assertions compare words rather
            // than offsets.
            return matches.Select(m => text.Substring(m.Start, m.Length)).ToList();
        }

        [Fact]
        public void SearchFindsAWordWithAndWithoutCase()
        {
            string text = Matthew();

            Assert.Equal(new[] { "Jesus", "Jesus", "Jesus" }, Found(text, English().SearchTextAll(text, 0, "jesus", false, false, false, false)));
            // With match case on, the lower-case pattern finds nothing, where the case-blind
            // search found three.
            Assert.Empty(English().SearchTextAll(text, 0, "jesus", true, false, false, false));
            Assert.Equal(3, English().SearchTextAll(text, 0, "Jesus", true, false, false, false).Count());
            MatchRange first = English().SearchText(text, 0, "jesus", false, false, false, false);
            Assert.Equal(text.IndexOf("Jesus"), first.Start);
            // SearchText gives the first match at or after the offset, or null when there is none.
            Assert.Null(English().SearchText(text, 0, "Zebulun", false, false, false, false));
        }

        [Fact]
        public void SearchIgnoresDiacriticsOnlyWhenAskedAndGivesPlacesInTheOriginalText()
        {
            string text = Matthew();
            // With diacritics ignored, "Judéa" finds the plain "Judea" in the text; with them
            // respected, it finds nothing.
            Assert.Equal(new[] { "Judea", "Judea" }, Found(text, English().SearchTextAll(text, 0, "Jud\u00E9a", true, true, false, false)));
            Assert.Empty(English().SearchTextAll(text, 0, "Jud\u00E9a", true, false, false, false));

            string accented = "Caf\u00E9 and cafe\u0301 in Jud\u00E9a";
            // Both the composed é and the e followed by a combining acute match "cafe". The second
            // match covers only the four base letters and leaves the combining mark outside.
            Assert.Equal(new[] { "Caf\u00E9", "cafe" }, Found(accented, English().SearchTextAll(accented, 0, "cafe", false, true, false, false)));
            // Offsets count in the original string: "Judéa" starts at 18 and, with a single
            // composed é, is 5 long. Starting at 4 skips "Café".
            Assert.Equal(new MatchRange(18, 5), English().SearchText(accented, 4, "judea", false, true, false, false));
        }

        [Fact]
        public void WholeWordSearchSkipsMatchesInsideWords()
        {
            string text = Matthew();

            // With both word flags on, "Juda" inside "Judah" is skipped. Without them, both
            // occurrences are found even though they sit inside longer words.
            Assert.Empty(English().SearchTextAll(text, 0, "Juda", true, false, true, true));
            Assert.Equal(new[] { "Juda", "Juda" }, Found(text, English().SearchTextAll(text, 0, "Juda", true, false, false, false)));
            Assert.Equal(new[] { "Judah", "Judah" }, Found(text, English().SearchTextAll(text, 0, "judah", false, false, true, true)));
            Assert.Equal(new[] { "Isaac", "Isaac" }, Found(text, English().SearchTextAll(text, 0, "isaac", false, false, true, false)));
            // In "father's", the apostrophe and s continue the word, so "father" is not a whole
            // word there. The final apostrophe of "fathers'" still lets "fathers" match once.
            Assert.Empty(English().SearchTextAll("his father's house", 0, "father", false, false, true, true));
            Assert.Single(English().SearchTextAll("the fathers' house", 0, "fathers", false, false, true, true));
        }

        [Fact]
        public void AMatchGivesItsChapterVerseAndContext()
        {
            string text = Matthew();
            MatchRange match = English().SearchText(text, 0, "wilderness", false, false, true, true);
            string chapter, verse;
            int verseOffset;

            // This gives the chapter and verse that hold the offset, and the offset where that
            // verse's \v marker starts.
            English().FindChapterVerseOffset(text, match.Start, out chapter, out verse, out verseOffset);

            Assert.Equal(new object[] { "3", "1" }, new object[] { chapter, verse });
            Assert.StartsWith("\\v 1 In those days", text.Substring(verseOffset));
            // The context is a few surrounding words, with the match wrapped in double
            // backslashes.
            Assert.Equal("came, preaching in the \\\\wilderness\\\\ of Judea, saying,", English().StringInContext(text, match.Start, match.Length));
            English().FindChapterVerseOffset(text, text.IndexOf("Matthew"), out chapter, out verse, out verseOffset);
            // Text before the first verse, here the book title, is reported as chapter 1, verse 0,
            // at offset 0.
            Assert.Equal(new object[] { "1", "0", 0 }, new object[] { chapter, verse, verseOffset });
        }

        [Fact]
        public void LanguageNamesAreTheLanguageFilesOfTheSettingsFolder()
        {
            _ = TestSettings.Folder;

            Assert.Contains("English", ScrLanguage.GetLanguageNames());
        }
    }
}
