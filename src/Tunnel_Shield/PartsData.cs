/*
 * Builds a Parts object holding a bolt-hole count, gasket ring radii, thickness and fillet, plus a
 * list of rotation transforms. SolveInstance reads four single values, and PartsFactory checks
 * them and writes Parts' private members by reflection. The result and a PrintAll text dump are
 * then output. The count sets the angular step: StartDegree is half of 360 / count, and the
 * transform list holds count + 1 rotations about the origin of a Basic instance's BasePlane.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace SelneRa.Tunnel_Shield
{
    public class PartsData : GH_Component
    {
        public PartsData() :
            base("PartsData",
                "PD",
                 "Set the data of parts such as bolts and gaskets.\n"
               + "设置螺栓、垫片等零件数据。",
                 "EBThelper", "Tunnel Shield"){}

        /// <summary>
        /// A default count of 20 gives an 18° step and a 9° start; the default radius interval
        /// supplies inner 23 and outer 50.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Count", "C",
                                         "Count of bolt(grouting) holes.\n"
                                       + "螺栓孔（注浆孔）的数量。",
                                         GH_ParamAccess.item,
                                         20);
            pManager.AddIntervalParameter("Radius", "R",
                                          "Radius of gasket's ring.\n"
                                        + "垫片的环半径。",
                                          GH_ParamAccess.item,
                                          new Interval(23.0, 50.0));
            pManager.AddNumberParameter("Thickness", "T",
                                        "The thickness of the gasket.\n"
                                      + "垫片的厚度。",
                                        GH_ParamAccess.item,
                                        9.0);
            pManager.AddNumberParameter("Fillet", "F",
                                        "Fillet of gasket.\n"
                                      + "垫片的倒角。",
                                        GH_ParamAccess.item,
                                        5.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("PartsData", "P",
                                         "Data of bolts holes.\n螺栓孔数据",
                                         GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T",
                                      "Print all the parameters.\n以字符类型输出所有参数。",
                                      GH_ParamAccess.item);
        }

        /// <summary>
        /// If an input has no data, GetData leaves the zero or default value in place, which then
        /// fails the count, radius or thickness check; count is checked first.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int count = 0;
            Rhino.Geometry.Interval radius = default;
            double thickness               = 0;
            double fillet                  = 0;

            // Obtain data
            DA.GetData(0, ref count);
            DA.GetData(1, ref radius);
            DA.GetData(2, ref thickness);
            DA.GetData(3, ref fillet);

            // Create throws ArgumentException on an out-of-range count, radius or thickness, and
            // the outputs are then not set.
            Parts boltsGasket = PartsFactory.Create(count, radius, thickness, fillet);

            // print all the parameters
            PrintAll printAll          = new PrintAll();
            string   parametersDetails = printAll.PrintProperties(boltsGasket);

            DA.SetData(0, boltsGasket);
            DA.SetData(1, parametersDetails);
        }

        protected override Bitmap Icon => null;

        public override Guid ComponentGuid => new("74FBF979-CD15-4A20-A783-D4CB27B580E1");

        #region factory

        private static class PartsFactory
        {
            /// <summary>
            /// Count is handled first because the transform list depends on it; radius, thickness
            /// and fillet are independent writes. Basic is used here just for its BasePlane origin,
            /// which is the rotation center.
            /// </summary>
            public static Parts Create(int count, Interval radius, double thickness, double fillet)
            {
                Parts parts = new Parts();
                Basic basic = new Basic();
                SetCount(basic, parts, count);
                SetRadius(parts, radius);
                SetThickness(parts, thickness);
                SetFillet(parts, fillet);

                return parts;
            }

            /** Set the hole degrees; create transformations that rotate half the angle of the boltholes */
            private static void SetCount(Basic basic, Parts parts, int count)
            {
                // Validation runs before the division below, so count is between 3 and 40 and
                // never zero.
                ValidateCountInput(count);

                PropertyInfo countProperty = typeof(Parts).GetProperty("Count");
                countProperty?.SetValue(parts, count);

                PropertyInfo startDegreeProperty = typeof(Parts).GetProperty("StartDegree");
                // Half of one angular step: a count of 20 gives 360 / 20 / 2 = 9 degrees.
                var          startDegree         = 360.0 / count / 2;
                startDegreeProperty?.SetValue(parts, startDegree);

                FieldInfo boltHoleDegreesField = typeof(Parts).GetField("_boltHoleDegrees",
                    BindingFlags.Instance         | BindingFlags.NonPublic);
                // Produces count + 1 rotations: index 0 is 0°, index 1 is the half step, and each
                // index i ≥ 2 adds i − 1 full steps. For a count of 20 this gives 0, 9, 27, 45, …
                // up to 9 + 19 × 18 = 351, so indices 1 to count go round the circle in count
                // equal steps.
                List<Transform> boltHoleDegrees = Enumerable.Range(0, count + 1)
                                                            .Select(i => {
                                                                 double degree = i switch {
                                                                     0 => 0.0,
                                                                     1 => startDegree,
                                                                     _ => startDegree + ((i - 1) * (360.0 / count))
                                                                 };
                                                                 // Degrees are converted to radians because
                                                                 // Transform.Rotation takes radians; every rotation
                                                                 // shares the same center.
                                                                 return Transform.Rotation(RhinoMath.ToRadians(degree), basic.BasePlane.Origin);
                                                             })
                                                            .ToList();

                // As with the property writes above, ?. silently skips the write if the name does
                // not match, leaving the member at its default.
                boltHoleDegreesField?.SetValue(parts, boltHoleDegrees);
            }

            private static void SetRadius(Parts parts, Interval interval)
            {
                // Only the lower bound is required to be positive. Min and Max sort the bounds, so
                // (50,23) gives the same inner 23 and outer 50 as (23,50).
                ValidateRadiusInput(interval);

                PropertyInfo innerProperty = typeof(Parts).GetProperty("InnerRadiusOfGasket");
                innerProperty?.SetValue(parts, interval.Min);

                PropertyInfo outerProperty = typeof(Parts).GetProperty("OutterRadiusOfGasket");
                outerProperty?.SetValue(parts, interval.Max);
            }

            private static void SetThickness(Parts parts, double thickness)
            {
                // The accepted range is greater than 1 up to 20 inclusive: 9 passes, while 1 and
                // 20.5 throw.
                ValidateThicknessInput(thickness);

                PropertyInfo thicknessProperty = typeof(Parts).GetProperty("ThicknessOfGasket");
                thicknessProperty?.SetValue(parts, thickness);
            }

            private static void SetFillet(Parts parts, double fillet)
            {
                // The fillet is stored as given, with no range check.
                PropertyInfo filletProperty = typeof(Parts).GetProperty("FilletOfGasket");
                filletProperty?.SetValue(parts, fillet);
            }

            private static void ValidateCountInput(int count)
            {
                // Both limits are inclusive: 3 and 40 pass, 2 and 41 throw.
                if (count < 3 || count > 40)
                {
                    throw new ArgumentException("栓孔数量应≥3且≤40！");
                }
            }

            private static void ValidateRadiusInput(Interval interval)
            {
                if (interval.Min <= 0)
                {
                    throw new ArgumentException("半径应大于0！");
                }
            }

            private static void ValidateThicknessInput(double thickness)
            {
                if (thickness > 20 || thickness <= 1)
                {
                    throw new ArgumentException("厚度应＞1且≤20！");
                }
            }
        }

        #endregion factory
    }

    /// <summary>
    /// Setters are private and the constructor is internal, so the values are written by
    /// PartsFactory through reflection.
    /// </summary>
    public class Parts
    {
        /// <summary>
        /// Half the angle between adjacent holes, in degrees.
        /// </summary>
        public double StartDegree { get; private set; }

        /** the times of rotation. i.e. the count of boltholes */
        public int Count { get; private set; }

        public double InnerRadiusOfGasket { get; private set; }

        public double OutterRadiusOfGasket { get; private set; }

        public double ThicknessOfGasket { get; private set; }

        public double FilletOfGasket { get; private set; }

        /// <summary>
        /// Count + 1 rotations as built in SetCount; element 0 is a rotation by 0°.
        /// </summary>
        public IReadOnlyList<Transform> BoltHoleDegrees => _boltHoleDegrees.AsReadOnly();

        /** Degree of rotation from the base axes to the zero degree */
        private List<Transform> _boltHoleDegrees = new List<Transform>();

        // ===================Construct Function====================
        internal Parts() { }
    }
}
