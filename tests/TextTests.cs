/*
 * Tests two text components. One splits strings into the prefix and suffix they all share and the
 * middles that differ. The other compares each text's letter count with a gate.
 */
using System.Collections.Generic;
using SelneRa.Data;
using Xunit;

namespace SelneRa.Tests
{
    public class TextTests
    {
        [Fact]
        public void CommonAndDiffSplitsSharedPrefixAndSuffix()
        {
            var c = Host.Solve<TextCommonDiff>(("Strings", new[] { "Seg-A01-R", "Seg-B17-R" }));

            Assert.Equal(new object[] { "Seg-", "-R" }, c.Outputs(0));
            Assert.Equal(new object[] { "A01", "B17" }, c.Outputs(1));
        }

        /// <summary>
        /// The suffix is taken from what remains after the prefix, so "aa" and "aaa" give prefix
        /// "aa" and no suffix; empty commons are left out, but empty differences stay.
        /// </summary>
        [Theory]
        [InlineData(new[] { "aa", "aaa" }, new[] { "aa" }, new[] { "", "a" })]
        [InlineData(new[] { "one" }, new[] { "one" }, new[] { "" })]
        [InlineData(new[] { "x1", "y1" }, new[] { "1" }, new[] { "x", "y" })]
        [InlineData(new[] { "abc", "xyz" }, new string[0], new[] { "abc", "xyz" })]
        public void CommonAndDiffLeavesOutEmptyPartsAndNeverOverlaps(string[] strings, string[] commons, string[] differences)
        {
            var c = Host.Solve<TextCommonDiff>(("Strings", strings));

            Assert.Equal(commons, c.Outputs(0));
            Assert.Equal(differences, c.Outputs(1));
        }

        [Fact]
        public void CommonAndDiffWithoutStringsSetsNothing()
        {
            var c = Host.Solve<TextCommonDiff>();

            Assert.Empty(c.Outputs(0));
            Assert.Empty(c.RuntimeMessages);
        }

        [Fact]
        public void DispatchCountsLettersAgainstTheGate()
        {
            // Only letters count: "ab12" has 2, "abc" has 3 and "x" has 1, and only "abc" passes a
            // gate of 3.
            var c = Host.Solve<TextDispatch>(("Text", new[] { "ab12", "abc", "x" }), ("Gate", 3));

            Assert.Equal(new object[] { false, true, false }, c.Outputs(0));
        }

        [Fact]
        public void DispatchDefaultGatePassesEveryTextAndNoTextGivesEmptyList()
        {
            // With no gate given, texts with no letters at all still pass.
            Assert.Equal(new object[] { true, true }, Host.Solve<TextDispatch>(("Text", new[] { "", "1 2" })).Outputs(0));
            Assert.Empty(Host.Solve<TextDispatch>().Outputs(0));
        }
    }
}
