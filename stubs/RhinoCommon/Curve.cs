// Stand-in for RhinoCommon's curves: a chain of straight and circular-arc pieces whose parameter is
// the arc length from its start (domain 0 to its length). The curve work is done for real.
using System;
using System.Collections.Generic;
using System.Linq;
using static Rhino.RhinoMath;

namespace Rhino.Geometry
{
    public enum CurveOffsetCornerStyle
    {
        Sharp
    }

    public class Curve
    {
        /// <summary>
        /// Distance within which two points are the same and a parameter sits on an end.
        /// </summary>
        internal const double Tolerance = 0.001;

        internal List<Piece> Pieces;

        internal Curve(IEnumerable<Piece> pieces) => Pieces = pieces.ToList();

        internal bool IsClosed => Pieces.Count > 0 && PointAtStart.DistanceTo(PointAtEnd) < Tolerance;
        public Point3d PointAtStart => Pieces[0].PointAt(0);
        public Point3d PointAtEnd => Pieces[Pieces.Count - 1].PointAt(Pieces[Pieces.Count - 1].Length);
        public Vector3d TangentAtStart => Pieces[0].TangentAt(0);
        public Vector3d TangentAtEnd => Pieces[Pieces.Count - 1].TangentAt(Pieces[Pieces.Count - 1].Length);

        public double GetLength() => Pieces.Sum(p => p.Length);

        /// <summary>
        /// The piece that holds parameter t, and t measured on that piece.
        /// </summary>
        private Piece Locate(double t, out double s)
        {
            foreach (var piece in Pieces)
            {
                if (t <= piece.Length || piece == Pieces[Pieces.Count - 1])
                {
                    s = Math.Max(0, Math.Min(piece.Length, t));
                    return piece;
                }
                t -= piece.Length;
            }
            throw new InvalidOperationException("The curve has no pieces.");
        }

        internal Point3d PointAt(double t) => Locate(t, out double s).PointAt(s);

        public Vector3d TangentAt(double t) => Locate(t, out double s).TangentAt(s);

        public Point3d PointAtLength(double length) => PointAt(length);

        public Point3d PointAtNormalizedLength(double length) => PointAt(length * GetLength());

        /// <summary>
        /// The parameter is the length itself; false when the length lies off the curve.
        /// </summary>
        public bool LengthParameter(double segmentLength, out double t)
        {
            t = segmentLength;
            return segmentLength >= -Tolerance && segmentLength <= GetLength() + Tolerance;
        }

        public Curve DuplicateCurve() => new NurbsCurve(Pieces);

        public bool Reverse()
        {
            Pieces = Pieces.Select(p => p.Reversed()).Reverse().ToList();
            return true;
        }

        public bool Transform(Transform xform)
        {
            Pieces = Pieces.Select(p => p.Transformed(xform)).ToList();
            return true;
        }

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = 0;
            double best = double.MaxValue, offset = 0;
            foreach (var piece in Pieces)
            {
                double s = piece.ClosestParameter(testPoint);
                double distance = piece.PointAt(s).DistanceTo(testPoint);
                if (distance < best)
                {
                    best = distance;
                    t = offset + s;
                }
                offset += piece.Length;
            }
            return Pieces.Count > 0;
        }

        /// <summary>
        /// The nearest pair of points between this curve and other: a coarse walk along this curve,
        /// then a golden-section search about the best step.
        /// </summary>
        public bool ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
        {
            double Gap(double t)
            {
                otherCurve.ClosestPoint(PointAt(t), out double u);
                return PointAt(t).DistanceTo(otherCurve.PointAt(u));
            }

            const int steps = 256;
            double length = GetLength(), step = length / steps, bestT = 0, bestGap = Gap(0);
            for (int i = 1; i <= steps; i++)
            {
                double gap = Gap(i * step);
                if (gap < bestGap)
                {
                    bestGap = gap;
                    bestT = i * step;
                }
            }

            double lo = Math.Max(0, bestT - step), hi = Math.Min(length, bestT + step);
            double ratio = (Math.Sqrt(5) - 1) / 2;
            for (int i = 0; i < 100; i++)
            {
                double a = hi - ratio * (hi - lo), b = lo + ratio * (hi - lo);
                if (Gap(a) < Gap(b)) hi = b;
                else lo = a;
            }

            pointOnThisCurve = PointAt((lo + hi) / 2);
            otherCurve.ClosestPoint(pointOnThisCurve, out double tOther);
            pointOnOtherCurve = otherCurve.PointAt(tOther);
            return Pieces.Count > 0;
        }

        /// <summary>
        /// Points at equal lengths from the start: count of them on a closed curve, count + 1 on an
        /// open one with its ends (count - 1 without).
        /// </summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            double step = GetLength() / segmentCount;
            int first = IsClosed || includeEnds ? 0 : 1;
            int last = IsClosed ? segmentCount - 1 : includeEnds ? segmentCount : segmentCount - 1;
            var t = Enumerable.Range(first, last - first + 1).Select(i => i * step).ToArray();
            points = t.Select(PointAt).ToArray();
            return t;
        }

        /// <summary>
        /// The part from t0 to t1, running on across the seam of a closed curve when t1 does not
        /// come after t0.
        /// </summary>
        private Curve Part(double t0, double t1)
        {
            var pieces = new List<Piece>();
            if (t1 <= t0)
            {
                pieces.AddRange(Part(t0, GetLength()).Pieces);
                if (t1 > 0) pieces.AddRange(Part(0, t1).Pieces);
                return new NurbsCurve(pieces);
            }

            double offset = 0;
            foreach (var piece in Pieces)
            {
                double s0 = Math.Max(0, t0 - offset), s1 = Math.Min(piece.Length, t1 - offset);
                if (s1 - s0 > 1e-9) pieces.Add(piece.Sub(s0, s1));
                offset += piece.Length;
            }
            return new NurbsCurve(pieces);
        }

        /// <summary>
        /// The pieces between the sorted parameters. On a closed curve n parameters give n pieces,
        /// the last one running on across the seam to the first parameter, and a parameter within
        /// tolerance of either end counts as the start. No parameters give no pieces.
        /// </summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            double length = GetLength();
            bool closed = IsClosed;
            var cuts = t.Select(p => closed && (p < Tolerance || p > length - Tolerance) ? 0 : p)
                .Where(p => closed || (p > Tolerance && p < length - Tolerance))
                .OrderBy(p => p)
                .ToList();
            cuts = cuts.Where((p, i) => i == 0 || p - cuts[i - 1] > 1e-9).ToList();
            if (cuts.Count == 0) return new Curve[0];

            var bounds = closed ? cuts.Concat(new[] { cuts[0] }).ToList()
                : new[] { 0.0 }.Concat(cuts).Concat(new[] { length }).ToList();
            return bounds.Zip(bounds.Skip(1), Part).Where(c => c.Pieces.Count > 0).ToArray();
        }

        /// <summary>
        /// The part between t0 and t1; null when t0 is not before t1 on an open curve.
        /// </summary>
        public Curve Trim(double t0, double t1) => t0 < t1 || IsClosed ? Part(t0, t1) : null;

        /// <summary>
        /// Offsets a line or polyline lying in plane: positive distances toward tangent x plane
        /// normal, corners meeting sharp.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            if (Pieces.Any(p => !(p is LinePiece)))
                throw new NotSupportedException("The stand-in offsets lines and polylines only.");

            var lines = Pieces.Cast<LinePiece>().Select(l =>
            {
                var side = Vector3d.CrossProduct(l.Direction, plane.ZAxis);
                side.Unitize();
                return new LinePiece(l.From + side * distance, l.To + side * distance);
            }).ToList();

            var corners = new List<Point3d> { lines[0].From };
            for (int i = 1; i < lines.Count; i++)
            {
                corners.Add(Meet(lines[i - 1], lines[i]));
            }
            corners.Add(lines[lines.Count - 1].To);
            return new Curve[] { new Polyline(corners).ToNurbsCurve() };
        }

        /// <summary>
        /// Where the infinite lines through a and b come nearest, taken on a; a's end when they
        /// are parallel.
        /// </summary>
        private static Point3d Meet(LinePiece a, LinePiece b)
        {
            Vector3d d1 = a.Direction, d2 = b.Direction, w = a.From - b.From;
            double k = d1 * d2, denominator = 1 - k * k;
            if (denominator < 1e-12) return a.To;
            return a.From + d1 * ((k * (d2 * w) - d1 * w) / denominator);
        }

        /// <summary>
        /// Joins the curves end to end into as few chains as it can, reversing a curve where its
        /// end meets a chain's end.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            var left = inputCurves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            var chains = new List<Curve>();
            while (left.Count > 0)
            {
                var chain = left[0];
                left.RemoveAt(0);
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    foreach (var c in left)
                    {
                        if (c.PointAtEnd.DistanceTo(chain.PointAtEnd) < Tolerance ||
                            c.PointAtStart.DistanceTo(chain.PointAtStart) < Tolerance) c.Reverse();
                        if (c.PointAtStart.DistanceTo(chain.PointAtEnd) < Tolerance)
                            chain.Pieces.AddRange(c.Pieces);
                        else if (c.PointAtEnd.DistanceTo(chain.PointAtStart) < Tolerance)
                            chain.Pieces.InsertRange(0, c.Pieces);
                        else continue;
                        left.Remove(c);
                        grown = true;
                        break;
                    }
                }
                chains.Add(chain);
            }
            return chains.ToArray();
        }

        public override string ToString()
        {
            if (Pieces.Count == 1 && Pieces[0] is ArcPiece arc)
                return IsClosed
                    ? $"Circle r={Format(arc.Radius)} at {arc.Center}"
                    : $"Arc r={Format(arc.Radius)} from {PointAtStart} to {PointAtEnd}";
            if (Pieces.Count == 1) return $"Line from {PointAtStart} to {PointAtEnd}";
            return $"{(IsClosed ? "Closed curve" : "Curve")} of {Pieces.Count} pieces, length {Format(GetLength())}, from {PointAtStart} to {PointAtEnd}";
        }
    }

    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Piece> pieces) : base(pieces) { }
    }
}
