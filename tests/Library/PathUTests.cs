using ElleTro.Library;
using Xunit;

namespace Tests.Library
{
    public class PathUTests
    {
        [Fact]
        public void CombineJoinsWithOneSeparatorAndBmeSplits()
        {
            Assert.Equal("a/b/c", PathU.Combine("a/", "/b", "c"));
        }
    }
}
