/*
 * Tests a component that turns loose table text into keyed records. Texts are placed at chosen
 * points, read row by row from the top down and left to right within a row, and cut into records
 * of the given column count. Each record is then mapped onto the field names. The two fields
 * beyond the column count receive the two halves of one column, split either at a text separator
 * or at a numeric position. Each cell comes out as an int, a double or plain text.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace SelneRa.Tests
{
    public class DataFetchFromTableTests
    {
        /// <summary>
        /// Only the origin of the text plane matters to the component here, so each cell is just a
        /// position and a string on world XY.
        /// </summary>
        private static TextEntity Text(double x, double y, string text)
        {
            var plane = Plane.WorldXY;
            plane.Origin = new Point3d(x, y, 0);
            return new TextEntity { Plane = plane, PlainText = text };
        }

        /// <summary>
        /// Fields arrive as one semicolon-joined string and are split before solving; the input
        /// names must match the component's own spelling exactly, because Host looks them up by
        /// name.
        /// </summary>
        private static DataFetchFromTable Fetch(TextEntity[] texts, string fields, int columns, int column, string separator) =>
            Host.Solve<DataFetchFromTable>(("TextEntity", texts), ("Fields", fields.Split(';')),
                ("CloumnCount", columns), ("CloumnID", column), ("Separator", separator));

        private static List<Dictionary<string, object>> Records(DataFetchFromTable c) =>
            c.Outputs(1).Cast<Dictionary<string, object>>().ToList();

        [Fact]
        public void TurnsTableTextIntoKeysAndRecords()
        {
            // Three columns and five fields: column 1 is split on "x", so "120x40" fills Width 120
            // and Height 40 as ints, Qty "2" becomes int 2, and Id and Size stay text.
            var c = Fetch(new[]
            {
                Text(0, 100, "A1"), Text(50, 100, "120x40"), Text(100, 100, "2"),
                Text(0, 50, "A2"), Text(50, 50, "90x30"), Text(100, 50, "5")
            }, "Id;Size;Qty;Width;Height", 3, 1, "x");

            Assert.Equal(new object[] { "A1", "A2" }, c.Outputs(0));
            Assert.Equal(new Dictionary<string, object> { ["Id"] = "A1", ["Size"] = "120x40", ["Qty"] = 2, ["Width"] = 120, ["Height"] = 40 }, Records(c)[0]);
            Assert.Equal(new Dictionary<string, object> { ["Id"] = "A2", ["Size"] = "90x30", ["Qty"] = 5, ["Width"] = 90, ["Height"] = 30 }, Records(c)[1]);
        }

        [Fact]
        public void OrdersRowsTopDownThenLeftToRightAndCutsSideBySideRecords()
        {
            // With two columns, the y = 100 texts sorted by x give A1, 3x3, A2, 5x5, which are cut
            // into two records; the lower texts follow as B1, 4x4, C1, 6x6, whatever order the
            // input array had.
            var c = Fetch(new[]
            {
                Text(20, 49.5, "6x6"), Text(10, 49.5, "C1"), Text(5, 50, "4x4"), Text(0, 50, "B1"),
                Text(300, 100, "5x5"), Text(100, 100, "A1"), Text(150, 100, "3x3"), Text(250, 100, "A2")
            }, "Id;Size;Width;Height", 2, 1, "x");

            Assert.Equal(new object[] { "A1", "A2", "B1", "C1" }, c.Outputs(0));
            Assert.Equal(new object[] { "3x3", "5x5", "4x4", "6x6" }, Records(c).Select(r => r["Size"]));
        }

        [Fact]
        public void NumericSeparatorCutsAtPositionAndCellsTakeIntDoubleOrText()
        {
            // Separator "2" is a cut position: column 2 "12ab" becomes Head "12" read as int 12
            // and Tail "ab", while "2.5" comes out as a double.
            var record = Records(Fetch(new[] { Text(0, 0, "K1"), Text(1, 0, "2.5"), Text(2, 0, "12ab") }, "Id;Rate;Code;Head;Tail", 3, 2, "2"))[0];

            Assert.Equal(2.5, record["Rate"]);
            Assert.Equal(12, record["Head"]);
            Assert.Equal("ab", record["Tail"]);
        }

        [Fact]
        public void CellWithoutSeparatorOrShorterThanCutKeepsItWholeWithEmptySecondHalf()
        {
            // "120" has no "x" and "12" is shorter than the cut at 5, so each keeps its whole
            // value in the first half and an empty string in the second, with no runtime message.
            var byText = Fetch(new[] { Text(0, 1, "A1"), Text(1, 1, "120"), Text(0, 0, "A2"), Text(1, 0, "90x30") }, "Id;Size;Width;Height", 2, 1, "x");
            var byPosition = Fetch(new[] { Text(0, 0, "K1"), Text(1, 0, "12") }, "Id;Code;Head;Tail", 2, 1, "5");

            Assert.Equal("", byText.Errors() + byPosition.Errors());
            Assert.Equal(new object[] { 120, "", 90, 30 }, Records(byText).SelectMany(r => new[] { r["Width"], r["Height"] }));
            Assert.Equal(new object[] { 12, "" }, new[] { Records(byPosition)[0]["Head"], Records(byPosition)[0]["Tail"] });
        }

        [Fact]
        public void AsksForTwoMoreFieldsThanColumns()
        {
            // Two fields for two columns breaks the rule that fields equal columns plus two, so
            // the exact message is reported and no keys are written.
            var c = Fetch(new[] { Text(0, 0, "A1"), Text(1, 0, "1x2") }, "Id;Size", 2, 1, "x");

            Assert.Equal("请重新输入初始列数和字段，字段数 = 初始列数 + 2", c.Errors());
            Assert.Empty(c.Outputs(0));
        }
    }
}
