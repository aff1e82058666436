/*
 * Runs DiffEngine over two lists and turns its report into a string of
 * Status(source,destination,length) spans, so each case checks both the kind of each span and its
 * indexes. The cases cover a pure insertion, a pure deletion, replacements of unequal length,
 * identical input of characters and of tokens, and empty sides.
 */
using System.Collections.Generic;
using System.Linq;
using DifferenceEngine;
using Paratext;
using Xunit;

namespace Tests.DifferenceEngine
{
    public class DiffEngineTests
    {
        /// <summary>The spans of comparing the characters, as Status(source,destination,length).</summary>
        static string Report(string source, string destination)
        {
            // ProcessDiff runs on the same engine that DiffReport then reads, so the report holds
            // the spans of this one comparison.
            DiffEngine engine = new DiffEngine();
            engine.ProcessDiff(new DiffList<char>(source.ToList()), new DiffList<char>(destination.ToList()), DiffEngineLevel.Medium);
            return string.Join(" ", engine.DiffReport().Select(s => s.Status + "(" + s.SourceIndex + "," + s.DestIndex + "," + s.Length + ")"));
        }

        [Fact]
        public void AnInsertionIsAnAddedSpanBetweenTheKeptRuns()
        {
            // In "abef" to "abcdef", "cd" enters at destination 2 while the source index stays at
            // 2, because no source characters are used up; the last kept run then starts at source
            // 2 and destination 4.
            Assert.Equal("NoChange(0,0,2) AddDestination(2,2,2) NoChange(2,4,2)", Report("abef", "abcdef"));
        }

        [Fact]
        public void ADeletionIsARemovedSpanBetweenTheKeptRuns()
        {
            // This is the mirror of the insertion: "cd" leaves from source 2, and the kept "ef"
            // starts at source 4 and destination 2.
            Assert.Equal("NoChange(0,0,2) DeleteSource(2,2,2) NoChange(4,2,2)", Report("abcdef", "abef"));
        }

        [Fact]
        public void AReplacementCoversBothSidesEquallyAndTheRestFollows()
        {
            // In "axyzd" to "apd", three source characters face one destination character. Replace
            // covers only their common length of 1, and the two characters left over become a
            // DeleteSource at source 2. The second case is the same with an AddDestination.
            Assert.Equal("NoChange(0,0,1) Replace(1,1,1) DeleteSource(2,2,2) NoChange(4,2,1)", Report("axyzd", "apd"));
            Assert.Equal("NoChange(0,0,1) Replace(1,1,1) AddDestination(2,2,2) NoChange(2,4,1)", Report("axd", "apqrd"));
        }

        [Fact]
        public void IdenticalInputIsOneUnchangedSpanOfItemsThatAreEqual()
        {
            Assert.Equal("NoChange(0,0,4)", Report("abcd", "abcd"));
            // The two token lists are built separately, so the single NoChange span comes from
            // tokens that compare equal, not from shared objects.
            List<UsfmToken> one = new List<UsfmToken> { new UsfmToken(UsfmTokenType.Text, null, "In", null), new UsfmToken(UsfmTokenType.Verse, "v", null, null, "1") };
            List<UsfmToken> other = new List<UsfmToken> { new UsfmToken(UsfmTokenType.Text, null, "In", null), new UsfmToken(UsfmTokenType.Verse, "v", null, null, "1") };
            DiffEngine engine = new DiffEngine();
            engine.ProcessDiff(new DiffList<UsfmToken>(one), new DiffList<UsfmToken>(other), DiffEngineLevel.Medium);
            Assert.Equal(DiffResultSpanStatus.NoChange, engine.DiffReport().Single().Status);
        }

        [Fact]
        public void EmptyInputGivesNoSpansOrAllOfTheOtherSide()
        {
            // An empty pair gives no spans, so the joined report is the empty string. When only
            // one side is empty, the result is a single span at index 0 covering the other side's
            // whole length.
            Assert.Equal("", Report("", ""));
            Assert.Equal("AddDestination(0,0,3)", Report("", "abc"));
            Assert.Equal("DeleteSource(0,0,3)", Report("abc", ""));
        }
    }
}
