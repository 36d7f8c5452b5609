/*
 * Tests the segment builder end to end. Each data component is solved with its defaults, except
 * segment data, which takes the test's inputs. Its single output is then wired into
 * ShieldSegments. The checks read angles and radii of curve midpoints and arc ends around the Z
 * axis. From these they confirm segment count, axis layout, key joint shifts and how the ring
 * faces are trimmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using SelneRa.Tunnel_Shield;
using Xunit;

namespace SelneRa.Tests
{
    public class ShieldSegmentsTests
    {
        private static ShieldSegments Solve(params (string Input, object Value)[] segmentsInputs) =>
            Host.Solve<ShieldSegments>(
                ("Basic", Host.Solve<BasicData>().Output<object>(0)),
                ("Segments", Host.Solve<SegmentsData>(segmentsInputs).Output<object>(0)),
                ("Joint", Host.Solve<JointData>().Output<object>(0)),
                ("Holes", Host.Solve<HolesData>().Output<object>(0)),
                ("Parts", Host.Solve<PartsData>().Output<object>(0)));

        /// <summary>
        /// Polar angle in [0, 360): atan2 gives -90 for (0, -1), which the +360 and modulo turn
        /// into 270.
        /// </summary>
        private static double Degrees(Point3d p) => (Math.Atan2(p.Y, p.X) * 180 / Math.PI + 360) % 360;

        /// <summary>
        /// Distance from the Z axis; Z itself is ignored.
        /// </summary>
        private static double Radius(Point3d p) => Math.Sqrt(p.X * p.X + p.Y * p.Y);

        private static Point3d Middle(GH_Curve curve) => curve.Value.PointAtNormalizedLength(0.5);

        /// <summary>
        /// The radius of the circle through a curve's start, middle and end.
        /// </summary>
        private static double BendRadius(Curve c)
        {
            // Circumradius from three side lengths, abc / (4 · area), with the area from Heron's
            // formula; for an arc the three points lie on its circle, while collinear points make
            // the denominator zero.
            var m = c.PointAtNormalizedLength(0.5);
            double a = m.DistanceTo(c.PointAtEnd), b = c.PointAtEnd.DistanceTo(c.PointAtStart), d = c.PointAtStart.DistanceTo(m);
            return a * b * d / Math.Sqrt((a + b + d) * (b + d - a) * (a + d - b) * (a + b - d));
        }

        [Fact]
        public void BuildsSegmentsBoltsAndHandholesFromDefaults()
        {
            var c = Solve();

            Assert.Empty(c.RuntimeMessages);
            var segments = c.Output<GH_Structure<GH_Brep>>(0);
            // Seven segments, branches {0} to {6}, each a brep with six faces; output 1 stays
            // empty with default inputs.
            Assert.Equal(Enumerable.Range(0, 7).Select(i => new GH_Path(i)), segments.Paths);
            Assert.All(segments, s => Assert.Equal(6, s.Value.Faces.Count));
            Assert.Empty(c.Outputs(1));
            Assert.Equal(216, c.Output<GH_Structure<GH_Point>>(2).Count());
            Assert.Equal(108, c.Output<GH_Structure<GH_Vector>>(3).Count());
            Assert.Equal(54, c.Output<GH_Structure<GH_Brep>>(5).Count());

            var axes = c.Output<GH_Structure<GH_Curve>>(4);
            // Axis branches are (group, face, index): group 0 holds 20 axes around each ring face,
            // group 1 holds 7 axes at the segment joints on each face, and every axis is an arc of
            // radius 360.
            var expected = new[] { (0, 0, 20), (0, 1, 20), (1, 0, 7), (1, 1, 7) }
                .SelectMany(b => Enumerable.Range(0, b.Item3).Select(i => new GH_Path(b.Item1, b.Item2, i)));
            Assert.Equal(expected, axes.Paths);
            Assert.All(axes, a => Assert.Equal(360, BendRadius(a.Value), 6));
            // Ring-face axes sit 18° apart starting at 9°, e.g. i = 2 at 45°, with midpoints at
            // radius 3634 on Z 0 and on Z -1600.
            for (int i = 0; i < 20; i++)
            {
                var ring = Middle(axes.Branch(new GH_Path(0, 0, i))[0]);
                Assert.Equal(3634, Radius(ring), 6);
                Assert.Equal(0, ring.Z, 6);
                Assert.Equal(9 + 18 * i, Degrees(ring), 6);
                Assert.Equal(-1600, Middle(axes.Branch(new GH_Path(0, 1, i))[0]).Z, 6);
            }
            // Joints 2 and 3 are skipped because the key moves them; the others sit at the
            // boundaries of the default segment angles, with joint 6 at 360° read as 0.
            var jointAngles = new[] { 54, 108, 162, 198, 252, 306, 0 };
            foreach (var i in new[] { 0, 1, 4, 5, 6 })
            {
                var joint = Middle(axes.Branch(new GH_Path(1, 0, i))[0]);
                Assert.Equal(jointAngles[i], Degrees(joint) % 360, 6);
                Assert.Equal(-300, joint.Z, 6);
                Assert.Equal(-1300, Middle(axes.Branch(new GH_Path(1, 1, i))[0]).Z, 6);
            }
        }

        [Fact]
        public void KeyJointsAreOffsetAndTurnedOppositeWaysOnTheTwoFaces()
        {
            // Angle of the midpoint of a segment-joint axis on face 0 or face 1.
            double Angle(ShieldSegments c, int side, int joint) =>
                Degrees(Middle(c.Output<GH_Structure<GH_Curve>>(4).Branch(new GH_Path(1, side, joint))[0]));

            // A zero key width and degree give the unshifted 162° and 198° joints that bound the
            // 36° key.
            var plain = Solve(("KeyWidth", 0), ("KeyDegree", 0.0));
            var keyed = Solve();

            Assert.Equal(162, Angle(plain, 0, 2), 6);
            Assert.Equal(198, Angle(plain, 1, 3), 6);
            // With default key settings both key joints move by more than 0.5°, and a negative
            // product means the two faces turn them in opposite directions.
            foreach (var joint in new[] { 2, 3 })
            {
                double front = Angle(keyed, 0, joint) - Angle(plain, 0, joint);
                double back = Angle(keyed, 1, joint) - Angle(plain, 1, joint);
                Assert.True(Math.Abs(front) > 0.5 && Math.Abs(back) > 0.5);
                Assert.True(front * back < 0);
            }
        }

        [Fact]
        public void RingFacesAreSplitAtTheJointsAcrossTheSeamAndTrimmedByTheOffsets()
        {
            var joint = Host.Solve<JointData>().Output<Joint>(0);
            // Radius of each layer: 3450 plus the running sum of radial offsets, so with the
            // leading 0 followed by 5 and 20 the first three are 3450, 3455 and 3475.
            var radii = joint.RadialOffset.Select((d, i) => 3450 + joint.RadialOffset.Take(i + 1).Sum()).ToList();
            var segments = Solve().Output<GH_Structure<GH_Brep>>(0);

            // Segment 0 starts at 0° and segment 6 starts at 306° and ends at the 360° seam, so
            // both sides of the wrap are checked.
            foreach (var (segment, start) in new[] { (0, 0.0), (6, 306.0) })
            {
                var arcs = segments.Branch(new GH_Path(segment))[0].Value.Faces[0].Curves;
                Assert.Equal(12, arcs.Count);
                for (int j = 0; j < 12; j++)
                {
                    // The circumferential offset is an arc length turned into degrees at that
                    // layer's radius, e.g. 10 at radius 3450 trims about 0.166° from each end.
                    double trim = joint.CircOffset[j] / radii[j] * 180 / Math.PI;
                    Assert.Equal(radii[j], Radius(arcs[j].PointAtStart), 6);
                    Assert.Equal(-joint.AxialOffset[j], arcs[j].PointAtStart.Z, 6);
                    Assert.Equal(start + trim, Degrees(arcs[j].PointAtStart), 6);
                    Assert.Equal(start + 54 - trim, Degrees(arcs[j].PointAtEnd), 6);
                }
            }
        }
    }
}
