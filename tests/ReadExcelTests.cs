/*
 * Tests a spreadsheet reader that takes a file path plus an optional sheet, start row and start
 * column. It reads .xlsx, .xls and .csv files from the data folder beside the test binaries. It
 * returns a tree with one branch per row. Missing files, other extensions and bad sheet indexes
 * are reported as runtime messages.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using SelneRa.Data;
using Xunit;

namespace SelneRa.Tests
{
    public class ReadExcelTests
    {
        private static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        private static ReadExcel Read(string file, params (string Input, object Value)[] inputs) =>
            Host.Solve<ReadExcel>(new[] { ("FilePath", (object)Data(file)) }.Concat(inputs).ToArray());

        /// <summary>
        /// Also checks that branch paths run {0}, {1}, ... with no gaps; numbers become doubles and
        /// anything else must be a GH_String, or the cast throws.
        /// </summary>
        private static object[][] Rows(ReadExcel c)
        {
            var tree = c.Output<GH_Structure<IGH_Goo>>(0);
            Assert.Equal(Enumerable.Range(0, tree.Paths.Count).Select(i => new GH_Path(i)), tree.Paths);
            return tree.Branches.Select(b => b.Select(g => g is GH_Number n ? (object)n.Value : ((GH_String)g).Value).ToArray()).ToArray();
        }

        [Fact]
        public void ReadsChosenSheetWithoutBlankRowsAndColumns()
        {
            var c = Read("rings.xlsx", ("Worksheet", 1));

            Assert.Empty(c.RuntimeMessages);
            Assert.Equal(new[] { new object[] { "M24", 360.0 }, new object[] { "M30", 420.25 }, new object[] { "total", 780.25 } }, Rows(c));
        }

        [Theory]
        [InlineData("rings.xlsx")]
        [InlineData("rings.xls")]
        [InlineData("rings.csv")]
        public void EachFormatGivesNumbersAsNumbersAndTrimmedText(string file)
        {
            // The three formats must give identical rows, with numbers as doubles such as 3450.0
            // rather than as text.
            Assert.Equal(new[]
            {
                new object[] { "Name", "Radius", "Count" },
                new object[] { "Inner", 3450.0, 20.0 },
                new object[] { "Outer", 3850.5, 1234.5 }
            }, Rows(Read(file)));
        }

        [Fact]
        public void NumbersKeepTheirDecimalsInACommaCulture()
        {
            // de-DE writes decimals with a comma, so this checks that 420.25 survives that
            // culture; the finally block puts the thread's culture back for later tests.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new object[] { "M30", 420.25 }, Rows(Read("rings.xlsx", ("Worksheet", 1)))[1]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReadsWorkbookHeldOpenForWritingElsewhere()
        {
            var copy = Path.GetTempFileName() + ".xlsx";
            File.Copy(Data("rings.xlsx"), copy);
            // The stream shares ReadWrite, so the reader must open the file while another handle
            // can still write; the copy is deleted only after that stream is closed.
            using (new FileStream(copy, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                Assert.Equal("", Host.Solve<ReadExcel>(("FilePath", copy)).Errors());
            }
            File.Delete(copy);
        }

        [Fact]
        public void StartRowAndColumnSkipCellsBeforeThem()
        {
            // StartRow 1 drops the header row and StartColumn 2 drops the Name column in this
            // file; a start row past the data gives an empty tree, not an error.
            Assert.Equal(new[] { new object[] { 3450.0, 20.0 }, new object[] { 3850.5, 1234.5 } },
                Rows(Read("rings.xlsx", ("StartRow", 1), ("StartColumn", 2))));
            Assert.Empty(Rows(Read("rings.xlsx", ("StartRow", 10))));
        }

        [Fact]
        public void ReportsMissingFileUnsupportedFormatAndWorksheetOutOfRange()
        {
            var text = Path.GetTempFileName() + ".txt";
            File.WriteAllText(text, "a;b");

            Assert.Equal("File not found", Read("missing.xlsx").Errors());
            Assert.Equal("Unsupported file format: .txt", Host.Solve<ReadExcel>(("FilePath", text)).Errors());
            Assert.Contains("Worksheet index is out of range.", Read("rings.xlsx", ("Worksheet", 9)).Errors());
            File.Delete(text);
        }
    }
}
