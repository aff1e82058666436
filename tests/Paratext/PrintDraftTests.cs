/*
 * Tests of print-draft preparation. Hyphenation puts soft hyphens (U+00AD) at the break points
 * listed in a project's hyphenatedWords.txt. Mapping applies the find-and-replace rules of a
 * project's changes table. Tests that edit or delete project files work on copies made by
 * TestSettings.CopyOfExample, so the shared example stays as it is. Message boxes raised while
 * loading are answered by TestSettings.AnswerMessageBoxes, which fills the list it is given with
 * what each box showed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class PrintDraftTests
    {
        [Fact]
        public void HyphenateSoftHyphensTheWordsOfTheListInParagraphText()
        {
            Hyphenator hyphenator = new Hyphenator();
            // AddWordsFromFile returns true when the example's word list loads.
            Assert.True(hyphenator.AddWordsFromFile(TestSettings.Example()));

            // With false, the project's own book is hyphenated. A later test passes true so that
            // the mapped draft copy is read instead.
            string book = hyphenator.Hyphenate(TestSettings.Example(), new VerseRef("MAT 1:1"), false);

            // The \s heading keeps "genealogy" whole while the same word in paragraph text gets
            // soft hyphens, so hyphenation depends on the marker.
            Assert.Contains("\\s The genealogy of Jesus", book);
            Assert.Contains("the gen\u00ADe\u00ADal\u00ADo\u00ADgy of Jesus", book);
            Assert.Contains("in Beth\u00ADle\u00ADhem of Judea", book);
            // Stripping every U+00AD gives back the chapter text exactly, so hyphenation only
            // inserts soft hyphens.
            Assert.Equal(TestSettings.Example().GetText(new VerseRef("MAT 1:1"), false, true), book.Replace("\u00AD", ""));
        }

        [Fact]
        public void HyphenatedMarkersWrittenTogetherEachAllowHyphenation()
        {
            ScrText scrText = TestSettings.CopyOfExample("HMK", true);
            string words = Path.Combine(scrText.Directory, "hyphenatedWords.txt");
            // A HyphenatedMarkers line naming \q and \p with nothing between them is put first in
            // the word list. Both markers must still count, because the \p text in MAT 1:1 is
            // hyphenated.
            File.WriteAllText(words, "HyphenatedMarkers=\"\\q\\p\"\r\n" + File.ReadAllText(words));
            Hyphenator hyphenator = new Hyphenator();
            hyphenator.AddWordsFromFile(scrText);

            Assert.Contains("the gen\u00ADe\u00ADal\u00ADo\u00ADgy of Jesus", hyphenator.Hyphenate(scrText, new VerseRef("MAT 1:1"), false));
        }

        [Fact]
        public void MapTextAppliesTheProjectsChangesTable()
        {
            TextMapper mapper = new TextMapper();
            // ReadMap loads the example project's changes table, which holds two rules.
            List<RegexReplacement> rules = mapper.ReadMap(TestSettings.Example());

            string mapped = mapper.MapText(rules, TestSettings.Example().GetText(new VerseRef("MAT 1:1"), true, true));

            Assert.Equal(2, rules.Count);
            Assert.Contains("\\f + \\fr 1.1 \\ft Messiah", mapped);
            // Traced: "\fr 1:9 \ft Lord" becomes "\fr 1.9 \ft LORD", while "See 2:3." outside the
            // \fr keeps its colon, so the colon rule is limited to the footnote reference.
            Assert.Equal("\\v 9 See 2:3.\\f + \\fr 1.9 \\ft LORD\\f*", mapper.MapText(rules, "\\v 9 See 2:3.\\f + \\fr 1:9 \\ft Lord\\f*"));
            // The LORD rule also reaches text inside \nd ... \nd* in MAT 3:1.
            Assert.Contains("the way of the \\nd LORD\\nd*", mapper.MapText(rules, TestSettings.Example().GetText(new VerseRef("MAT 3:1"), true, true)));
        }

        [Fact]
        public void HyphenateReadsTheMappedDraftCopyOfTheBook()
        {
            ScrText scrText = TestSettings.CopyOfExample("DRF", true);
            TextMapper mapper = new TextMapper();
            // All of Matthew is mapped and saved as PrintDraft/41MAT-draft.SFM, the file Hyphenate
            // reads when its last argument is true.
            string draft = mapper.MapText(mapper.ReadMap(scrText), scrText.GetText(40));
            Directory.CreateDirectory(Path.Combine(scrText.Directory, "PrintDraft"));
            File.WriteAllText(Path.Combine(scrText.Directory, "PrintDraft", "41MAT-draft.SFM"), draft);
            Hyphenator hyphenator = new Hyphenator();
            hyphenator.AddWordsFromFile(scrText);

            string book = hyphenator.Hyphenate(scrText, new VerseRef("MAT 3:1"), true);

            // The period in "1.1" and the mapped LORD only appear in the draft, so their presence
            // shows the draft was read and then hyphenated.
            Assert.Contains("\\fr 1.1 ", book);
            Assert.Contains("crying in the wil\u00ADder\u00ADness, make ready the way of the \\nd LORD\\nd*", book);
        }

        [Fact]
        public void WithoutAWordListHyphenationIsDisabledAndTheTextUnchanged()
        {
            ScrText scrText = TestSettings.CopyOfExample("NWL", true);
            // Without the word list, AddWordsFromFile shows one "Hyphenation Disabled" box and
            // returns false. loaded starts as true so that the assertion proves the call set it.
            File.Delete(Path.Combine(scrText.Directory, "hyphenatedWords.txt"));
            Hyphenator hyphenator = new Hyphenator();
            bool loaded = true;
            List<string> shown = new List<string>();

            TestSettings.AnswerMessageBoxes("OK", () => { loaded = hyphenator.AddWordsFromFile(scrText); }, shown);

            Assert.Equal(new[] { "Hyphenation Disabled" }, shown);
            Assert.False(loaded);
            // With hyphenation disabled, Hyphenate gives the chapter back unchanged.
            Assert.Equal(scrText.GetText(new VerseRef("MAT 2:1"), false, true), hyphenator.Hyphenate(scrText, new VerseRef("MAT 2:1"), false));
        }

        [Fact]
        public void ABadMappingLineIsReportedAndTheOtherRulesStillApply()
        {
            string table = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            // Four lines: a plain rule, a rule with an unclosed quote, a comment indented by
            // spaces, and a single-quoted regular expression swapping two captured words.
            File.WriteAllText(table, "\"Jesus\" > \"JESUS\"\r\n\"unclosed > \"x\"\r\n  # a comment\r\n'(\\w+) (became)' > '\\2 \\1'\r\n");
            TextMapper mapper = new TextMapper();
            List<RegexReplacement> rules = null;
            List<string> shown = new List<string>();

            TestSettings.AnswerMessageBoxes("OK", () => { rules = mapper.ReadMap(table, Encoding.UTF8); }, shown);
            File.Delete(table);

            // The bad line brings one "Changes Table Error" box but still yields a rule, with a
            // null Find. The comment yields none, so there are three rules. Traced: "Abraham
            // became" turns into "became Abraham" by the third rule, and "Jesus" into "JESUS" by
            // the first.
            Assert.Equal(new[] { "Changes Table Error" }, shown);
            Assert.Equal(3, rules.Count);
            Assert.Null(rules[1].Find);
            Assert.Equal("\\v 2 became Abraham the father of JESUS.", mapper.MapText(rules, "\\v 2 Abraham became the father of Jesus."));
        }
    }
}
