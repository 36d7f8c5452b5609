/*
 * Turns merged tunnel joint curves into grouped joint curves and into closed segment solids in
 * Grasshopper data trees. CreateJoint regroups and pairs the merged joints. SplitJoints cuts
 * offset circles where they meet the joints, trims each piece at both ends and moves it axially.
 * SideJoints builds polylines through the ends of those pieces. CreateSegments lofts the pieces,
 * side polylines and end caps through CreateSrfs and joins the lofts into one set of breps per
 * first path index.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;



namespace SelneRa.Tunnel_Shield
{
    public class ToJoints
    {
        /// <summary>
        /// Each merged-joint branch is spread so its curve at index i goes twice into branch {i}.
        /// With paths A=[a0,a1] and B=[b0,b1], branch {0} becomes a0,a0,b0,b0.
        /// </summary>
        internal static GH_Structure<GH_Curve> CreateJoint(Basic basic, Segment segment)
        {
            var originalJoints = Origin.CreateMergeJoints(basic, segment);
            var joints = new GH_Structure<GH_Curve>();
            var partition = new GH_Structure<GH_Curve>();
            originalJoints.Paths
                .SelectMany(path => originalJoints.Branch(path).Cast<GH_Curve>()
                    .SelectMany((curve, i) => Enumerable.Repeat((curve: curve, path: new GH_Path(i)), 2)))
                .ToList()
                .ForEach(x => joints.Append(x.curve, x.path));

            // 修正方向
            var pathData = joints.Paths
                .Select(path =>
                {
                    var original = joints.Branch(path).Cast<GH_Curve>().ToList();
                    // Rotates the branch one place to the right, so a0,a0,b0,b0 becomes
                    // b0,a0,a0,b0. The pairs formed below then join the last curve to the first
                    // and each curve to its neighbour.
                    var rotated = original.Skip(original.Count - 1).Concat(original.Take(original.Count - 1))
                        .ToList();
                    return new { Path = path, Branch = rotated };
                })
                .ToList();

            // mutate
            joints = new GH_Structure<GH_Curve>();
            pathData.ForEach(b => joints.AppendRange(b.Branch, b.Path));

            //partition
            foreach (var path in joints.Paths)
            {
                var jointsData = joints.Branch(path).Cast<GH_Curve>().ToList();
                // Consecutive curves are taken two at a time into {mainIndex, pair}. For
                // b0,a0,a0,b0 this gives (b0,a0) at {0,0} and (a0,b0) at {0,1}. Every branch holds
                // each curve twice, so its count is even and the two-item filter drops nothing.
                int mainIndex = path.Dimension(0);
                jointsData
                    .Select((c, i) => new { Curve = c, Group = i / 2 })
                    .GroupBy(x => x.Group)
                    .Where(g => g.Count() == 2)
                    .ToList()
                    .ForEach(g =>
                    {
                        var newPath = new GH_Path(mainIndex, g.Key);
                        partition.AppendRange(g.Select(x => x.Curve), newPath);
                    });
            }

            // Grafting gives each curve of a pair its own sub-branch.
            partition.Graft(GH_GraftMode.None);
            return partition;
        }

        /// <summary>
        /// A circle from path index i is intersected only with curve i of every merged-joint path.
        /// The circle is split at the parameters found, and piece n of each circle in path {i, j}
        /// is regathered into {i, n}. Each piece is trimmed and moved, and the paths are finally
        /// swapped so branch {n, i} holds piece n of every circle j.
        /// </summary>
        internal static GH_Structure<GH_Curve> SplitJoints(Basic basic, Segment segment, Joint joint)
        {
            var splitJoints = new GH_Structure<GH_Curve>();
            var flipJoints = new GH_Structure<GH_Curve>();
            var trimJoints = new GH_Structure<GH_Curve>();
            var circles = Origin.OffsetCircles(basic, joint);
            var originalJoints = Origin.CreateMergeJoints(basic, segment);
            var events = new GH_Structure<GH_Number>();
            var circMoves = joint.CircOffset;
            var axialMoves = Origin.AxialMoves(basic, joint);

            // The tuples keep the parameter on the circle, the circle's path position i and its
            // index j in that branch. Only point events are kept, so overlaps add no split
            // parameter.
            var finalJoints = new GH_Structure<GH_Curve>();
            // 计算交点
            var ts = circles.Paths.SelectMany((path, i) =>
                circles.Branch(path).Cast<GH_Curve>().SelectMany((circle, j) =>
                    originalJoints.Paths.SelectMany(k =>
                        Intersection.CurveCurve(circle.Value, originalJoints.DataList(k)[i].Value, 0.001, 0)
                            .Where(eventObj => eventObj.IsPoint)
                            .Select(eventObj => (t: eventObj.ParameterA, i: i, j: j))
                    )));

            foreach (var (t, i, j) in ts)
            {
                events.Append(new GH_Number(t), new GH_Path(i, j));
            }

            // 切割
            circles.Graft(GH_GraftMode.None);
            foreach (var path in circles.Paths)
            {
                // After grafting each branch holds one circle. Its parameters are found only when
                // the grafted path equals the {i, j} under which they were recorded.
                var circle = circles.Branch(path)[0] as GH_Curve;
                // A circle that meets no joint has no branch of parameters. With no parameters,
                // Split returns no pieces, so that circle adds nothing to splitJoints.
                var parameters = events.Branch(path) ?? new List<GH_Number>();
                var splitCrvs = circle.Value.Split(parameters.Select(p => p.Value)).ToList();
                splitJoints.AppendRange(splitCrvs.Select(c => new GH_Curve(c)), path);
            }

            //flip
            splitJoints.Paths.Cast<GH_Path>()
                .SelectMany(path => splitJoints.Branch(path).Cast<GH_Curve>()
                    .Select((curve, index) => (Curve: curve, NewPath: new GH_Path(path.Dimension(0), index))))
                .ToList()
                .ForEach(item => flipJoints.Append(item.Curve, item.NewPath));

            //trim
            flipJoints.Paths.Cast<GH_Path>()
                .SelectMany(path => flipJoints.Branch(path).OfType<GH_Curve>()
                    .Where(c => c.Value != null)
                    .Select((ghCurve, i) => (ghCurve: ghCurve, i: i, path: path)))
                .ToList()
                .ForEach(item =>
                {
                    var (ghCurve, i, path) = item;
                    var curve = ghCurve.Value;
                    // circMoves[i] is a length cut from both ends of the i-th curve in the branch.
                    // For a piece of length 10 and a move of 1, t1 and t2 bound the part from
                    // length 1 to length 9.
                    curve.LengthParameter(circMoves[i], out var t1);
                    curve.LengthParameter(curve.GetLength() - circMoves[i], out var t2);
                    var trimmed = curve.Trim(t1, t2);
                    trimJoints.Append(new GH_Curve(trimmed), path);
                    // The move comes from the axialMoves branch at position path.Dimension(0),
                    // item i. The moved curve then replaces the unmoved one appended at index i.
                    trimmed.Transform(axialMoves.DataList(path.Dimension(0))[i].Value);
                    trimJoints.Branch(path)[i] = new GH_Curve(trimmed);
                });

            // Swapping {i, n} to {n, i} puts piece n of every circle path together under the first
            // index n.
            trimJoints.Paths
                .Select(path => (
                    Curves: trimJoints.Branch(path).Cast<GH_Curve>(),
                    Path: new GH_Path(path.Dimension(1), path.Dimension(0))
                ))
                .ToList()
                .ForEach(item => finalJoints.AppendRange(item.Curves, item.Path));

            return finalJoints;
        }

        /// <summary>
        /// SplitJoints is rerun here. For branch {n, i}, start points go to {n, 0, m} and end
        /// points to {n, 1, m}. Each polyline therefore runs through the same end of every piece in
        /// that branch, and it is stored at {n, 0} for starts or {n, 1} for ends.
        /// </summary>
        internal static GH_Structure<GH_Curve> SideJoints(Basic basic, Segment segment, Joint joint)
        {
            var joints = new GH_Structure<GH_Curve>();
            var pts = new GH_Structure<GH_Point>();
            var splitJoints = SplitJoints(basic, segment, joint);
            foreach (var path in splitJoints.Paths)
            {
                for (int i = 0; i < splitJoints.Branch(path).Count; i++)
                {
                    var curve = splitJoints.Branch(path)[i] as GH_Curve;
                    var sp = curve.Value.PointAtStart;
                    var ep = curve.Value.PointAtEnd;
                    //所有的p有两层
                    pts.Append(new GH_Point(sp), new GH_Path(path.Dimension(0), 0, i));
                    pts.Append(new GH_Point(ep), new GH_Path(path.Dimension(0), 1, i));
                }
            }

            foreach (var path in pts.Paths)
            {
                var listpts = pts.Branch(path).Cast<GH_Point>().Select(p => p.Value);
                // The points stay in curve order, so the polyline follows the same sequence as the
                // curves it connects.
                var pln = new Polyline(listpts);
                joints.Append(new GH_Curve(pln.ToNurbsCurve()), new GH_Path(path.Dimension(0), path.Dimension(1)));
            }

            return joints;
        }

        internal static GH_Structure<GH_Brep> CreateSegments(Basic basic, Segment segment, Joint joint)
        {
            var segments = new GH_Structure<GH_Brep>();
            var splitJoints = SplitJoints(basic, segment, joint);
            var sideJoints = SideJoints(basic, segment, joint);
            var capsurface = new GH_Structure<GH_Brep>();
            var caps = new GH_Structure<GH_Curve>();
            foreach (var path in splitJoints.Paths)
            {
                // The first and last curve of each {n, i} branch are collected into {n, 0} and {n,
                // 1}. Lofting each of these sets gives the two caps.
                caps.Append(splitJoints.Branch(path)[0] as GH_Curve, new GH_Path(path.Dimension(0), 0));
                caps.Append(splitJoints.Branch(path)[splitJoints.Branch(path).Count - 1] as GH_Curve,
                    new GH_Path(path.Dimension(0), 1));
            }

            // All three calls add to the same capsurface. Their lofts land in branch {n} by first
            // index, so each branch gathers every face of one segment before joining.
            CreateSrfs(splitJoints, capsurface);
            CreateSrfs(sideJoints, capsurface);
            CreateSrfs(caps, capsurface);

            foreach (var path in capsurface.Paths)
            {
                var breps = capsurface.Branch(path).OfType<GH_Brep>().Select(brep => brep.Value);
                // Every joined brep is kept, so pieces that do not join within 0.001 into one brep
                // stay as separate breps; if the join fails, the pieces are kept as they are.
                var joined = Brep.JoinBreps(breps, 0.001) ?? breps.ToArray();
                segments.AppendRange(joined.Select(brep => new GH_Brep(brep)), path);
            }

            return segments;
        }

        /// <summary>
        /// Each branch is lofted as one straight, open surface in curve order, and only the first
        /// brep returned is kept. It is appended to {path.Dimension(0)}, so lofts of branches that
        /// share a first index fall into one branch. The breps passed in are added to and returned.
        /// </summary>
        internal static GH_Structure<GH_Brep> CreateSrfs(GH_Structure<GH_Curve> curves,
            GH_Structure<GH_Brep> breps)
        {
            foreach (var path in curves.Paths)
            {
                var branch = curves.Branch(path).OfType<GH_Curve>();
                var crvs = new List<Curve>();
                foreach (var item in branch)
                {
                    crvs.Add(item.Value);
                }

                breps.Append(
                    new GH_Brep(Brep.CreateFromLoft(crvs, Point3d.Unset, Point3d.Unset, LoftType.Straight,
                        false)[0]), new GH_Path(path.Dimension(0)));
            }

            return breps;
        }
    }
}
