/*
 * Turns four lists of Grasshopper intervals into one Holes object holding radii, offsets, edge
 * lengths and distances for bolt, grouting, assembly and hand holes. SolveInstance reads the lists
 * in input order and passes them to HolesFactory.Create, which runs four Calculate steps. Each
 * step checks its own list counts, expands short lists by repeating the first interval, and writes
 * Holes properties through reflection because their setters are private. The finished object goes
 * to the first output and a PrintAll text dump to the second. A failed count check throws before
 * either output is set.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System;

namespace SelneRa.Tunnel_Shield
{
    /// <summary>
    /// For several inputs, the two bounds of an interval are read as two different quantities
    /// rather than as a range, so the order of T0 and T1 matters where the code reads them
    /// directly.
    /// </summary>
    public class HolesData : GH_Component
    {
        #region constructor

        public HolesData()
        : base("HolesData", "HD",
               "Data input should follow the sequence of first inter-circumferential and then circumferential, first bolthole, \n"
             + "then grouting hole and assembly hole, first the axial and then radial. When the data in inter-circumferential \n"
             + "and circumferential are consistent, only one set of data needs to be input.\n"
             + "数据输入按顺序先环间后环向，先螺栓孔后注浆孔和拼装孔，先轴向后径向，环间和环向数据一致的情况下可只输入一组。",
               "EBThelper", "Tunnel Shield")
        { }


        /// <summary>
        /// Input order fixes the indices SolveInstance reads: 0 radii, 1 offsets, 2 lengths, 3
        /// distances. List lengths are checked later by the factory, not here.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Radiuses of inter-circumferential and circumferential bolt, grouting hole, assembling hole
            pManager.AddIntervalParameter("Radiuses", "R",
                                          "Including bolt bending radius, grouting hole radius, assembly hole radius.\n包括环间、环向螺栓弯曲半径、注浆孔、拼装孔半径等",
                                          GH_ParamAccess.list,
                                          new List<Interval>() { new Interval(18, 360), new Interval(56, 56), new Interval(35, 55) });
            // The default has exactly the four intervals the factory requires. For the two bolt
            // entries, T0 is the axial offset and T1 is subtracted from the bolt radius, so
            // swapping the bounds changes the result.
            pManager.AddIntervalParameter("Offsets", "O",
                                          "Axial and radial offsets of inter-circumferential and circumferential boltholes, \n"
                                        + "the depth range of extended holes and assembly holes.\n"
                                        + "依次为环间及环向螺栓中心的轴向和径向偏移,扩大孔及拼装孔的深度范围。",
                                          GH_ParamAccess.list,
                                          new List<Interval>() { new Interval(0, 184), new Interval(300, 184), new Interval(46, 46), new Interval(10, 120) });
            // Edge lengths of handholes and extended boltholes
            pManager.AddIntervalParameter("Lengths", "L",
                                          "Edge lengths of inter-circumferential, circumferential handholes,inter-circumferential\n"
                                        + "extended holes. If the two sets of data are consistent,  one set inputted will be accepted.\n"
                                        + "环间、环向手孔以及环间栓孔扩大孔洞的倒角半径和边缘长度。若两组数据一致，可只输入一组。",
                                          GH_ParamAccess.list,
                                          new List<Interval>() { new Interval(50, 170), new Interval(55, 66) });
            // Distance from edge or center of holes to corresponding axis
            pManager.AddIntervalParameter("Distances", "D",
                                          "The relative distances between edges of inter-circumferential and circumferential handholes \n"
                                        + "and axis, distances between the center of the assembly holes and axis.\n"
                                        + "环间和环向手孔长边边缘、拼装孔中心相对其定位轴线的距离。",
                                          GH_ParamAccess.list,
                                          new List<Interval>() { new Interval(224, 0), new Interval(217, 0), new Interval(20, 400) });

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 is a generic item holding the Holes instance itself; output 1 is the string
            // PrintAll builds from it.
            pManager.AddGenericParameter("HolesData", "H",
                                         "Data of holes.\n孔洞数据",
                                         GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T",
                                      "Print all the parameters.\n以字符类型输出所有参数。",
                                      GH_ParamAccess.item);
        }

        /// <summary>
        /// GetDataList leaves a list empty when its input has no data, and the factory then throws
        /// on the count check, for example radii with count 0.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Interval> radiuses = new List<Interval>();
            List<Interval> offsets = new List<Interval>();
            List<Interval> lengths = new List<Interval>();
            List<Interval> distances = new List<Interval>();

            // Obtain data
            DA.GetDataList(0, radiuses);
            DA.GetDataList(1, offsets);
            DA.GetDataList(2, lengths);
            DA.GetDataList(3, distances);


            // Create throws ArgumentException when a list has the wrong number of intervals; the
            // lines below then do not run, so neither output is updated.
            Holes holes = HolesFactory.Create(radiuses, offsets, lengths, distances);

            // print all the parameters
            PrintAll printAll          = new PrintAll();
            string   parametersDetails = printAll.PrintProperties(holes);


            DA.SetData(0, holes);
            DA.SetData(1, parametersDetails);
        }

        #endregion constructor


        #region factory
        /// <summary>
        /// Stateless helper that fills a Holes instance by writing its privately settable
        /// properties by name through SetProperty.
        /// </summary>
        private static class HolesFactory
        {
            /// <summary>
            /// The four steps write disjoint sets of properties and each re-reads the raw lists it
            /// needs, so their order does not change the values. An exception from any step
            /// discards the partly filled object.
            /// </summary>
            public static Holes Create(List<Interval> radiuses, List<Interval> offsets,
                                       List<Interval> lengths, List<Interval> distances)
            {
                Holes holes = new Holes();
                CalculateRadiuses(holes, radiuses);
                CalculateOffsets(holes, radiuses, offsets);
                CalculateLengths(holes, lengths);
                CalculateDistances(holes, radiuses, offsets, distances);
                return holes;
            }

            private static void CalculateRadiuses(Holes holes, List<Interval> radiuses)
            {
                // Three input intervals become four by repeating the first, so indices 0 and 1 are
                // the two bolt bend radii and 2 and 3 are the grouting and assembly holes. The
                // default (18,360),(56,56),(35,55) becomes (18,360),(18,360),(56,56),(35,55).
                List<Interval> actualRadiuses = ValidateRadiusInput(radiuses);

                // Path 0 holds the first bolt interval and path 1 the second, each as [Min, Max].
                // Min and Max sort the bounds, so with the defaults both branches are [18, 360]
                // whatever order the bounds were entered in.
                GH_Structure<GH_Number> boltRadiusesStructure = new GH_Structure<GH_Number>();
                boltRadiusesStructure.Append(new GH_Number(actualRadiuses[0].Min), new GH_Path(0));
                boltRadiusesStructure.Append(new GH_Number(actualRadiuses[0].Max), new GH_Path(0));
                boltRadiusesStructure.Append(new GH_Number(actualRadiuses[1].Min), new GH_Path(1));
                boltRadiusesStructure.Append(new GH_Number(actualRadiuses[1].Max), new GH_Path(1)); //只取上界

                SetProperty(holes, "RadiusOfBoltHole", boltRadiusesStructure);
                // Only the upper bound is kept for the grouting hole: the default (56,56) gives
                // 56.
                SetProperty(holes, "RadiusOfGroutingHole", actualRadiuses[2].Max); // 从区间中提取最大值

                // Stored in ascending order because Min and Max sort the bounds: the default
                // (35,55) gives [35, 55].
                List<double> assemblyRanges = new List<double>
                {actualRadiuses[3].Min, actualRadiuses[3].Max};
                SetProperty(holes, "RadiusOfAssemblyHole",assemblyRanges);
            }

            private static void CalculateOffsets(Holes holes, List<Interval> radiuses, List<Interval> offsets)
            {
                // Expanding the radii again keeps indices 0 and 1 aligned with CalculateRadiuses,
                // so each bolt's radial move uses the same radius that step stored.
                List<Interval> actualRadiuses = ValidateRadiusInput(radiuses);
                ValidateOffsetsInput(offsets);

                GH_Structure<GH_Number> movesOfBolts = new GH_Structure<GH_Number>();
                // Each branch holds the axial offset T0 as entered, then the bolt's upper radius
                // minus the radial offset T1. Defaults: path 0 gets 0 and 360 − 184 = 176, and
                // path 1 gets 300 and 176.
                movesOfBolts.Append(new GH_Number(offsets[0].T0), new GH_Path(0));
                movesOfBolts.Append(new GH_Number(actualRadiuses[0].Max - offsets[0].T1), new GH_Path(0)); //只取上界
                movesOfBolts.Append(new GH_Number(offsets[1].T0), new GH_Path(1));
                movesOfBolts.Append(new GH_Number(actualRadiuses[1].Max - offsets[1].T1), new GH_Path(1)); //只取上界

                SetProperty(holes, "MovesOfBolts", movesOfBolts);
                // The third offset interval gives the extended-hole depth as its larger bound
                // (default 46). The fourth gives the assembly depth range as [Min, Max] (default
                // [10, 120]).
                SetProperty(holes, "DeepthOfExtendedHoles", offsets[2].Max);

                List<double> assemblyRanges = new List<double>
                {offsets[3].Min, offsets[3].Max};
                SetProperty(holes, "DeepthRangOfAssemblyHole",assemblyRanges);

            }

            private static void CalculateLengths(Holes holes, List<Interval> lengths)
            {
                ValidateLengthInput(lengths);
                // Two intervals become three by repeating the first, so both handholes share it:
                // the defaults (50,170),(55,66) become (50,170),(50,170),(55,66). Three intervals
                // are used as given.
                List<Interval> actualLengths = 2 == lengths.Count ? new List<Interval>() { lengths[0], lengths[0], lengths[1] } : lengths;

                // Each handhole interval is split: the larger bound is the edge length and the
                // smaller bound the fillet, each in its own branch. The defaults give lengths 170
                // and 170 and fillets 50 and 50.
                GH_Structure<GH_Number> lengthOfHandhole = new GH_Structure<GH_Number>();
                lengthOfHandhole.Append(new GH_Number(actualLengths[0].Max), new GH_Path(0)); // 只取上界
                lengthOfHandhole.Append(new GH_Number(actualLengths[1].Max), new GH_Path(1)); // 只取上界

                GH_Structure<GH_Number> filletOfHandhole = new GH_Structure<GH_Number>();
                filletOfHandhole.Append(new GH_Number(actualLengths[0].Min), new GH_Path(0));
                filletOfHandhole.Append(new GH_Number(actualLengths[1].Min), new GH_Path(1)); //只取下界

                // T0 and T1 keep the entered order here and are not sorted into ascending order as
                // Min and Max would be; the default gives [55, 66].
                List<double> lengthAndExtendedHole = new List<double>
                {actualLengths[2].T0, actualLengths[2].T1};

                SetProperty(holes, "LengthOfHandhole", lengthOfHandhole);
                SetProperty(holes, "FilletOfHandhole", filletOfHandhole);
                SetProperty(holes, "LengthAndExtendedHole", lengthAndExtendedHole);
            }

            private static void CalculateDistances(Holes holes, List<Interval> radiuses,
                                                   List<Interval> offsets, List<Interval> distances)
            {
                // 计算扩大螺栓孔与旋转轴的距离
                List<Interval> actualRadiuses = ValidateRadiusInput(radiuses);
                // Distances follow the same two-or-three count rule as lengths. Two entries expand
                // the same way, with the first repeated for both handholes.
                ValidateLengthInput(distances);
                List<Interval> actualDistances = 2 == distances.Count ? new List<Interval>() { distances[0], distances[0], distances[1] } : distances;

                GH_Structure<GH_Number> distToJointStructure = new GH_Structure<GH_Number>();
                // For each joint, T0 is the handhole edge distance; T1 is read only further down,
                // as the blend flag.
                List<double>            distToJoint          = new List<double>() { actualDistances[0].T0, actualDistances[1].T0 };
                // Each joint takes its own bolt radius, as in CalculateOffsets: the first two of
                // the expanded radius intervals.
                List<double>            radiusOfBolt         = new List<double>() { actualRadiuses[0].Max, actualRadiuses[1].Max };      //只取上界
                // These are the same radial offsets used in CalculateOffsets, so radius minus
                // offset here equals the second value stored in each MovesOfBolts branch.
                List<double>            radialOffsets        = new List<double>() { offsets[0].T1, offsets[1].T1 };
                // Solves a right triangle per joint. Its legs are adjacent (radius minus radial
                // offset) and the edge distance, and adjacent / cos(atan(d / adjacent)) is the
                // hypotenuse when adjacent is positive; the result is the radius minus that
                // hypotenuse. Defaults: adjacent is 360 − 184 = 176, the hypotenuse is √(176² +
                // 224²) ≈ 284.87, and the result is ≈ 75.13. For the second joint, √(176² + 217²)
                // ≈ 279.40 gives ≈ 80.60.
                List<double> distanceOfExtendedHole = radialOffsets
                                                      .Select((offset, i) => {
                                                           double adjacent = radiusOfBolt[i] - offset;
                                                           double angle    = Math.Atan(distToJoint[i] / adjacent);
                                                           return radiusOfBolt[i] - adjacent / Math.Cos(angle);
                                                       })
                                                      .ToList();

                // Each branch pairs the edge distance with its derived extended-hole value: with
                // the defaults, path 0 is [224, ≈75.13] and path 1 is [217, ≈80.60].
                distToJointStructure.Append(new GH_Number(actualDistances[0].T0), new GH_Path(0));
                distToJointStructure.Append(new GH_Number(distanceOfExtendedHole[0]), new GH_Path(0));
                distToJointStructure.Append(new GH_Number(actualDistances[1].T0), new GH_Path(1));
                distToJointStructure.Append(new GH_Number(distanceOfExtendedHole[1]), new GH_Path(1));

                // The third distance interval gives the assembly hole's distance range as [Min,
                // Max]; the default (20,400) gives [20, 400].
                List<double> distanceOfAssemblyHole = new List<double>
                { actualDistances[2].Min, actualDistances[2].Max };

                // A joint is flagged true when its T1 is below 0.1, so the default T1 of 0 marks
                // both joints; negative values also count as true.
                List<bool> isBlend = new List<bool> {
                    actualDistances[0].T1 < 0.1,
                    actualDistances[1].T1 < 0.1
                };

                SetProperty(holes, "DistancesOfHandhole", distToJointStructure);
                SetProperty(holes, "DistanceOfAssemblyHole", distanceOfAssemblyHole);
                SetProperty(holes, "IsBlend", isBlend);
            }

            /// Utility function used to set a property to an object
            private static void SetProperty(Holes holes, string propertyName, object value)
            {
                // Looks up a public instance property by its exact name, so a misspelled name
                // throws MissingMemberException at run time instead of failing to compile. The
                // value arrives as object, so its runtime type must match the property type or
                // SetValue throws.
                PropertyInfo property = typeof(Holes).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    // 属性不存在，抛出异常
                    throw new System.MissingMemberException($"Property {propertyName} not found in Holes class");
                }

                // 尝试标准设置
                if (property.CanWrite)
                {
                    // CanWrite is true for any set accessor, private ones included, which covers
                    // the private setters that Holes declares.
                    property.SetValue(holes, value);
                }
                else
                {
                    // 尝试非公共setter
                    var setMethod = property.GetSetMethod(true);
                    if (setMethod != null)
                    {
                        setMethod.Invoke(holes, new object[] { value });
                    }
                    else
                    {
                        // 既没有公共setter也没有非公共setter，抛出异常
                        throw new System.InvalidOperationException($"Property {propertyName} has no setter");
                    }
                }
            }

            private static List<Interval> ValidateRadiusInput(List<Interval> radiuses)
            {
                // Three or four intervals are accepted. Three are expanded into a new list with
                // the first one serving both bolt bend radii, while a four-item input is returned
                // as the same list instance.
                if (radiuses.Count != 3 && radiuses.Count != 4)
                {
                    throw new ArgumentException(
                        "输入必须包含3或4个Interval对象。" +
                        "当输入3个时，第一个值将自动填充为环间螺栓弯曲半径!");
                }

                // radiuses[0..2] -> 1..3
                return radiuses.Count == 3
                    ? new List<Interval>() { radiuses[0], radiuses[0], radiuses[1], radiuses[2] }
                    : radiuses;
            }

            private static void ValidateOffsetsInput(List<Interval> offsets)
            {
                // Offsets have no shorthand form: exactly four intervals are required, because
                // both bolt entries, the extended-hole depth and the assembly depth range are read
                // by fixed index.
                if (offsets.Count != 4)
                {
                    throw new ArgumentException("输入必须包含4个Interval对象。");
                }
            }

            private static void ValidateLengthInput(List<Interval> length)
            {
                // Shared by lengths and distances. It only checks for two or three intervals; the
                // callers do the expansion from two to three.
                if (length.Count != 2 && length.Count != 3)
                {
                    throw new ArgumentException(
                        "输入必须包含2或3个Interval对象。" +
                        "当输入2个时，第一个值将自动填充为环向手孔边缘长度范围!");
                }
            }
        }

        #endregion factory

        protected override Bitmap Icon => null;

        /// <summary>
        /// Grasshopper uses this GUID to identify the component in saved definitions, so changing
        /// it breaks files that reference the component.
        /// </summary>
        public override Guid ComponentGuid => new("233ADB03-8623-4022-B0AE-FD38026844FC");
    }


    /// <summary>
    /// All properties have private setters, so their values are written through reflection in
    /// HolesFactory. Consumers only read them.
    /// </summary>
    public class Holes
    {
        /// <summary>
        /// Unit:mm
        /// </summary>
        public GH_Structure<GH_Number> RadiusOfBoltHole { get; private set; } = new GH_Structure<GH_Number>();

        /// <summary>
        /// Upper bound of the grouting-hole radius interval.
        /// </summary>
        public double RadiusOfGroutingHole { get; private set; }

        /** If y>x, deepth Range = [x,y] */
        public List<double> RadiusOfAssemblyHole { get; private set; } = new List<double>();

        /// <summary>
        /// One branch per bolt: [axial offset, bolt radius minus radial offset].
        /// </summary>
        public GH_Structure<GH_Number> MovesOfBolts { get; private set; } = new GH_Structure<GH_Number>();

        /// <summary>
        /// Larger bound of the third offset interval.
        /// </summary>
        public double DeepthOfExtendedHoles { get; private set; }

        /// <summary>
        /// [Min, Max] of the fourth offset interval.
        /// </summary>
        public List<double> DeepthRangOfAssemblyHole { get; private set; } = new List<double>();
        /// <summary>
        /// One value per handhole branch: the larger bound of its interval.
        /// </summary>
        public GH_Structure<GH_Number> LengthOfHandhole { get; private set; } = new GH_Structure<GH_Number>();

        /// <summary>
        /// One value per handhole branch: the smaller bound of its interval.
        /// </summary>
        public GH_Structure<GH_Number> FilletOfHandhole { get; private set; } = new GH_Structure<GH_Number>();

        /// <summary>
        /// T0 then T1 of the third length interval, in entered order.
        /// </summary>
        public List<double> LengthAndExtendedHole { get; private set; } = new List<double>();

        /// <summary>
        /// One branch per joint: [edge distance T0, derived extended-hole distance].
        /// </summary>
        public GH_Structure<GH_Number> DistancesOfHandhole { get; private set; } = new GH_Structure<GH_Number>();

        /// <summary>
        /// [Min, Max] of the third distance interval.
        /// </summary>
        public List<double> DistanceOfAssemblyHole { get; private set; } = new List<double>();
        /// <summary>
        /// One flag per joint, true where that joint's distance T1 is below 0.1.
        /// </summary>
        public List<bool> IsBlend { get; private set; } = new List<bool>();

        internal Holes() { }
    }
}
