/*
 * Turns Rhino text entities laid out as a table into two parallel outputs: one key per table
 * record and one dictionary of typed field values per record. SolveInstance first checks that
 * there are exactly two more field names than columns. ProcessData then sorts the texts into rows,
 * cuts each row into records of columnCount cells, and appends the two halves of the split column
 * to each record. ConvertDataToDictionary takes each record's first cell as its key and converts
 * every cell to an int, double or string, stored under the field name at the same position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SelneRa.Properties;

namespace SelneRa
{
    public class DataFetchFromTable : GH_Component
    {
       public DataFetchFromTable() : base("DataFetchFromTable", "DF", "Extract the data of the corresponding table from the CAD file,\nand then return it as a dictionary." +
                                                                "\n从CAD文件中提取表格数据，并返回字典。", "EBThelper",
            "Data")
        {
        }

        /// <summary>
        /// Texts and field names come in as lists and the rest as single items; the separator is
        /// read as text so it can hold either a character or a digit string.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("TextEntity", "TE", "Rhino TextEntity." +
                                                              "\n文字实体。", GH_ParamAccess.list);
            pManager.AddTextParameter("Fields", "F", "Fields of the Table." +
                                                     "\n表格的列/字段名称。", GH_ParamAccess.list);
            pManager.AddIntegerParameter("CloumnCount", "C", "Count of Columns." +
                                                             "\n提取的表格的列数。", GH_ParamAccess.item);
            pManager.AddIntegerParameter("CloumnID", "ID", "ID of Column to be Modified." +
                                                           "\n需要修改的列所在位置/第几列.", GH_ParamAccess.item);
            pManager.AddTextParameter("Separator", "S", "The separator of the column to be modified,only char or int." +
                                                        "\n分隔符，可以为字符或整数，" +
                                                        "字符会被剔除，整数为切割的字符串位置。", GH_ParamAccess.item);
        }

        /// <summary>
        /// The two outputs are parallel lists: the i-th key belongs to the i-th dictionary of
        /// values.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Keys", "K", "Keys of Dictionary", GH_ParamAccess.list);
            pManager.AddGenericParameter("Values", "V", "Values of Dictionary", GH_ParamAccess.list);
        }

       protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<TextEntity> textEntities = new List<TextEntity>();
            List<string> fields = new List<string>();
            int columnCount = 1;
            int columnID = 0;
            string separator = "x";

            List<object> resultKeys = new List<object>();
            List<object> resultValues = new List<object>();
            
            DA.GetDataList(0, textEntities);
            DA.GetDataList(1, fields);
            DA.GetData(2, ref columnCount);
            DA.GetData(3, ref columnID);
            DA.GetData(4, ref separator);
            // Each record gains two extra cells from splitting column columnID, so the field names
            // must number columnCount + 2; for example, 3 columns need 5 field names. On a
            // mismatch, both outputs are set to empty lists and an error is shown.
            if (fields.Count == (columnCount + 2))
            {
                List<List<string>> clearedData = ProcessData(textEntities, fields, columnCount, columnID, separator);
                var result = ConvertDataToDictionary(clearedData, fields, separator);
                // Keys and Values of the same dictionary enumerate in matching order, so the i-th
                // key stays paired with the i-th value dictionary.
                List<string> keys = new List<string>(result.Keys);
                List<Dictionary<string, object>> values = new List<Dictionary<string, object>>(result.Values);
                resultKeys.AddRange(keys);
                resultValues.AddRange(values);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "请重新输入初始列数和字段，" +
                                                                "字段数 = 初始列数 + 2");
            }

            DA.SetDataList(0, resultKeys);
            DA.SetDataList(1, resultValues);
        }
       
       
       
        
        protected override System.Drawing.Bitmap Icon => Resources.datafetchfromtable;

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("77539f6b-146d-41b0-a120-a3aaebd26389"); }
        }
        
        /// <summary>
        /// Returns one string list per record, holding that record's cells followed by the two
        /// halves of its columnID cell.
        /// </summary>
        private static List<List<string>> ProcessData(List<TextEntity> textEntities, List<string> fields, int columnCount, int columnID, string separator)
        {
            List<List<string>> clearedData = new List<List<string>>();
            List<List<string>> data = new List<List<string>>();
            // Rows are formed by the exact Y of each text's plane origin, top row first and cells
            // left to right; texts whose Y values differ by any amount land in separate rows.
            var sortedTextEntities = textEntities
                .OrderByDescending(t => t.Plane.Origin.Y)
                .GroupBy(t => t.Plane.Origin.Y)
                .Select(n => n.OrderBy(x => x.Plane.Origin.X))
                .ToList();            
            foreach (var line in sortedTextEntities)
            {
                List<string> values = new List<string>();

                foreach (var t in line)
                {
                    values.Add(t.PlainText);
                }
                data.Add(values);
            }

            foreach (var row in data)
            {
                int start = columnCount;
                // Cuts a row into consecutive chunks of columnCount cells; with 7 cells and
                // columnCount 3, the chunks are cells 0–2, then 3–5 (Take 6, Skip 3), then cell 6
                // alone (Take 9, Skip 6).
                for (int i = 0; i < row.Count; i += columnCount)
                {
                    clearedData.Add(row.Take(start).Skip(i).ToList());
                    // A row no longer than columnCount yields a single record holding the whole
                    // row.
                    if (row.Count > columnCount)
                    {
                        start += columnCount;
                    }
                }
            }

            foreach (var r in clearedData)
            {
                // A numeric separator is a cut position: "ABCDE" with "2" gives "AB" and "CDE".
                if (int.TryParse(separator, out int id))
                {
                    // A cell no longer than the position stays whole, with an empty second half.
                    int cut = Math.Min(id, r[columnID].Length);
                    r.Add(r[columnID].Substring(0, cut));
                    r.Add(r[columnID].Substring(cut));
                }
                else
                {
                    // A cell without the separator character stays whole, with an empty second
                    // half.
                    r.Add(r[columnID].Split(separator[0])[0]);
                    // Only the separator's first character is used and only the first two pieces
                    // are kept: "300x600x200" with "x" gives "300" and "600".
                    r.Add(r[columnID].Split(separator[0]).ElementAtOrDefault(1) ?? "");
                }
            }

            return clearedData;
        }

        /// <summary>
        /// A repeated first cell across records makes ToDictionary throw an ArgumentException,
        /// because the first cells become the keys.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> ConvertDataToDictionary(List<List<string>> clearedData, List<string> fields, string separator)
        {
            List<string> convertedKeys = ConvertDataToKeys(clearedData);
            List<Dictionary<string, object>> convertedValues = ConvertDataToValues(clearedData, fields, separator);
            var result = Enumerable.Range(0, convertedKeys.Count).ToDictionary(i => convertedKeys[i], i => convertedValues[i]);
            return result;
        }

        /// <summary>
        /// Takes the first cell of every record, in record order, so index i matches the i-th value
        /// dictionary.
        /// </summary>
        internal static List<string> ConvertDataToKeys(List<List<string>> data)
        {
            List<string> convertedKeys = new List<string>();
            foreach (var l in data)
            {
                convertedKeys.Add(l[0]);
            }
            return convertedKeys;
        }

        private static List<Dictionary<string, object>> ConvertDataToValues(List<List<string>> data, List<string> fields, string separator)
        {
            // The array and the returned list hold the same dictionary objects.
            Dictionary<string, object>[] convertedBoms = new Dictionary<string, object>[data.Count];
            List<Dictionary<string, object>> convertedBomsList = new List<Dictionary<string, object>>();
            // Converters are tried in order until one succeeds: "12" stays an int rather than a
            // double, "1.5" becomes a double, and anything else such as "C30" stays a string. The
            // last converter always succeeds, so every cell gets a value.
            List<Func<string, (bool, object)>> convertMethods = new List<Func<string, (bool, object)>>
            {
                s=> int.TryParse(s, out int intValue) ? (true, intValue) : (false, null),
                s=> double.TryParse(s, out double doubleValue) ? (true, doubleValue) : (false, null),
                s=> (true, s)
            };
            for (int i = 0; i < data.Count; i++)
            {
                convertedBoms[i] = new Dictionary<string, object>();
                for (int j = 0; j < data[i].Count; j++)
                {
                    foreach (var convertMethod in convertMethods)
                    {
                        var (success, convertedValue) = convertMethod(data[i][j]);
                        if (success)
                        {
                            // Cell j is stored under fields[j]; if a field name repeats, the later
                            // cell overwrites the earlier one.
                            convertedBoms[i][fields[j]] = convertedValue;
                            break;
                        }
                    }
                }
                convertedBomsList.Add(convertedBoms[i]);
            }
            return convertedBomsList;
        }
    }
}
