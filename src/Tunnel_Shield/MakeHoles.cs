/*
 * Builds bolt-axis arcs and handhole cutting solids for a segmented tunnel ring in Grasshopper.
 * GetVectorsAndAxis places bolts along the ring circle (paths {0;0}, and {0;1} for the mirrored
 * side) and at the segment joints (paths {1;0} and {1;1}). It returns grafted axis arcs, plus
 * tangent, radial and vertical vectors for each arc end, stored under the same grafted paths.
 * GetEdgePtsOfHandholes uses those vectors to offset two edge points at each arc end.
 * GetProfileOfHandholes turns each pair of points into a closed outline, extrudes it and unions it
 * with a pipe along the axis. The calls must run in that order, because each step looks up the
 * previous step's trees by path.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneRa.Tunnel_Shield
{
    /// <summary>
    /// All methods are static and share no state; the Grasshopper trees are the only link between
    /// them.
    /// </summary>
    public class MakeHoles
    {
        /// <summary>
        /// 拿到螺栓单侧2条轴线，对称得到2组共4条轴线
        /// add:向量
        /// </summary>
        /// <param name="basic">环板</param>
        /// <param name="holes">螺栓和手孔参数合集</param>
        internal static GH_Structure<GH_Curve> GetVectorsAndAxis(Basic basic, Segment segment, Holes holes, Parts parts, out GH_Structure<GH_Vector> tangentVectors, out GH_Structure<GH_Vector> radialVectors, out GH_Structure<GH_Vector> verticalVectors, out GH_Structure<GH_Point> originsOfBoltsAxis)
        {
            Plane basePlane = basic.BasePlane;
            double startDegree = parts.StartDegree;
            GH_Structure<GH_Number> movesOfBolts = holes.MovesOfBolts;
            Transform mirror = basic.Mirror;
            GH_Structure<GH_Curve> axisOfBolts = new GH_Structure<GH_Curve>();
            originsOfBoltsAxis = new GH_Structure<GH_Point>();
            verticalVectors = new GH_Structure<GH_Vector>();
            tangentVectors = new GH_Structure<GH_Vector>();
            radialVectors = new GH_Structure<GH_Vector>();
            //每一片弧线分别进行多点
            GH_Structure<GH_Curve> jointsCrvs = Origin.CreateMergeJoints(basic, segment);
            // Each joint axis is a straight line from the start of a branch's first curve to the
            // end of its second curve. Branches with fewer than two curves are skipped, so there
            // is one joint bolt per usable branch.
            List<Curve> axisCrvs = new List<Curve>();
            foreach (var item in jointsCrvs.Branches)
            {
                if (item.Count < 2) continue;
                Point3d pointStart = item[0].Value.PointAtStart;
                Point3d pointEnd = item[1].Value.PointAtEnd;
                axisCrvs.Add(new Line(pointStart, pointEnd).ToNurbsCurve());
            }
            Curve circleCurve = basic.Circles.get_DataList(0)[0].Value.DuplicateCurve();
            // Transform.Rotation with only a centre point turns about the world Z axis. The copy
            // is rotated by startDegree so that the division points, and so the ring bolts, begin
            // at that angle.
            circleCurve.Transform(Transform.Rotation(Rhino.RhinoMath.ToRadians(startDegree), basePlane.Origin));
            circleCurve.DivideByCount(parts.Count, true, out Point3d[] pts);
            // Passing a single vector, the plane's Z axis, does two things: GetCrvsOfBolt reads
            // branch 0 of the handhole tables, and every ring-bolt plane gets that axis as its X
            // direction.
            List<GH_Curve> curvesOfBolts = GetCrvsOfBolt(pts.ToList(), new Plane(basePlane), movesOfBolts.get_DataList(0), new List<Vector3d>() { basePlane.ZAxis }, holes, out List<GH_Point> centers);
            // Mirrored arcs are reversed so that start and end swap. This keeps the start/end
            // vectors and handhole ends in the same order as on the unmirrored side.
            List<GH_Curve> mirroredCurves = curvesOfBolts.Select(c => { var crv = c.Value.DuplicateCurve(); crv.Transform(mirror); crv.Reverse(); return new GH_Curve(crv); }).ToList();
            List<GH_Point> mirroredCenters = centers.Select(p => { var pt = p.Value; pt.Transform(mirror); return new GH_Point(pt); }).ToList();

            axisOfBolts.AppendRange(curvesOfBolts, new GH_Path(0, 0));
            axisOfBolts.AppendRange(mirroredCurves, new GH_Path(0, 1));
            originsOfBoltsAxis.AppendRange(centers, new GH_Path(0, 0));
            originsOfBoltsAxis.AppendRange(mirroredCenters, new GH_Path(0, 1));

            // Joint bolts sit on a second copy of the ring circle, moved along -Z by the first
            // value in branch 1 of the bolt moves. For example, a value of 300 moves it 300 units
            // against the plane normal.
            Curve movedCircle = basic.Circles.get_DataList(0)[0].Value.DuplicateCurve();
            Transform transformation = Transform.Translation(-movesOfBolts.get_DataList(1)[0].Value * basePlane.ZAxis);
            movedCircle.Transform(transformation);

            var newBasePlane = new Plane(basePlane);
            newBasePlane.Transform(transformation);

            // Pass 0 places joint bolts on the moved circle. The circle and plane are then
            // mirrored, so pass 1 places the mirrored set against the same joint lines, filling
            // {1;0} and then {1;1}.
            for (int i = 0; i < 2; i++)
            {
                List<Point3d> jointPts = axisCrvs.Select(crv =>
                {
                    // The joint bolt point is the point on the moved circle closest to the joint
                    // line. The circle's tangent there becomes that bolt plane's X direction.
                    crv.ClosestPoints(movedCircle, out Point3d ptOnCrv, out Point3d closestPt);
                    return closestPt;
                }).ToList();

                List<Vector3d> vectors = jointPts.Select(pt =>
                {
                    movedCircle.ClosestPoint(pt, out double t);
                    return movedCircle.TangentAt(t);
                }).ToList();

                // With more than one joint, vectors has several entries, so branch 1 of the
                // handhole tables is read; a single joint would fall back to branch 0.
                List<GH_Curve> curvesOfJointBolts = GetCrvsOfBolt(jointPts, newBasePlane, movesOfBolts.get_DataList(1), vectors, holes, out List<GH_Point> jointBoltCenters);
                axisOfBolts.AppendRange(curvesOfJointBolts, new GH_Path(1, i));
                originsOfBoltsAxis.AppendRange(jointBoltCenters, new GH_Path(1, i));

                movedCircle.Transform(mirror);
                newBasePlane.Transform(mirror);
            }

            //计算纵向向量
            foreach (var path in axisOfBolts.Paths)
            {
                // Arc i under path gets its own branch, path+i. Each such branch holds two
                // entries: index 0 for the arc start and index 1 for the arc end. These paths
                // match the grafted axis paths made at the end.
                var curves = axisOfBolts.get_DataList(path);
                var origins = originsOfBoltsAxis.get_DataList(path);

                for (int i = 0; i < curves.Count; i++)
                {
                    // 添加分支
                    GH_Path newpath = AppendBranch(path, i);
                    // 计算切向量
                    var tangentVector = new List<GH_Vector>();
                    tangentVector.Add(new GH_Vector(curves[i].Value.TangentAtStart));
                    tangentVector.Add(new GH_Vector(curves[i].Value.TangentAtEnd));
                    tangentVectors.AppendRange(tangentVector, newpath);

                    var radialVector = new List<GH_Vector>();
                    // The radial vectors are unit vectors pointing from each arc end toward the
                    // bolt centre.
                    var radialVectorFirst = origins[i].Value - curves[i].Value.PointAtStart;
                    var radialVectorLast = origins[i].Value - curves[i].Value.PointAtEnd;
                    radialVectorFirst.Unitize();
                    radialVectorLast.Unitize();
                    radialVector.Add(new GH_Vector(radialVectorFirst));
                    radialVector.Add(new GH_Vector(radialVectorLast));
                    radialVectors.AppendRange(radialVector, newpath);

                    // Two identical vertical vectors are appended, so the branch lines up with the
                    // start/end pair. For ring bolts the vector is the ring tangent at division
                    // point pts[i], mirrored on {0;1}; for joint bolts it is the base plane Z
                    // axis. Transforming a Vector3d ignores translation, so only the mirror's
                    // linear part acts.
                    for (int j = 0; j < 2; j++)
                    {
                        if (path.get_Dimension(0) == 0)
                        {
                            //到环板上找该最近点
                            circleCurve.ClosestPoint(pts[i], out double t);
                            Vector3d vector = circleCurve.TangentAt(t);
                            vector.Transform(mirror);
                            GH_Vector vector1 = new GH_Vector(circleCurve.TangentAt(t));

                            verticalVectors.Append(path.get_Dimension(1) == 0 ? vector1 : new GH_Vector(vector), newpath);
                        }
                        else
                        {
                            verticalVectors.Append(new GH_Vector(basePlane.ZAxis), newpath);
                        }
                    }
                }
            }
            // Grafting gives every arc its own branch by appending its index. For example, the
            // third arc of {0;1} moves to {0;1;2}, which makes the axis paths equal to the vector
            // paths. The origins tree is left ungrafted.
            axisOfBolts.Graft(GH_GraftMode.None);
            return axisOfBolts;
        }
        /// <summary>
        /// 得到最外侧两点
        /// </summary>
        internal static GH_Structure<GH_Point> GetEdgePtsOfHandholes(Basic basic, Holes holes, GH_Structure<GH_Curve> axisOfBolts, GH_Structure<GH_Vector> tangentVectors, GH_Structure<GH_Vector> radialVectors, GH_Structure<GH_Vector> verticalVectors)
        {
            GH_Structure<GH_Number> distancesOfHandhole = holes.DistancesOfHandhole;
            GH_Structure<GH_Number> lengthOfHandhole = holes.LengthOfHandhole;
            GH_Structure<GH_Point> edgePts = new GH_Structure<GH_Point>();
            // Each axis path is expected to be grafted and to hold one arc, so path directly
            // indexes the two-entry vector branches. Dimension 0 (0 for ring, 1 for joint) picks
            // the handhole table branch by index.
            foreach (var path in axisOfBolts.Paths)
            {
                var curves = axisOfBolts.get_DataList(path);
                for (int i = 0; i < verticalVectors.get_DataList(path).Count; i++)
                {
                    GH_Path newpath = AppendBranch(path, i);
                    // Worked case: with a handhole distance item 1 of 30 and a length of 100, the
                    // arc end moves 30 toward the bolt centre. Then pt1 and pt2 are placed 50 to
                    // either side along the vertical vector, 100 apart, under path+end.
                    Transform trans_radialVector = Transform.Translation((distancesOfHandhole.get_DataList(path.get_Dimension(0))[1].Value) * radialVectors.get_DataList(path)[i].Value);
                    Transform trans_verticalVector1 = Transform.Translation((0.5 * lengthOfHandhole.get_DataList(path.get_Dimension(0))[0].Value) * verticalVectors.get_DataList(path)[i].Value);
                    Transform trans_verticalVector2 = Transform.Translation((-0.5 * lengthOfHandhole.get_DataList(path.get_Dimension(0))[0].Value) * verticalVectors.get_DataList(path)[i].Value);
                    Point3d startPoint = i == 0 ? curves[0].Value.PointAtStart : curves[0].Value.PointAtEnd;
                    startPoint.Transform(trans_radialVector);
                    Point3d pt1 = startPoint;
                    Point3d pt2 = startPoint;
                    pt1.Transform(trans_verticalVector1);
                    pt2.Transform(trans_verticalVector2);
                    edgePts.Append(new GH_Point(pt1), newpath);
                    edgePts.Append(new GH_Point(pt2), newpath);
                }
            }
            return edgePts;
        }
        /// <summary>
        /// 获取螺栓插入件弧线等分后散点
        /// </summary>
        internal static List<GH_Curve> GetCrvsOfBolt(List<Point3d> pts, Plane plane, List<GH_Number> values, List<Vector3d> vectors, Holes holes, out List<GH_Point> centers)
        {
            // The radius is item 1 of branch 0 of the bolt-hole radii. The handhole branch is 1
            // when more than one direction vector is passed, as for joint bolts, and 0 otherwise.
            double radius = holes.RadiusOfBoltHole.get_DataList(0)[1].Value;
            double distance = holes.DistancesOfHandhole.get_DataList(vectors.Count > 1 ? 1 : 0)[0].Value;
            double length = holes.LengthOfHandhole.get_DataList(vectors.Count > 1 ? 1 : 0)[0].Value;

            //带上平面和值求新的pt
            List<Plane> planesOfBolts = GetPlaneOfBolts(pts, plane, values, vectors);
            centers = planesOfBolts.Select(p => new GH_Point(p.Origin)).ToList();
            // Each plane origin becomes a bolt centre, and a circle of that radius is drawn in the
            // bolt plane around it.
            List<NurbsCurve> circles = planesOfBolts.Select(p => new Circle(p, radius).ToNurbsCurve()).ToList();
            List<Vector3d> tanVectors = pts.Select((p, i) =>
            {
                circles[i].ClosestPoint(p, out double t);
                // TangentAt returns a unit vector, so this offset has the length of the handhole
                // distance. For example, a distance of 40 marks points 40 units to either side of
                // the circle point nearest the input point.
                Vector3d tanVector = circles[i].TangentAt(t) * distance;
                return tanVector;
            }).ToList();

            return pts.Select((pt, i) =>
            {
                //首先在能看到的圆上分割，长身体两边
                var (t1, t2) = GetSplitParams(circles[i], pt, tanVectors[i]);
                // The circle is cut at both parameters, and the first piece that Split returns is
                // kept as the bolt axis arc.
                var curve = circles[i].Split(new[] { t1, t2 }).First();
                return new GH_Curve(curve);
            }).ToList();
        }
        private static (double t1, double t2) GetSplitParams(Curve circle, Point3d pt, Vector3d tanVector)
        {
            // Points offset both ways along the tangent are pulled back onto the circle, and their
            // parameters are returned in ascending order, as Split expects.
            var pt1 = pt + tanVector;
            var pt2 = pt - tanVector;

            circle.ClosestPoint(pt1, out double t1);
            circle.ClosestPoint(pt2, out double t2);

            return t1 < t2 ? (t1, t2) : (t2, t1);
        }

        /// <summary>
        /// 找轮廓线，定义区域，和手孔半径来，自动分割完成
        /// </summary>
        internal static GH_Structure<GH_Brep> GetProfileOfHandholes(Holes holes, GH_Structure<GH_Point> edgePts, GH_Structure<GH_Vector> tangentVectors, GH_Structure<GH_Curve> boltsAxis)
        {
            GH_Structure<GH_Number> filletRadius = holes.FilletOfHandhole;
            GH_Structure<GH_Number> distancesOfHandhole = holes.DistancesOfHandhole;
            GH_Structure<GH_Number> radiusOfBoltHole = holes.RadiusOfBoltHole;
            GH_Structure<GH_Curve> profileOfHandholes = new GH_Structure<GH_Curve>();

            // Every grafted axis path is paired with end indices 0 and 1. Each end reads its edge
            // points from branch path+end, and its fillet radius from branch 0 or 1 according to
            // dimension 0.
            var profiles = boltsAxis.Paths
               .SelectMany(path => Enumerable.Range(0, 2).Select(i => new { path, i }))
               .Select(tuple =>
               {
                   var path = tuple.path;
                   var i = tuple.i;

                   // 获取螺栓轴线
                   var curves = boltsAxis.get_DataList(path);

                   // 获取端点
                   var p1 = i == 0 ? curves[0].Value.PointAtStart : curves[0].Value.PointAtEnd;
                   var newpath = AppendBranch(path, i);
                   var newpts = edgePts.get_DataList(newpath);

                   // 计算参数
                   double radius = path.get_Dimension(0) == 0
                       ? filletRadius.get_DataList(0)[0].Value
                       : filletRadius.get_DataList(1)[0].Value;

                   // 获取方向向量
                   var tangentVector = tangentVectors.get_DataList(path)[i].Value;

                   // 生成轮廓
                   GenerateProfile(p1, newpts, radius, tangentVector, out var profile);

                   return new { profile, path };
               })
               .ToList();

            // Profiles are stored under the axis path itself, start profile first, so each branch
            // holds two profiles in end order.
            foreach (var tuple in profiles)
            {
                profileOfHandholes.Append(tuple.profile, tuple.path);
            }

        GH_Structure<GH_Brep> profileSweepOfHandholes = new GH_Structure<GH_Brep>();

            foreach (var path in profileOfHandholes.Paths)
            {
                var profileCurves = profileOfHandholes.get_DataList(path);
            var profileAndLine = new List<Brep>();
            for (int i = 0; i < profileCurves.Count; i++)
            {
                    //直线部分
                    double distance = path.get_Dimension(0) == 0
                        ? i == 0 ? -distancesOfHandhole.get_DataList(0)[0].Value : distancesOfHandhole.get_DataList(0)[0].Value
                        : i == 0 ? distancesOfHandhole.get_DataList(1)[0].Value : -distancesOfHandhole.get_DataList(1)[0].Value;

                    var tube1 = Extrusion.Create(profileCurves[i].Value, distance, true).ToBrep();

                    //中间穿过螺栓的管子
                    var radiusIn = path.get_Dimension(0) == 0 ? radiusOfBoltHole.get_DataList(0)[0].Value : radiusOfBoltHole.get_DataList(1)[0].Value;
                    var tube2 = Brep.CreatePipe(boltsAxis.get_DataList(path)[0].Value, radiusIn, false, PipeCapMode.Flat, false, 0.01, 0.01);

                    profileAndLine.Add(tube1);
                    profileAndLine.Add(tube2[0]);
                }
                // Every solid of the branch is unioned at a tolerance of 0.01, and the first
                // resulting brep is stored under the axis path.
                Brep[] profileSweepingBrep = Brep.CreateBooleanUnion(profileAndLine, 0.01);
                profileSweepOfHandholes.Append(new GH_Brep(profileSweepingBrep[0]), path);
            }
            return profileSweepOfHandholes;
        }
        /// <summary>
        /// 给结构类型用的
        /// </summary>
        internal static void GenerateProfile(Point3d center, List<GH_Point> externalPts, double radius, Vector3d tangentVector, out GH_Curve profile)
        {
            // The profile starts as an empty curve; unless exactly two edge points are given, the
            // method returns with it still empty.
            profile = new GH_Curve();

            // 验证输入 
            if (externalPts.Count != 2) return;

            // 创建平面
            Plane plane = Plane.CreateFromNormal(center, tangentVector);
            Circle circle = new Circle(plane, radius);
            NurbsCurve circleCurve = circle.ToNurbsCurve();

            // 解析点集合
            Point3d[] pts = externalPts.Select(p => p.Value).ToArray();
            // 计算中点和相关向量
            Point3d midPoint = (pts[0] + pts[1]) / 2;
            // The direction from the centre to the midpoint of the edge pair is the reference used
            // to pick the tangency point for each edge point.
            Vector3d centerToMid = midPoint - center;
            centerToMid.Unitize();

            // 定义内部函数：计算单个点的切线交点
            var processPoint = new Func<Point3d, (Point3d Pt, Curve Tangent)>(pt =>
            {
                Point3d tangencyPt = GetTangentPoint(pt, center, radius, tangentVector, centerToMid);

                // 创建切线
                Curve tangent = CreateTangent(pt, tangencyPt, 1.2);

                return (tangencyPt, tangent);
            });

            // 处理每个点
            var results = pts.Select(pt => processPoint(pt)).ToArray();
            Point3d[] ctrlPts = results.Select(r => r.Pt).ToArray();
            Curve[] ctrlTans = results.Select(r => r.Tangent).ToArray();

            // 投影到圆周
            circleCurve.ClosestPoint(ctrlPts[0], out double t1);
            circleCurve.ClosestPoint(ctrlPts[1], out double t2);

            // 将圆周在投影点处分段，并选择最短的圆弧段
            List<Curve> splitted = circleCurve.Split(new List<double> { t1, t2 }).ToList();
            // The shorter arc between the two tangency points is joined with both legs and with a
            // closing line between the legs' far ends. This gives a U-shaped closed outline, and
            // the first joined curve is returned.
            Curve selected = splitted.OrderBy(c => c.GetLength()).First();
            NurbsCurve curveBack = new Line(ctrlTans[0].PointAtEnd, ctrlTans[1].PointAtEnd).ToNurbsCurve();
            List<Curve> curveJoin = new List<Curve>() { ctrlTans[0], selected, ctrlTans[1], curveBack };
            Curve[] profilein = Curve.JoinCurves(curveJoin);
            profile = new GH_Curve(profilein[0]);
        }
        /// <summary>
        /// 计算单个点的切线交点
        /// </summary>
        private static Point3d GetTangentPoint(Point3d externalPt, Point3d center, double radius, Vector3d axis, Vector3d refDirection)
        {
            // An edge point inside or on the circle has no tangent, so the centre is returned
            // instead.
            double dist = externalPt.DistanceTo(center);

            // 处理内部点或边界情况
            if (dist <= radius)
                return center;

            // The tangency point lies at an angle of acos(r/d) from the centre-to-point direction.
            // For example, r 10 and d 20 give acos(0.5), which is 60 degrees, and the two
            // candidates are the rotations by ±60 degrees about the axis.
            double theta = Math.Acos(radius / dist);
            Vector3d unitDir = (externalPt - center);
            unitDir.Unitize();

            // 计算两个候选方向
            Vector3d candidate1 = RotateVector(unitDir, theta, axis, center);
            Vector3d candidate2 = RotateVector(unitDir, -theta, axis, center);

            // 计算候选点
            Point3d pt1 = center + candidate1 * radius;
            Point3d pt2 = center + candidate2 * radius;

            Vector3d vec1 = pt1 - center;
            Vector3d vec2 = pt2 - center;

            // The candidate making the larger angle with refDirection is returned, and pt1 on a
            // tie, so the tangency point falls on the side away from the midpoint.
            return Vector3d.VectorAngle(vec1, refDirection) < Vector3d.VectorAngle(vec2, refDirection)
                ? pt2
                : pt1;
        }
        /// <summary>
        /// 旋转向量
        /// </summary>
        private static Vector3d RotateVector(Vector3d vector, double angle, Vector3d axis, Point3d center)
        {
            // 创建旋转变换
            Transform rotation = Transform.Rotation(angle, axis, center);

            // 应用到方向向量
            Vector3d rotated = vector;
            // Transforming a Vector3d ignores translation, so center has no effect on the result;
            // only angle and axis matter.
            rotated.Transform(rotation);

            return rotated;
        }
        /// <summary>
        /// 生成切线线段
        /// </summary>
        private static Curve CreateTangent(Point3d externalPt, Point3d tangentPt, double factor)
        {
            // 创建切线线段
            Vector3d direction = externalPt - tangentPt;
            // Line(Point3d, Vector3d) ends at start plus span. For example, an edge point 50 units
            // from the tangency point gives a 60-unit leg.
            Line line = new Line(tangentPt, direction * factor);
            return line.ToNurbsCurve();
        }
        /// <summary>
        /// 获取螺栓安装平面，对点进行平面定位
        /// </summary>
        internal static List<Plane> GetPlaneOfBolts(List<Point3d> Pts, Plane plane, List<GH_Number> values, List<Vector3d> vectors)
        {
            List<Plane> planesOfBolts = Pts.Select((Pt, index) =>
                          {
                              // Each point is moved toward the plane origin by item 1 of values,
                              // so values needs at least two items. For example, 200 moves a point
                              // 200 units inward, and that point becomes the plane origin.
                              var boltVector = (plane.Origin - Pt);
                              boltVector.Unitize();
                              Transform trans_boltLength = Transform.Translation(boltVector * values[1].Value);
                              var pt = new Point3d(Pt);
                              pt.Transform(trans_boltLength);

                              // The X direction is vectors[index % count], so a single vector
                              // serves every point. The frame's Y direction is the inward bolt
                              // direction.
                              Plane plane_move = Plane.CreateFromFrame(pt, vectors[index % vectors.Count], boltVector);
                              return plane_move;
                          }).ToList();
            return planesOfBolts;
        }
        /// <summary>
        /// 添加分支
        /// </summary>
        public static GH_Path AppendBranch(GH_Path path, int branchIndex)
        {
            // 合并索引并创建新路径
            return new GH_Path(path.Indices.Concat(new[] { branchIndex }).ToArray());
        }

    }
}
