/*
 * Checks ScrParser and UsfmToXml2 against the example project from TestSettings. The parser splits
 * a chapter or book into per-verse USFM, plain text and tokens, cuts verses out of chapter text,
 * caches books, and builds XML from USFM. Each test makes its own parser. Only
 * ACachingParserReadsTheBookAgainOnlyAfterClearCache passes true as the constructor's second
 * argument. Mat1v2 and Mat1v3 are the expected USFM of two whole verses, shared by the tests that
 * look up or cut verses. Each one ends in the space left before the next marker.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using GALBEDEX.ScriptureChecks;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class VerseParsingTests
    {
        const string Mat1v2 = "\\v 2 Abraham became the father of Isaac. Isaac became the father of Jacob. Jacob became the father of Judah and his brothers. ";
        const string Mat1v3 = "\\v 3 Judah became the father of Perez and Zerah by Tamar. ";

        [Fact]
        public void TheVersesOfAChapterAsUsfm()
        {
            // Asking for MAT 1:1 with these flags yields the whole chapter. It starts with a verse
            // 0 holding everything before \v 1 (id, headers, chapter marker, heading and
            // paragraph), then one item per verse.
            List<VerseUsfm> verses = new ScrParser(TestSettings.Example(), false).VerseUsfm(new VerseRef("MAT 1:1"), true, true).ToList();

            Assert.Equal(new[] { "MAT 1:0", "MAT 1:1", "MAT 1:2", "MAT 1:3" }, verses.Select(v => v.VerseRef.ToString()));
            Assert.StartsWith("\\id MAT Example project \\h Matthew \\mt Matthew \\c 1 \\s The genealogy of Jesus \\p", verses[0].Usfm);
            Assert.StartsWith("\\v 1 The book of the genealogy", verses[1].Usfm);
            // A verse's USFM keeps its footnote, markers and all.
            Assert.EndsWith("\\f + \\fr 1:1 \\ft Messiah (Hebrew) and Christ (Greek) both mean \"Anointed One\".\\f* ", verses[1].Usfm);
            Assert.Equal(Mat1v2, verses[2].Usfm);
            Assert.Equal(Mat1v3, verses[3].Usfm);
        }

        [Fact]
        public void TheVersesOfAChapterOrABookAsText()
        {
            ScrParser parser = new ScrParser(TestSettings.Example(), false);

            // The number pairs are book and chapter: here 40 yields Matthew and 41 yields Mark.
            // Chapter 0 yields every verse of the book, across its chapters.
            List<VerseText> chapter = parser.VerseText(40, 3, true).ToList();
            List<VerseText> book = parser.VerseText(41, 0, true).ToList();

            Assert.Equal(new[] { "MAT 3:1", "MAT 3:2", "MAT 3:3" }, chapter.Select(v => v.VerseRef.ToString()));
            // Text drops the markers, so verse text starts after the verse number and keeps its
            // trailing space.
            Assert.Equal("In those days, John the Baptizer came, preaching in the wilderness of Judea, saying, ", chapter[0].Text);
            Assert.Equal("For this is he who was spoken of by Isaiah the prophet, saying, \"The voice of one crying in the wilderness, make ready the way of the Lord.\" ", chapter[2].Text);
            Assert.Equal(new[] { "MRK 1:1", "MRK 1:2", "MRK 2:1", "MRK 2:2" }, book.Select(v => v.VerseRef.ToString()));
            // This overload parses the USFM string it is given, with 40 as its book. The heading
            // and footnote leave no text behind. The last verse has no line break after it, so it
            // gets no trailing space.
            List<VerseText> fromUsfm = parser.VerseText("\\c 1\r\n\\s Heading\r\n\\p\r\n\\v 1 One.\\f + \\ft Note.\\f*\r\n\\v 2 Two.", 40).ToList();
            Assert.Equal(new[] { "One. ", "Two." }, fromUsfm.Select(v => v.Text));
        }

        [Fact]
        public void AVersesTokensAndUsfmExactOrTheNearestEarlierVerse()
        {
            ScrParser parser = new ScrParser(TestSettings.Example(), false);

            // Verse 2 holds only its verse marker and one text token.
            VerseTokens tokens = parser.GetVerseTokens(new VerseRef("MAT 1:2"), true, true);
            Assert.Equal(new[] { UsfmTokenType.Verse, UsfmTokenType.Text }, tokens.Tokens.Select(t => t.Type).ToArray());
            Assert.Equal(Mat1v2, parser.GetVerseUsfm(new VerseRef("MAT 1:2"), true, true).Usfm);
            // With the last flag false, a verse missing from the chapter falls back to the nearest
            // earlier one: MAT 1:7 gives MAT 1:3. With the flag true, the same lookup gives null.
            VerseUsfm nearest = parser.GetVerseUsfm(new VerseRef("MAT 1:7"), true, false);
            Assert.Equal("MAT 1:3", nearest.VerseRef.ToString());
            Assert.Equal(Mat1v3, nearest.Usfm);
            Assert.Null(parser.GetVerseUsfm(new VerseRef("MAT 1:7"), true, true));
            // A chapter the book lacks gives null even when a nearer verse is allowed.
            Assert.Null(parser.GetVerseTokens(new VerseRef("MAT 9:1"), true, false));
        }

        [Fact]
        public void AVerseOrAVerseRangeCutFromAChapter()
        {
            ScrParser parser = new ScrParser(TestSettings.Example(), false);
            // The chapter's raw USFM comes from the project, and start is verse 0 of that chapter,
            // where the text begins.
            string chapter = TestSettings.Example().GetText(new VerseRef("MAT 1:1"), true, true);
            VerseRef start = new VerseRef("MAT 1:0");

            Assert.Equal(Mat1v2, parser.ExtractVerseUsfm(chapter, start, new VerseRef("MAT 1:2")));
            // A reference whose verse is the range "2-3" cuts out both verses as one string.
            Assert.Equal(Mat1v2 + Mat1v3, parser.ExtractVerseUsfm(chapter, start, new VerseRef("MAT", "1", "2-3", ScrVers.English)));
            string range = parser.ExtractVerseRangeUsfm(chapter, start, new VerseRef("MAT 1:2"), new VerseRef("MAT 1:3"));
            Assert.Equal(Mat1v2 + Mat1v3, range);
            // Cutting from verse 1 starts at its marker, leaving the heading before it out.
            Assert.StartsWith("\\v 1 The book", parser.ExtractVerseRangeUsfm(chapter, start, new VerseRef("MAT 1:1"), new VerseRef("MAT 1:2")));
            // A verse absent from the text gives an empty string, not null.
            Assert.Equal("", parser.ExtractVerseUsfm(chapter, start, new VerseRef("MAT 1:7")));
        }

        [Fact]
        public void ACachingParserReadsTheBookAgainOnlyAfterClearCache()
        {
            ScrText scrText = TestSettings.Example();
            // The test edits the example's real book file, so the finally block writes the saved
            // text back even when an assertion fails.
            string file = scrText.FileName(40);
            string before = File.ReadAllText(file);
            ScrParser parser = new ScrParser(scrText, true);
            try
            {
                Assert.Contains("wise men", parser.GetVerseText(new VerseRef("MAT 2:1"), true));
                // After the file changes on disk, the caching parser still answers from the book
                // it read first.
                File.WriteAllText(file, before.Replace("wise men", "magi"));
                Assert.Contains("wise men", parser.GetVerseText(new VerseRef("MAT 2:1"), true));
                // ClearCache drops the held book, so the next lookup reads the file again and sees
                // "magi".
                parser.ClearCache();
                Assert.Contains("magi", parser.GetVerseText(new VerseRef("MAT 2:1"), true));
            }
            finally
            {
                File.WriteAllText(file, before);
            }
        }

        [Fact]
        public void AChecksResultMarksASpanOfATextToken()
        {
            List<ParatextTextToken> tokens = new ScrParser(TestSettings.Example(), false).GetTextTokens(new VerseRef("MAT 3:1"), true, true);
            // The first token holding the word; the reference asserted below shows it is the text
            // of verse 1.
            ParatextTextToken verse = tokens.First(t => t.Text.Contains("wilderness"));

            // The start offset and length within the token's text select exactly the word.
            TextTokenSubstring found = new TextTokenSubstring(verse, verse.Text.IndexOf("wilderness"), "wilderness".Length);
            found.Message = "a word of the list";

            Assert.Equal("MAT 3:1", verse.VerseRef.ToString());
            Assert.Equal("wilderness", found.Text);
            Assert.Equal("wilderness", found.InventoryText);
            // ToString gives the token's text with the span set between double backslashes, then a
            // space and the message.
            Assert.Equal("In those days, John the Baptizer came, preaching in the \\\\wilderness\\\\ of Judea, saying,  a word of the list", found.ToString());
        }

        [Fact]
        public void UsfmToXml2GivesTheXmlOfAChapter()
        {
            // The chapter becomes a usfm root holding book, chapter and para elements, with each
            // verse number on a verse element under the \p paragraph.
            XmlDocument doc = UsfmToXml2.ConvertToXmlDocument(TestSettings.Example(), TestSettings.Example().GetText(new VerseRef("MAT 1:1"), true, true));

            Assert.Equal("usfm", doc.DocumentElement.Name);
            Assert.Equal("MAT", doc.SelectSingleNode("/usfm/book/@id").Value);
            Assert.Equal("1", doc.SelectSingleNode("/usfm/chapter/@number").Value);
            Assert.Equal("The genealogy of Jesus ", doc.SelectSingleNode("/usfm/para[@style='s']").InnerText);
            Assert.Equal(new[] { "1", "2", "3" }, doc.SelectNodes("/usfm/para[@style='p']/verse/@number").Cast<XmlNode>().Select(n => n.Value));
            // A footnote becomes a note element with a caller attribute and one char element per
            // inner marker, in order.
            XmlNode note = doc.SelectSingleNode("/usfm/para[@style='p']/note");
            Assert.Equal("+", note.Attributes["caller"].Value);
            Assert.Equal(new[] { "fr", "ft" }, note.SelectNodes("char/@style").Cast<XmlNode>().Select(n => n.Value));
            Assert.Contains("<char style=\"nd\">Lord</char>", UsfmToXml2.ConvertToXmlString(TestSettings.Example(), TestSettings.Example().GetText(new VerseRef("MAT 3:1"), true, true)));
        }

        [Fact]
        public void UsfmToXml2MarksUnknownAndUnmatchedMarkers()
        {
            // Unrecognized markers get status="unknown" but keep their element kind: char for
            // \zz...\zz* and para for \q9. An end marker with no opening becomes an empty
            // unmatched element at its place.
            string xml = UsfmToXml2.ConvertToXmlString(TestSettings.Example(), "\\p Text \\zz odd\\zz* more\\nd* \\q9 line");

            Assert.Contains("<char style=\"zz\" status=\"unknown\">odd</char>", xml);
            Assert.Contains("more<unmatched marker=\"nd*\" />", xml);
            Assert.Contains("<para style=\"q9\" status=\"unknown\">line</para>", xml);
        }
    }
}
