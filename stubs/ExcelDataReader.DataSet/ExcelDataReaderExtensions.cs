// Working replacement for ExcelDataReader.DataSet (not served here), written from its one caller,
// ReadExcel: every sheet the reader yields becomes a DataTable.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        /// <summary>
        /// Asked once for each sheet, with the reader standing on it.
        /// </summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        /// <summary>
        /// The sheet's first row names the columns instead of being data.
        /// </summary>
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// One DataTable per sheet, named after it: a column per field, a row per row read, the
        /// cells' values as the reader gives them.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            do
            {
                var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(reader.Name);
                bool header = tableConfiguration.UseHeaderRow;
                while (reader.Read())
                {
                    while (table.Columns.Count < reader.FieldCount)
                    {
                        var name = header ? Convert.ToString(reader.GetValue(table.Columns.Count)) : "";
                        table.Columns.Add(string.IsNullOrEmpty(name) || table.Columns.Contains(name)
                            ? "Column" + table.Columns.Count : name, typeof(object));
                    }
                    if (header)
                    {
                        header = false;
                        continue;
                    }
                    var values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++) values[i] = reader.GetValue(i);
                    table.Rows.Add(values);
                }
                dataSet.Tables.Add(table);
            } while (reader.NextResult());
            return dataSet;
        }
    }
}
