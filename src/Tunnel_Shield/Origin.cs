/*
 * Builds annular geometry from the circles, radii and transforms held by Basic and the angle lists
 * held by Segment and Joint, and returns most of it as Grasshopper data trees whose branch index
 * carries meaning. CreateBreps drives the main path. CreateLoop extrudes the ring between the
 * first two circles, and CreateMergeJoints places radial lines at cumulative segment angles and
 * passes them twice through CreateJoint to get a pair of trimmed, moved cut lines per joint. Each
 * pair is then lofted into a cutting surface that splits the ring. The remaining methods use the
 * same running sums to produce outline circles, offset circles, curve parameters at given angles
 * and axial translations.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Path = Grasshopper.Kernel.Data.GH_Path;


namespace SelneRa.Tunnel_Shield
{
    public class Origin
    {



        /// <summary>
        /// 创建合并用的连接线（移动后）。
        /// </summary>
        /// <param name="basic">基本参数</param>
        /// <param name="segment">分段参数</param>
        /// <returns>一组连接线</returns>
        internal static GH_Structure<GH_Curve> CreateMergeJoints(Basic basic, Segment segment)
        {
            var radiuses = basic.Radiuses;
            var transforms = basic.Transforms;


            var circles = basic.Circles.get_DataList(0);
            var segmentDegreePrefixSums = new List<double>(segment.Degrees.Count);
            // Entry k is the sum of the first k+1 segment angles, so Degrees [30, 60, 90] gives
            // [30, 90, 180], each being a joint angle measured from the circle's start point.
            segmentDegreePrefixSums.AddRange(segment.Degrees.Select((d, i) => segment.Degrees.Take(i + 1).Sum()));


            var points = new GH_Structure<GH_Point>();
            for (int i = 0; i < circles.Count; i++)
            {
                for (int j = 0; j < segmentDegreePrefixSums.Count; j++)
                {
                    var radian = RhinoMath.ToRadians(segmentDegreePrefixSums[j]);
                    // Arc length is radians times this circle's radius, so radiuses must line up
                    // index by index with the circles; at 90 degrees on radius 10 the point lies
                    // 15.71 along the curve from its start.
                    var point = circles[i].Value.PointAtLength(radian * radiuses[i]);
                    // Branch j collects one point per circle at the same cumulative angle, so each
                    // branch later becomes one radial line running from the first circle outward.
                    points.Append(new GH_Point(point), new Path(j));
                }
            }

            var joints = new GH_Structure<GH_Curve>();
            foreach (var path in points.Paths)
            {
                var pointsInCurve = new List<Point3d>();
                foreach (var point in points.get_Branch(path))
                {
                    pointsInCurve.Add(((GH_Point)point).Value);
                }
                var polylineCurve = new Polyline(pointsInCurve);
                joints.Append(new GH_Curve(polylineCurve.ToNurbsCurve()), path);
            }


            // Each call gets its own copy because CreateJoint flattens and overwrites the tree it
            // receives; the two calls differ in the final transform and in which side gets the
            // positive offset.
            var jointA = CreateJoint(basic, segment, joints.Duplicate(), transforms[0], 2.0, false);
            var jointB = CreateJoint(basic, segment, joints.Duplicate(), transforms[1], 2.0,true);

            var newJoints = new GH_Structure<GH_Curve>();
            foreach (var path in jointA.Paths)
            {
                // Both results are grafted the same way, so matching paths pair line i of A at
                // index 0 with line i of B at index 1, the order CreateBreps reads them in.
                newJoints.AppendRange(jointA.get_Branch(path).Cast<GH_Curve>(), path);
                newJoints.AppendRange(jointB.get_Branch(path).Cast<GH_Curve>(), path);
            }

            return newJoints;
        }

        /// <summary>
        /// 生成一个绕X轴单位长度旋转体面。
        /// </summary>
        /// <param name="basic"></param>
        /// <returns></returns>
        internal static Brep CreateLoop(Basic basic)
        {
            var curves = new List<Curve>(){
                basic.Circles.get_DataList(0)[0].Value,
                basic.Circles.get_DataList(0)[1].Value
            };

            // Nested closed curves give a planar face with a hole, and only the first face of the
            // first result is extruded.
            var surface = Brep.CreatePlanarBreps(curves, 0.001);

            // A negative length points the line opposite the plane normal, so the ring is extruded
            // Width units behind the base plane.
            var exdir = new Line(basic.BasePlane.Origin, basic.BasePlane.Normal, -basic.Width).ToNurbsCurve();

            return surface[0].Faces[0].CreateExtrusion(exdir, true);
        }

        /// <summary>
        /// 切割出基本体状物。
        /// </summary>
        /// <param name="basic"></param>
        /// <param name="segment"></param>
        /// <returns></returns>
        internal static List<Brep> CreateBreps(Basic basic, Segment segment)
        {
            var cuttingBreps = new List<Brep>();

            var basicBrep = CreateLoop(basic);
            var joints = CreateMergeJoints(basic, segment);

            var innerCircle = basic.Circles.get_DataList(0)[0];


            foreach (var path in joints.Paths)
            {
                var a = (GH_Curve)joints.get_Branch(path)[0];
                var b = (GH_Curve)joints.get_Branch(path)[1];
                var cs = new List<Curve>() { a.Value, b.Value };

                // Each joint's A and B lines are lofted into one cutting surface, and only the
                // first loft result is kept.
                var brep = Brep.CreateFromLoft(cs, Point3d.Unset, Point3d.Unset, LoftType.Normal, false)[0];
                cuttingBreps.Add(brep);
            }

            // All cutting surfaces split the extruded ring at once, and each open piece is capped
            // below so its volume centroid can be computed.
            var split = basicBrep.Split(cuttingBreps, 0.001).ToList();

            var segments = new List<Brep>();
            var distances = new List<double>();

            foreach (var seg in split)
            {
                var capped = seg.CapPlanarHoles(0.001);
                segments.Add(capped);

                var volumeMassProperties = VolumeMassProperties.Compute(capped);
                var centroid = volumeMassProperties.Centroid;

                // The out value of Curve.ClosestPoint is the parameter of the nearest point rather
                // than a distance, so the pieces end up sorted by where their centroids fall along
                // the inner circle from its seam.
                innerCircle.Value.ClosestPoint(centroid, out double distance);

                distances.Add(distance);
            }

            // 将 segment 和 distance 组合成一个配对列表
            var pairs = segments.Zip(distances, (seg, num) => new { Segment = seg, Number = num }).OrderBy(pair => pair.Number).ToList();

            // 提取经过排序的片段数组
            var sortedSegments = pairs.Select(pair => pair.Segment).ToList();

            return sortedSegments;
        }


        /// <summary>
        /// 创建小齿轮的轮廓线。
        /// </summary>
        /// <param name="basic"></param>
        /// <returns></returns>
        internal static GH_Structure<GH_Curve> CreateOutlines(Basic basic)
        {
            // Only transforms[1] is applied here. Branch 0 keeps the circles as they are, and
            // branch 1 holds copies moved to the position of the second face.
            var transforms = basic.Transforms;

            var circles = basic.Circles.ToList();
            var movedWheels = new List<GH_Curve>(2);
            // Only the first two circles get moved copies, even when circles holds more.
            foreach (var w in new int[] { 0, 1 })
            {
                var wheel = (GH_Curve)circles[w].Duplicate();
                wheel.Transform(transforms[1]);
                movedWheels.Add(wheel); //将转盘面相对轴面移动到指定位置。
            }

            var outlines = new GH_Structure<GH_Curve>();
            outlines.AppendRange(circles, new Path(0));
            outlines.AppendRange(movedWheels, new Path(1));
            return outlines;
        }

        /// <summary>
        /// JointName = AxialPosition + RadialPosition
        /// AxialPosition = shaft + wheel
        /// RadialPosition = 0 + 1
        /// </summary>
        /// <param name="basic"></param>
        /// <param name="segment"></param>
        /// <param name="curves"></param>
        /// <param name="transform"></param>
        /// <param name="scale"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        internal static GH_Structure<GH_Curve> CreateJoint(Basic basic, Segment segment,
            GH_Structure<GH_Curve> curves, Transform transform,
            double scale, bool reverse = false)
        {
            curves.Flatten(null);

            // The joint lines at ID-1 and ID bound the segment being cut, so segment.ID must be at
            // least 1 and below the number of joint lines.
            var circleA = (GH_Curve)curves.get_Branch(0)[segment.ID - 1];
            var circleB = (GH_Curve)curves.get_Branch(0)[segment.ID];
            var splitCurves = new List<Curve>() { circleA.Value, circleB.Value };
            // The two lines turn by equal and opposite angles about their start points on the
            // first circle; Transform.Rotation with only a center turns about the world Z axis.
            var splitDegrees = new List<double>() { segment.Degree, -segment.Degree };
            var splitOffsets = new List<int> { segment.Width, -segment.Width };


            // Reversing swaps which line gets +Width and which gets -Width, so jointB's lines are
            // offset to the opposite sides from jointA's.
            if (reverse) splitOffsets.Reverse();

            for (int i = 0; i < splitCurves.Count; i++)
            {
                var radian = RhinoMath.ToRadians(splitDegrees[i]);
                splitCurves[i].Transform(Transform.Rotation(radian, splitCurves[i].PointAtStart));

                // The offset runs in the base plane with sharp corners, and only the first
                // resulting curve replaces the line.
                var offsetCurves = splitCurves[i].Offset(basic.BasePlane, splitOffsets[i], 0.001, CurveOffsetCornerStyle.Sharp);

                splitCurves[i] = offsetCurves[0];
            }

            curves.get_Branch(0)[segment.ID - 1] = new GH_Curve(splitCurves[0]);
            curves.get_Branch(0)[segment.ID] = new GH_Curve(splitCurves[1]);

            for (int i = 0; i < curves.get_Branch(0).Count; i++)
            {
                var jointCurve = (GH_Curve)curves.get_Branch(0)[i];
                var midPoint = jointCurve.Value.PointAtNormalizedLength(0.5);
                // Doubling each line about its midpoint makes it reach past the circles so it
                // crosses them; with radii 10 and 20, a line of length 10 becomes 20 and overhangs
                // 5 at each end.
                var scaleTransform = Transform.Scale(midPoint, scale);

                var scaledCurve = jointCurve.Value.DuplicateCurve();
                scaledCurve.Transform(scaleTransform);

                // For each circle in branch 0 this takes the first intersection's parameter on the
                // scaled line; a circle the line misses leaves an empty list, and indexing that
                // list throws.
                var intersectCircles =
                    from ghcurve in basic.Circles.get_DataList(0)
                    let intersection = Intersection.CurveCurve(scaledCurve, ghcurve.Value, 0.01, 0.01)
                    let paraA = (from item in intersection select item.ParameterA).ToList()[0]
                    select paraA;


                // Splitting at those parameters and keeping the longest piece keeps the span
                // between the circles: in the example above the pieces are 5, 10 and 5 long, so
                // the middle one is kept.
                var c = (from t in scaledCurve.Split(intersectCircles) orderby t.GetLength() descending select t).First();
                c.Transform(transform);

                curves.get_Branch(0)[i] = new GH_Curve(c);
            }

            // Grafting puts each line in its own path, which lets CreateMergeJoints pair the two
            // results path by path.
            curves.Graft(GH_GraftMode.GraftAll);

            return curves;
        }

        /// <summary>
        /// 依据轴向乘式计算和径向乘式计算出邻边偏移后的圆列线。
        /// </summary>
        /// <param name="basic"></param>
        /// <param name="joint"></param>
        /// <returns></returns>
        internal static GH_Structure<GH_Curve> OffsetCircles(Basic basic, Joint joint)
        {
            var stackTrees = new GH_Structure<GH_Curve>();
            // Each radius is Radiuses[0] plus a running sum of the radial offsets, so a base of 10
            // with offsets [2, 3] gives circles of radius 12 and 15.
            var radials = joint.RadialOffset.Select((d, i) => joint.RadialOffset.Take(i + 1).Sum() + basic.Radiuses[0]).ToList();

            var moves = basic.Transforms;

            // The query is lazy and is enumerated once per branch below, so the circles are built
            // twice; each pair is an unmoved circle plus a copy moved by transforms[1].
            var circles = radials.Select(radius =>
            {
                var circleA = new Circle(basic.BasePlane, radius);
                var circleB = new Circle(basic.BasePlane, radius);
                circleB.Transform(moves[1]);
                return (new GH_Curve(circleA.ToNurbsCurve()), new GH_Curve(circleB.ToNurbsCurve()));
            });

            stackTrees.AppendRange(circles.Select(c => c.Item1), new Path(0));
            stackTrees.AppendRange(circles.Select(c => c.Item2), new Path(1));
            return stackTrees;
        }


        /// <summary>
        /// 根据极坐标曲线上点的弧长（角度 × 曲线半径），调取弧长参数。以下为算法：
        /// prefixSums indexOf i 等于 segments indexOf i + 1 的和。
        /// </summary>
        /// <param name="basic"></param>
        /// <param name="segment"></param>
        /// <param name="joint"></param>
        /// <returns>返回一级树的结果。每项结果按path分支</returns>
        internal static GH_Structure<GH_Number> GetParameter(Basic basic, Segment segment, Joint joint)
        {
            var parameters = new GH_Structure<GH_Number>();

            var lineRotationSums =
                segment.Degrees.Select((d, i) => segment.Degrees.Take(i + 1).Sum()).ToList();

            var radials =
                joint.RadialOffset.Select((d, i) => joint.RadialOffset.Take(i + 1).Sum() + basic.Radiuses[0]).ToList();


            for (int k = 0; k < radials.Count; k++)
            {
                var parameter = new List<GH_Number>();
                var arc = new Circle(basic.BasePlane, radials[k]).ToNurbsCurve();
                foreach (var sum in lineRotationSums)
                {
                    var radian = RhinoMath.ToRadians(sum);
                    // A NURBS circle is not parameterized by arc length, so LengthParameter turns
                    // each cumulative angle's arc length into a curve parameter; radius 12 at 90
                    // degrees asks for length 18.85.
                    arc.LengthParameter(radian * radials[k], out var paraArc);
                    parameter.Add(new GH_Number(paraArc));
                }
                parameters.AppendRange(parameter, new Path(k));
            }
            return parameters;
        }

        /// <summary>
        /// 计算轴方向上的偏移线。
        /// </summary>
        /// <param name="basic"></param>
        /// <param name="joint"></param>
        /// <returns></returns>
        internal static GH_Structure<GH_Transform> AxialMoves(Basic basic,Joint joint)
        {
            var movesTree = new GH_Structure<GH_Transform>();

            var frame = basic.BasePlane;

            // Branch 0 holds translations of -d along the base plane's Z axis and branch 1 holds
            // +d, so an offset of 5 on a world XY plane moves to z = -5 and z = +5.
            var moves1 = (from d in joint.AxialOffset
                          let move = new GH_Transform(Transform.Translation(-d * frame.ZAxis))
                          select move).ToList();

            var moves2 = (from d in joint.AxialOffset
                          let move = new GH_Transform(Transform.Translation(d * frame.ZAxis))
                          select move).ToList();

            movesTree.AppendRange(moves1, new Path(0));
            movesTree.AppendRange(moves2, new Path(1));

            return movesTree;
        }
    }
}
