/*
 * Builds a Basic object from a tunneling direction, a base plane, an inner-to-outer radius
 * interval and a segment width, in millimetres. It outputs that object along with a text dump of
 * its properties. The nested BasicFactory creates an empty Basic and fills it step by step through
 * reflection: direction, plane and width first, then the radii and thickness, then the layout and
 * mirror transforms, and finally the inner and outer circles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using SelneRa.Properties;

namespace SelneRa.Tunnel_Shield
{
    public class BasicData : GH_Component
    {
        public BasicData()
            : base("BasicData", "B", "It includes the setting of basic parameters such as the direction of shield tunneling, " +
                                      "\nBase plane, the inner and outer radus, and the width of the segments.Unit:mm." +
                                      "\n包括盾构掘进方向、基准平面、内外径、管片宽度等基础参数的设置。单位：毫米。", 
                "EBThelper", "Tunnel Shield")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Direction", "D", "The direction of shield tunneling.Default false(Z_axis)." +
                                                            "\n盾构掘进方向。默认为false（Z轴）。"
                , GH_ParamAccess.item, false);
            pManager.AddPlaneParameter("BasePlane", "P", "Base plane，is perpendicular to the segments." +
                                                          "\n基准平面，与管片垂直。",
                GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddIntervalParameter("RadiusRange", "R", "The radius of range, the inner radius to the outer radius of shield segment." +
                                                                "\n半径区间，盾构管片内径到外径。"
                , GH_ParamAccess.item, new Interval(3450, 3850));
            pManager.AddIntegerParameter("Width", "W", "The width (along the axial direction) of shield segments." +
                                                        "\n盾构管片的宽度（沿轴线方向）。", GH_ParamAccess.item, 1600);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("BasicData", "B", "Basic data of segments." +
                                                            "\n管片基础数据。", GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T", "Print all the parameters." +
                                                    "\n以字符类型输出所有参数。", GH_ParamAccess.item);
        }

        /// <summary>
        /// If any of the four inputs fails to read, the method returns before either output is set.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool direction = false; 
            Plane plane = new Plane();
            Interval interval = new Interval();
            int width = 0;
            if (!DA.GetData(0, ref direction)) return;
            if (!DA.GetData(1, ref plane)) return;
            if (!DA.GetData(2, ref interval)) return;
            if (!DA.GetData(3, ref width)) return;

            // An interval that fails ValidateRadius makes Create throw out of SolveInstance.
            var basic = BasicFactory.Create(direction, plane, width, interval);
            var print = new PrintAll();
            string test = print.PrintProperties(basic);
            DA.SetData(0, basic);
            DA.SetData(1, test);
        }
        
        protected override System.Drawing.Bitmap Icon => null;
        
        public override Guid ComponentGuid
        {
            get { return new Guid("5657650B-F4DD-4532-931F-F9D3A3F98710"); }
        }

        /// <summary>
        /// 静态工厂类-用于创建Basic类的实例对象.
        /// </summary>
        static class BasicFactory
        {
            /// <summary>
            /// 静态方法创建Basic类的实例对象.
            /// </summary>
            /// <param name="direction">盾构掘进的方向-纵轴CW</param>
            /// <param name="plane">基准平面</param>
            /// <param name="width">管片宽度</param>
            /// <param name="interval">半径区间</param>
            /// <returns></returns>
            public static Basic Create(bool direction, Plane plane, int width, Interval interval)
            {
                Basic output = new Basic();
                SetDirectionAndPlaneAndWidth(output, direction, plane, width);
                // Validation happens here, after the direction, plane and width have already been
                // written.
                SetRadiuses(output, interval);
                SetTransforms(output, plane, width);
                SetCircles(output, plane, interval);
                return output;
            }

            private static void SetDirectionAndPlaneAndWidth(Basic basic, bool direction, Plane plane, int width)
            {
                SetProperty(basic, nameof(Basic.Direction), direction);
                SetProperty(basic, nameof(Basic.BasePlane), plane);
                SetProperty(basic, nameof(Basic.Width), width);
            }
            private static void SetRadiuses(Basic basic, Interval interval)
            {
                ValidateRadius(interval);
                // Thickness is the radius difference: the default 3450–3850 gives 400.
                SetProperty(basic, nameof(Basic.Thickness), interval.Length);
                var radiusesField = typeof(Basic).GetField("_radiuses", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (radiusesField != null)
                {
                    // Convert.ToInt16 rounds each radius to a short, which widens back to int; the
                    // 30000 upper limit in ValidateRadius keeps values inside the short range.
                    var newRadiuses = new List<int>
                        { Convert.ToInt16(interval.Min), Convert.ToInt16(interval.Max) };
                    radiusesField.SetValue(basic, newRadiuses);
                }
            }
            
            private static void SetTransforms(Basic basic, Plane plane, int width)
            {
                // The first layout transform is a zero translation, leaving geometry in place; the
                // second shifts it one width backwards along the plane normal.
                var transform1 = Transform.Translation(0 * plane.ZAxis);
                var transform2 = Transform.Translation(-width * plane.ZAxis);
                // The mirror plane is the base plane moved half a width back, so mirroring
                // reflects across the middle of the segment; with width 1600, that is 800 along
                // the negative normal.
                var mirrorTransform = Transform.Translation(-0.5 * width * plane.ZAxis);
                var mirrorPlane = new Plane(plane);
                mirrorPlane.Transform(mirrorTransform);
                SetProperty(basic, nameof(Basic.Mirror), Transform.Mirror(mirrorPlane));
                var transformsField = typeof(Basic).GetField("_transforms", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (transformsField != null)
                {
                    var newTransforms = new List<Transform> { transform1, transform2 };
                    transformsField.SetValue(basic, newTransforms);
                }
            }
            private static void SetCircles(Basic basic, Plane plane, Interval interval)
            {
                // Both circles lie in the base plane, with the inner circle appended before the
                // outer one.
                var small = new Circle(plane, interval.Min);
                var big = new Circle(plane, interval.Max);
                var smallCurve = new GH_Curve(small.ToNurbsCurve());
                var bigCurve = new GH_Curve(big.ToNurbsCurve());
                var circles = new GH_Structure<GH_Curve>();
                circles.Append(smallCurve);
                circles.Append(bigCurve);
                SetProperty(basic, nameof(Basic.Circles), circles);
            }
            
            /// <summary>
            /// Sets a property by name through its setter, including private setters. An unknown
            /// name or a property with no setter is skipped without an error, so nameof keeps these
            /// calls tied to Basic's members.
            /// </summary>
            private static void SetProperty(Basic basic, string propertyName, object value)
            {
                var property = typeof(Basic).GetProperty(propertyName);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(basic, value);
                }
            }

            private static void ValidateRadius(Interval interval)
            {
                // Rejects a reversed interval, an inner radius below 2000 or an outer radius above
                // 30000.
                if (interval.IsDecreasing || interval.Min < 2000 || interval.Max > 30000)
                {
                    throw new ArgumentException("The radius range should be input in ascending order, " +
                                                "\nand the radius should fall within the range of 2000 to 30000mm." +
                                                "\n半径范围应由小到大输入，且半径在2000-30000mm范围.");
                }
            }
        }
    }
}
