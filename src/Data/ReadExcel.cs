/*
 * Reads one worksheet of an .xls, .xlsx or .csv file into a Grasshopper data tree with one branch
 * per kept row. SolveInstance collects the path, sheet index and start offsets and passes them to
 * ProcessExcelFile. ProcessExcelFile opens the file, picks a reader by extension, loads every
 * sheet into a DataSet and selects one table. FilterData then drops the leading rows and columns
 * and every row or column with no content, and BuildDataTree turns each remaining cell into a
 * number or text item through ConvertCell. Any exception on that path becomes an error message on
 * the component instead of output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;

namespace SelneRa.Data
{
    public class ReadExcel : GH_Component
    {
        public ReadExcel()
          : base("ReadExcel", "ReadExcel",
              "Reads Excel files with empty row/column filtering.Xls/xlsx/csv files are accepted.\n读取excel文件数据，支持xls/xlsx/csv格式。",
              "BellaTec", "Data")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "Excel file path.\n文件路径。", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Worksheet", "W", "Worksheet index (default:0).\n工作簿序号，默认0。", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("StartColumn", "SC", "Start column index (default:0).\n开始列，默认0。", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("StartRow", "SR", "Start row index (default:0).\n开始行，默认0。", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Filtered data tree", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = string.Empty;
            int worksheetIndex = 0;
            int startCol = 0, startRow = 0;

            // Without a file path the component stops and sets no output. The three integer inputs
            // keep 0 if they cannot be read, which matches their registered defaults.
            if (!DA.GetData(0, ref filePath)) return;
            DA.GetData(1, ref worksheetIndex);
            DA.GetData(2, ref startCol);
            DA.GetData(3, ref startRow);

            try
            {
                GH_Structure<IGH_Goo> tree = ProcessExcelFile(
                    filePath,
                    worksheetIndex,
                    startCol,
                    startRow
                );
                DA.SetDataTree(0, tree);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        private GH_Structure<IGH_Goo> ProcessExcelFile(
            string filePath,
            int worksheetIndex,
            int startCol,
            int startRow)
        {
            if (!File.Exists(filePath)) throw new FileNotFoundException("File not found");

            // Makes the code-page encodings available to ExcelDataReader, which needs them to
            // decode legacy .xls and .csv text on runtimes where they are not built in.
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Shared for reading and writing, so a workbook still open in a spreadsheet application
            // can be read.
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = CreateExcelReader(stream, filePath))
            {
                // UseHeaderRow = false keeps the sheet's first row as data, so StartRow 0 means
                // the first row of the sheet and no row is used for column names.
                var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration
                {
                    ConfigureDataTable = _ => new ExcelDataTableConfiguration
                    {
                        UseHeaderRow = false
                    }
                });

                if (dataSet.Tables.Count == 0)
                    throw new InvalidOperationException("No sheets found");

                // The worksheet index is zero-based. With three sheets, 0 to 2 are valid and -1 or
                // 3 throw, and SolveInstance reports the exception message as an error.
                if (worksheetIndex < 0 || worksheetIndex >= dataSet.Tables.Count)
                    throw new ArgumentOutOfRangeException("Worksheet index is out of range.");

                DataTable sheet = dataSet.Tables[worksheetIndex];
                DataTable filtered = FilterData(sheet, startCol, startRow);

                return BuildDataTree(filtered);
            }
        }

        private IExcelDataReader CreateExcelReader(Stream stream, string filePath)
        {
            // ToLower makes the match case-insensitive, so "Data.XLSX" gets the OpenXML reader. A
            // path with no extension gives "", which falls to the default case.
            string ext = Path.GetExtension(filePath).ToLower();

            switch (ext)
            {
                case ".xls":
                    return ExcelReaderFactory.CreateBinaryReader(stream);
                case ".xlsx":
                    return ExcelReaderFactory.CreateOpenXmlReader(stream);
                case ".csv":
                    // The CSV reader tries comma, semicolon and tab as separators and uses UTF-8
                    // when it cannot detect the file's encoding.
                    return ExcelReaderFactory.CreateCsvReader(stream, new ExcelReaderConfiguration()
                    {
                        AutodetectSeparators = new[] { ',', ';', '\t' },
                        FallbackEncoding = System.Text.Encoding.UTF8
                    });
                default:
                    throw new NotSupportedException($"Unsupported file format: {ext}");
            }
        }

        private DataTable FilterData(DataTable table, int startCol, int startRow)
        {
            // Negative offsets are clamped to 0 instead of being rejected.
            startCol = Math.Max(startCol, 0);
            startRow = Math.Max(startRow, 0);

            // An offset at or past the last row or column returns an empty table, which
            // BuildDataTree turns into an empty tree rather than an error.
            if (startCol >= table.Columns.Count || startRow >= table.Rows.Count)
                return new DataTable();

            // A row is kept only if it has a non-empty cell at or right of startCol; cells left of
            // startCol do not count. With startRow 2, sheet rows 0 and 1 are skipped and blank
            // rows further down are dropped too, so branch numbers stop matching sheet rows.
            var validRows = table.Rows.Cast<DataRow>()
                                      .Skip(startRow)
                                      .Where(row => row.ItemArray.Skip(startCol).Any(c => !IsEmpty(c)))
                                      .ToList();

            // A column is kept only if some kept row has content in it. A column whose only
            // content lies in skipped rows is therefore dropped.
            var validColIndexes = Enumerable.Range(startCol, table.Columns.Count - startCol)
                                         .Where(colIndex => validRows.Any(row => !IsEmpty(row[colIndex])))
                                         .ToList();

            var newTable = new DataTable();
            // Column names hold the original sheet index as text, e.g. "3" for the fourth column,
            // so gaps remain visible. Cells keep their own type, so numbers are not turned into
            // text in the current culture here.
            foreach (int index in validColIndexes)
                newTable.Columns.Add(index.ToString(), typeof(object));

            // Cells are copied in validColIndexes order, so each value sits under the column named
            // after its sheet index.
            foreach (var row in validRows)
                newTable.Rows.Add(validColIndexes.Select(col => row[col]).ToArray());

            return newTable;
        }

        /// <summary>
        /// Whitespace-only text counts as empty, as do null and DBNull.
        /// </summary>
        private bool IsEmpty(object cell)
        {
            return cell == null ||
                   cell == DBNull.Value ||
                   string.IsNullOrWhiteSpace(cell.ToString());
        }

        private GH_Structure<IGH_Goo> BuildDataTree(DataTable table)
        {
            var structure = new GH_Structure<IGH_Goo>();

            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Branch paths run 0 to n-1 over the filtered rows, not over the sheet's row
                // numbers.
                var path = new GH_Path(i);
                // Each branch gets one item per kept column, including blank cells, which
                // ConvertCell makes empty strings, so every branch has the same length.
                var items = table.Rows[i].ItemArray.Select(c => ConvertCell(c)).ToList();
                structure.AppendRange(items, path);
            }

            return structure;
        }

        private IGH_Goo ConvertCell(object value)
        {
            if (value == null || value is DBNull)
                return new GH_String("");

            // Numbers are written out in the invariant culture, the one they are parsed in.
            // NumberStyles.Any with invariant culture parses "1,234.5" as 1234.5 and also accepts
            // currency signs and exponents; comma decimals such as "1,5" are not read as 1.5.
            if (double.TryParse(
                Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out double numValue))
            {
                return new GH_Number(numValue);
            }

            // Any value that does not parse as a number becomes trimmed text. A DateTime cell, for
            // instance, fails the parse and becomes its ToString text in the current culture.
            return new GH_String(value.ToString().Trim());
        }

        protected override Bitmap Icon => Properties.Resources.readexcel;

        public override Guid ComponentGuid => new Guid("700F1C3F-7483-40E6-825B-6A04F0170D33");
    }
}
