/*
 * Turns a list of segment angles plus a key-joint width and angle into a Segment object for a
 * tunnel lining ring. SolveInstance reads the three inputs and passes them to SegmentFactory.
 * SegmentFactory fills the Segment's private fields and setters by reflection in a fixed order. It
 * sets the angles first and checks them against 360, throwing on failure. It then sets the key
 * index, the key's neighbours and the start angles, and last the width and joint angle, each
 * range-checked. The Segment goes to the first output and a text listing of it to the second.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System;
using System.Reflection;
using Rhino;

namespace SelneRa.Tunnel_Shield
{
    /// <summary>
    /// Key segment joints data 接收预制数据.
    /// </summary>
    public class SegmentsData : GH_Component
    {
        public SegmentsData()
          : base(
            "SegmentsData", // 组件名称
            "S", // 组件简称
            "Including angle of segments, ID of the Key-Segment, joint offset, \n" +
            "and the joint angle, etc.包括分块角度、Key块位置、接缝偏移宽度、接缝角度等", // 组件描述
            "EBThelper", // 所属插件
            "Tunnel Shield"  // 选项卡的名称
            ) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The defaults are seven angles that total 360, and the single 36 is the smallest, so
            // it becomes the key segment.
            pManager.AddAngleParameter(
                "SegmentsDegree",
                "D",
                "Angle of segments as list(anticlockwise).\n" +
                "管片角度（逆时针顺序）。",
                GH_ParamAccess.list,
                new List<double> { 54, 54, 54, 36, 54, 54, 54 }
                );

            // This input is an integer. Values 0 and 1 are scaled from the Basic width in
            // SetWidth, and a size above 500 is rejected.
            pManager.AddIntegerParameter(
                "KeyWidth",
                "W",
                "Offset width of Key segment joint.\n" +
                "K块接缝偏移宽度。",
                GH_ParamAccess.item,
                100
                );

            // SetDegree takes the absolute value and rejects anything above 50.
            pManager.AddAngleParameter(
                "KeyDegree",
                "K",
                "Degree of Key segment joint.\n" +
                "K块接缝角度。",
                GH_ParamAccess.item,
                12
                );
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "SegmentsData",
                "S",
                "Segments Data.\n" +
                "管片分块数据。",
                GH_ParamAccess.item
                );

            pManager.AddTextParameter(
               "Test",
               "T",
               "Print all the parameters.\n" +
               "以字符类型输出所有参数。",
               GH_ParamAccess.item
               );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> degrees = new List<double>();
            int width = 0;
            double degree = 0;

            // A default Basic is built here only to supply the base width when the width input is
            // 0 or 1. It is not one of this component's inputs.
            Basic basic = new Basic();

            // The return values are not checked. If the angle list stays empty, validation sees a
            // sum of 0 and throws.
            DA.GetDataList(0, degrees);
            DA.GetData(1, ref width);
            DA.GetData(2, ref degree);

            Segment segment = SegmentFactory.Create(degrees, basic, width, degree);

            var printer = new PrintAll();
            string test = printer.PrintProperties(segment);

            DA.SetData(0, segment);
            DA.SetData(1, test);
        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Grasshopper identifies this component type in saved definitions by this Guid, so it must
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("40AE2DEB-E4DB-4699-9F95-63BDF0130758");

        /// <summary>
        /// Throws when the list has fewer than 3 or more than 20 entries.
        /// </summary>
        public static void TestData(List<double> degreeList)
        {
            if (degreeList.Count < 3 || degreeList.Count > 20)
                throw new ArgumentException(
                    "Segments should ≥3 and ＜20!\n" +
                    "管片数量应≥3且＜20！");
        }

        private static class SegmentFactory
        {
            /// <summary>
            /// The order matters. SetDegrees validates before anything else, so a bad angle list
            /// throws before the ID and rotations are derived from it.
            /// </summary>
            public static Segment Create(List<double> degrees, Basic basic, int width, double degree)
            {
                var segment = new Segment();

                SetDegrees(segment, degrees);
                SetID(segment, degrees);
                SetWidth(segment, basic, width);
                SetDegree(segment, degree);

                return segment;
            }

            private static void SetDegrees(Segment segment, List<double> degrees)
            {
                // The input list is copied, so later changes to the caller's list do not reach the
                // Segment. If the field name does not match, ?. skips the write, Degrees stays
                // empty and validation then fails.
                FieldInfo degreesField = typeof(Segment).GetField("_degrees", BindingFlags.NonPublic | BindingFlags.Instance);
                degreesField?.SetValue(segment, new List<double>(degrees));

                ValidateData(segment.Degrees.ToList());
            }

            private static void SetID(Segment segment, List<double> degrees)
            {
                PropertyInfo iDProperty = typeof(Segment).GetProperty("ID", BindingFlags.Public | BindingFlags.Instance);

                // The key is the index of the smallest angle. OrderBy is stable, so on a tie the
                // first index wins; for 54,54,54,36,54,54,54 this gives 3.
                int ID = degrees.Select((value, index) => new { Value = value, Index = index })
                .OrderBy(item => item.Value)
                .First().Index;

                FieldInfo iDsField = typeof(Segment).GetField("_IDs", BindingFlags.NonPublic | BindingFlags.Instance);

                // These are the two segments before the key and the key itself, wrapped around the
                // ring once. With ID 3 this is [1, 2, 3]; with ID 0 and seven angles it is [5, 6,
                // 0].
                List<int> IDs = new List<int> {
                ID - 2 < 0 ? (ID - 2) + degrees.Count : ID - 2 ,
                ID - 1 < 0 ? (ID - 1) + degrees.Count : ID - 1 ,
                ID
            };

                FieldInfo rotationDegreesField = typeof(Segment).GetField("_RotationDegrees", BindingFlags.NonPublic | BindingFlags.Instance);

                // This is a running sum in radians, shifted by a leading 0 and cut back to the
                // input count, so each entry is where its segment starts. The defaults give 0, 54,
                // 108, 162, 198, 252 and 306 degrees as radians, and the closing 360 is dropped.
                List<double> RotationDegrees = degrees.Aggregate(new List<double>(),
                (list, num) =>
                {
                    double current = RhinoMath.ToRadians(num);
                    list.Add(list.Count == 0 ? current : list.Last() + current);
                    return list;
                }
                ).Prepend(0).Take(degrees.Count).ToList();

                iDProperty?.SetValue(segment, ID);
                iDsField?.SetValue(segment, IDs);
                rotationDegreesField?.SetValue(segment, RotationDegrees);
            }

            private static void SetWidth(Segment segment, Basic basic, int width)
            {
                PropertyInfo widthProperty = typeof(Segment).GetProperty("Width", BindingFlags.Public | BindingFlags.Instance);

                // The sign is dropped before the check, so -600 is rejected just like 600.
                int Width = Math.Abs(width);
                if (Width > 500)
                    throw new ArgumentException(
                        "Key joint width should ≤500mm!\n" +
                        "Key块接缝偏移宽度应≤500mm！");

                // 0 stays 0 and 1 becomes half of the Basic width. Values from 2 to 500 are kept
                // as given.
                if (Width <= 1) Width = Width * basic.Width / 2;

                widthProperty?.SetValue(segment, Width);
            }

            private static void SetDegree(Segment segment, double degree)
            {
                PropertyInfo degreeProperty = typeof(Segment).GetProperty("Degree", BindingFlags.Public | BindingFlags.Instance);

                // As with the width, a negative angle is made positive before the 50 limit is
                // applied.
                double Degree = Math.Abs(degree);
                if (Degree > 50)
                    throw new ArgumentException(
                        "Key joint degree should ≤50°\n" +
                        "Key块接缝偏移角度应≤50°！");

                degreeProperty?.SetValue(segment, Degree);
            }

            /// <summary>
            /// Throws ArgumentException when the angles do not close a full circle. It receives the
            /// stored Degrees, not the caller's list.
            /// </summary>
            private static void ValidateData(List<double> degrees)
            {
                bool valid;

                // With three angles the list is read as standard, adjacent and key. It checks that
                // a whole number of standard segments plus two adjacent segments and one key
                // segment makes 360. For 72, 54, 36 that is 3 × 72 + 108 + 36 = 360. The count is
                // rounded and the sums compared within 1e-9, so that rounding in decimal angles
                // does not reject them.
                if (degrees.Count == 3)
                    valid = Math.Abs((Math.Round((360 - 2 * degrees[1] - degrees[2]) / degrees[0]) * degrees[0] + 2 * degrees[1] + degrees[2] - 360)) <= 1e-9;
                else
                    valid = Math.Abs(degrees.Sum() - 360) <= 1e-9;

                // For any count other than three, the angles must total 360 within 1e-9, so an
                // empty list fails here.
                if (!valid)
                    throw new ArgumentException(
                        "The sum of the angle values should be equal to 360°.\n" +
                        "角度值之和应为360°。");
            }
        }
    }

    /// <summary>
    /// Segments data. 分块数据.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// These are read-only views over the private lists. SegmentFactory writes the values only
        /// through reflection, and the lists start empty, so the views are never null.
        /// </summary>
        public IReadOnlyList<double> Degrees => _degrees.AsReadOnly();
        public int ID { get; private set; }
        public IReadOnlyList<int> IDs => _IDs.AsReadOnly();
        public IReadOnlyList<double> RotationDegrees => _RotationDegrees.AsReadOnly();
        public int Width { get; private set; }
        public double Degree { get; private set; }

        private List<double> _degrees = new List<double>();
        private List<int> _IDs = new List<int>();
        private List<double> _RotationDegrees = new List<double>();

        /// <summary>
        /// The constructor is internal, so code outside this assembly gets a Segment only from the
        /// component output.
        /// </summary>
        internal Segment() { }
    }
}
