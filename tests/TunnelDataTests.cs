/*
 * Tests the data components that feed the shield builder. Each one turns its inputs or defaults
 * into one object on output 0 and a text description on output 1. When a range, count or sum rule
 * fails, it reports a runtime message and leaves output 0 empty instead. The expected values trace
 * the defaults: a 3450 to 3850 ring 1600 deep, running segment rotations, joint offsets with a
 * leading zero, derived hole sizes, and bolt rotations starting from half the pitch.
 */
using System;
using System.Linq;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using SelneRa.Tunnel_Shield;
using Xunit;

namespace SelneRa.Tests
{
    public class TunnelDataTests
    {
        /// <summary>
        /// Pairs consecutive numbers into intervals, so (18, 360, 20, 300) gives [18, 360] and [20,
        /// 300]; an odd last number is dropped by the integer division.
        /// </summary>
        private static Interval[] Intervals(params double[] ends) =>
            Enumerable.Range(0, ends.Length / 2).Select(i => new Interval(ends[2 * i], ends[2 * i + 1])).ToArray();

        [Fact]
        public void BasicDataBuildsRingFromDefaults()
        {
            var c = Host.Solve<BasicData>();
            var basic = c.Output<Basic>(0);

            Assert.Equal(new[] { 3450, 3850 }, basic.Radiuses);
            Assert.Equal(400, basic.Thickness);
            // Transforms[1] takes a point on Z 0 to Z -1600, and Mirror sends Z -100 to -1500, as
            // a reflection across Z -800, the middle of that depth, would.
            var face = new Point3d(100, 0, 0);
            face.Transform(basic.Transforms[1]);
            Assert.Equal(-1600, face.Z, 9);
            var back = new Point3d(0, 0, -100);
            back.Transform(basic.Mirror);
            Assert.Equal(-1500, back.Z, 9);
            Assert.Equal(2, basic.Circles.Count());
            Assert.Contains("Thickness: 400", c.Output<string>(1));
        }

        /// <summary>
        /// Each row breaks one rule: a descending range, a lower end of 1999, and an upper end of
        /// 30001; since 3450 to 3850 passes, the limits lie between these values.
        /// </summary>
        [Theory]
        [InlineData(3850, 3450)]
        [InlineData(1999, 3850)]
        [InlineData(3450, 30001)]
        public void BasicDataRejectsRadiusRange(double t0, double t1)
        {
            var c = Host.Solve<BasicData>(("RadiusRange", new Interval(t0, t1)));

            Assert.StartsWith("The radius range should be input in ascending order", c.Errors());
            Assert.Empty(c.Outputs(0));
        }

        [Fact]
        public void SegmentsDataFindsKeyAndRotations()
        {
            // The 36° entry at index 2 is the key; IDs hold the two segments before it and then
            // the key itself, and rotations are running sums of the angles in radians, e.g. 72 +
            // 72 = 144 for the third.
            var c = Host.Solve<SegmentsData>(("SegmentsDegree", new[] { 72.0, 72, 36, 72, 54, 54 }));
            var segment = c.Output<Segment>(0);

            Assert.Equal(2, segment.ID);
            Assert.Equal(new[] { 0, 1, 2 }, segment.IDs);
            Assert.Equal(new[] { 0.0, 72, 144, 180, 252, 306 }, segment.RotationDegrees.Select(r => Math.Round(r * 180 / Math.PI, 9)));
            Assert.Contains("ID: 2", c.Output<string>(1));
        }

        [Fact]
        public void SegmentsDataWrapsNeighboursOfKeyAtStart()
        {
            // With the key first, the two segments before it wrap around to the end of the list,
            // giving 5, 6, 0.
            var segment = Host.Solve<SegmentsData>(("SegmentsDegree", new[] { 36.0, 54, 54, 54, 54, 54, 54 })).Output<Segment>(0);

            Assert.Equal(new[] { 5, 6, 0 }, segment.IDs);
        }

        [Theory]
        [InlineData(new[] { 72.0, 54, 36 }, true)]
        [InlineData(new[] { 72.4, 53.4, 36 }, true)]
        [InlineData(new[] { 54.3, 54.3, 54.3, 35.6, 54.3, 54.3, 52.9 }, true)]
        [InlineData(new[] { 72.0, 54, 40 }, false)]
        [InlineData(new[] { 90.0, 90, 90, 80 }, false)]
        public void SegmentsDataAnglesMustCloseTheRing(double[] degrees, bool valid)
        {
            var c = Host.Solve<SegmentsData>(("SegmentsDegree", degrees));

            // Rejected lists give exactly this two-line message; accepted ones, including the
            // third list whose decimals add up to 360, give no message at all.
            Assert.Equal(valid ? "" : "The sum of the angle values should be equal to 360°.\n角度值之和应为360°。", c.Errors());
        }

        /// <summary>
        /// Negative width and degree are stored as positive values and a width of 1 comes out as 0;
        /// widths over 500 or degrees over 50 are errors, and only the message's start is compared.
        /// </summary>
        [Theory]
        [InlineData(-200, 12.0, 200, 12.0, "")]
        [InlineData(1, -30.0, 0, 30.0, "")]
        [InlineData(501, 12.0, 0, 0, "Key joint width should ≤500mm!")]
        [InlineData(100, 50.5, 0, 0, "Key joint degree should ≤50°")]
        public void SegmentsDataKeyWidthAndDegreeRules(int width, double degree, int expectedWidth, double expectedDegree, string error)
        {
            var c = Host.Solve<SegmentsData>(("KeyWidth", width), ("KeyDegree", degree));

            if (error != "")
            {
                Assert.StartsWith(error, c.Errors());
                return;
            }
            var segment = c.Output<Segment>(0);
            Assert.Equal(expectedWidth, segment.Width);
            Assert.Equal(expectedDegree, segment.Degree);
        }

        [Fact]
        public void JointDataPrependsZeroRadialOffset()
        {
            var c = Host.Solve<JointData>();
            var joint = c.Output<Joint>(0);

            // The zero at the front is added by the component, which is why the first layer in the
            // segment test sits exactly on the base radius.
            Assert.Equal(12, joint.RadialOffset.Count);
            Assert.Equal(new[] { 0.0, 5, 20 }, joint.RadialOffset.Take(3));
            Assert.Equal(10, joint.CircOffset[0]);
            Assert.Contains("AxialOffset", c.Output<string>(1));
        }

        [Fact]
        public void JointDataRejectsListsOfOtherLengths()
        {
            // The two radial values cannot line up with the twelve circumferential and axial
            // values, so the exact mismatch message is the only output checked.
            var c = Host.Solve<JointData>(("ROffset", new[] { 1.0, 2 }));

            Assert.Equal("三组数据数量必须一致（径向: 3 + 1 = 环向: 12 = 轴向: 12）", c.Errors());
        }

        [Fact]
        public void HolesDataDerivesHoleSizesFromDefaults()
        {
            var c = Host.Solve<HolesData>();
            var holes = c.Output<Holes>(0);

            // Defaults give bolt-hole radii of 18 and 360 and bolt moves of 300 and 176 in branch
            // 1; the handhole distance 360 - sqrt(176² + 224²) ≈ 75.13 combines these numbers.
            Assert.Equal(new[] { 18.0, 360 }, holes.RadiusOfBoltHole.get_DataList(1).Select(n => n.Value));
            Assert.Equal(56, holes.RadiusOfGroutingHole);
            Assert.Equal(new[] { 300.0, 176 }, holes.MovesOfBolts.get_DataList(1).Select(n => n.Value));
            Assert.Equal(360 - Math.Sqrt(176 * 176 + 224 * 224), holes.DistancesOfHandhole.get_DataList(0)[1].Value, 9);
            Assert.Equal(new[] { 170.0, 170 }, holes.LengthOfHandhole.Select(n => n.Value));
            Assert.Equal(new[] { 55.0, 66 }, holes.LengthAndExtendedHole);
            Assert.Equal(new[] { true, true }, holes.IsBlend);
            Assert.Contains("DeepthOfExtendedHoles: 46", c.Output<string>(1));
        }

        [Fact]
        public void HolesDataTakesFourRadiusesAndThreeLengthsAsGiven()
        {
            // Four radius intervals and three length intervals are all used: branch 1 of the
            // bolt-hole radii is the second interval, and each length interval gives a fillet from
            // its start and a handhole length from its end.
            var holes = Host.Solve<HolesData>(
                ("Radiuses", Intervals(18, 360, 20, 300, 56, 56, 35, 55)),
                ("Lengths", Intervals(50, 170, 40, 150, 55, 66)),
                ("Distances", Intervals(224, 0, 217, 5, 20, 400))).Output<Holes>(0);

            Assert.Equal(new[] { 20.0, 300 }, holes.RadiusOfBoltHole.get_DataList(1).Select(n => n.Value));
            // Here 300 - sqrt(116² + 217²) ≈ 53.94, with 300 taken from the second radius interval
            // and 217 from the second distance interval.
            Assert.Equal(300 - Math.Sqrt(116 * 116 + 217 * 217), holes.DistancesOfHandhole.get_DataList(1)[1].Value, 9);
            Assert.Equal(56, holes.RadiusOfGroutingHole);
            Assert.Equal(new[] { 170.0, 150 }, holes.LengthOfHandhole.Select(n => n.Value));
            Assert.Equal(new[] { 50.0, 40 }, holes.FilletOfHandhole.Select(n => n.Value));
            Assert.Equal(new[] { true, false }, holes.IsBlend);
        }

        [Theory]
        [InlineData("Radiuses", 2, "输入必须包含3或4个Interval对象。")]
        [InlineData("Offsets", 3, "输入必须包含4个Interval对象。")]
        [InlineData("Lengths", 4, "输入必须包含2或3个Interval对象。")]
        [InlineData("Distances", 1, "输入必须包含2或3个Interval对象。")]
        public void HolesDataRejectsWrongIntervalCounts(string input, int count, string error)
        {
            // Each input is filled with count copies of [10, 20], a count the component rejects,
            // and only the start of the message is compared.
            var c = Host.Solve<HolesData>((input, Enumerable.Repeat(new Interval(10, 20), count).ToArray()));

            Assert.StartsWith(error, c.Errors());
        }

        [Fact]
        public void PartsDataSpreadsBoltRotationsFromHalfPitch()
        {
            var c = Host.Solve<PartsData>();
            var parts = c.Output<Parts>(0);

            // Bolts start at 9°, half of an 18° pitch, so rotation 2 turns (1, 0, 0) to 9 + 2 · 18
            // = 27°.
            Assert.Equal(9, parts.StartDegree);
            Assert.Equal(21, parts.BoltHoleDegrees.Count);
            var p = new Point3d(1, 0, 0);
            p.Transform(parts.BoltHoleDegrees[2]);
            Assert.Equal(27, Math.Atan2(p.Y, p.X) * 180 / Math.PI, 9);
            Assert.Equal(new[] { 23.0, 50, 9 }, new[] { parts.InnerRadiusOfGasket, parts.OutterRadiusOfGasket, parts.ThicknessOfGasket });
        }

        [Fact]
        public void PartsDataKeepsGasketFillet()
        {
            Assert.Contains("FilletOfGasket: 3", Host.Solve<PartsData>(("Fillet", 3.0)).Output<string>(1));
        }

        /// <summary>
        /// Count is passed as an int and Thickness as a double, and values just outside each
        /// allowed range on both sides give the exact messages.
        /// </summary>
        [Theory]
        [InlineData("Count", 2, "栓孔数量应≥3且≤40！")]
        [InlineData("Count", 41, "栓孔数量应≥3且≤40！")]
        [InlineData("Thickness", 1.0, "厚度应＞1且≤20！")]
        [InlineData("Thickness", 20.5, "厚度应＞1且≤20！")]
        public void PartsDataRejectsOutOfRangeValues(string input, object value, string error)
        {
            Assert.Equal(error, Host.Solve<PartsData>((input, value)).Errors());
        }

        [Fact]
        public void PartsDataRejectsNonPositiveRadius()
        {
            // A radius interval that starts at 0 is rejected with the exact message.
            Assert.Equal("半径应大于0！", Host.Solve<PartsData>(("Radius", new Interval(0, 50))).Errors());
        }
    }
}
