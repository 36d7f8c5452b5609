// Stand-in for RhinoCommon's curve intersection: the crossings of line and arc pieces, worked out
// for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public bool IsPoint { get; internal set; }

        /// <summary>
        /// The crossing's parameter on the first curve.
        /// </summary>
        public double ParameterA { get; internal set; }

        internal Point3d PointA;
    }

    public static class Intersection
    {
        /// <summary>
        /// The points where a line piece of one curve crosses an arc piece of the other, within
        /// tolerance; a crossing at a piece's end point counts.
        /// </summary>
        public static List<IntersectionEvent> CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            var events = new List<IntersectionEvent>();
            double offsetA = 0;
            foreach (var a in curveA.Pieces)
            {
                foreach (var b in curveB.Pieces)
                {
                    var crossings = a is LinePiece la && b is ArcPiece ab ? LineArc(la, ab, tolerance)
                        : a is ArcPiece aa && b is LinePiece lb ? LineArc(lb, aa, tolerance)
                        : Enumerable.Empty<Point3d>();
                    foreach (var point in crossings)
                    {
                        if (events.Any(e => e.PointA.DistanceTo(point) < tolerance)) continue;
                        events.Add(new IntersectionEvent { IsPoint = true, ParameterA = offsetA + a.ClosestParameter(point), PointA = point });
                    }
                }
                offsetA += a.Length;
            }
            return events;
        }

        private static IEnumerable<Point3d> LineArc(LinePiece line, ArcPiece arc, double tolerance)
        {
            var d = line.Direction;
            var n = arc.Normal;
            double length = line.Length, h0 = (line.From - arc.Center) * n, h1 = (line.To - arc.Center) * n;
            var candidates = new List<double>();
            if (Math.Abs(h0) <= tolerance && Math.Abs(h1) <= tolerance)
            {
                // The line lies in the arc's plane: where it is Radius from the centre.
                var w = line.From - arc.Center;
                double x0 = w * arc.U, y0 = w * arc.V, dx = d * arc.U, dy = d * arc.V;
                double qa = dx * dx + dy * dy, qb = 2 * (x0 * dx + y0 * dy), qc = x0 * x0 + y0 * y0 - arc.Radius * arc.Radius;
                double discriminant = qb * qb - 4 * qa * qc;
                if (qa > 0 && discriminant >= -4 * qa * tolerance * tolerance)
                {
                    double root = Math.Sqrt(Math.Max(0, discriminant));
                    candidates.Add((-qb - root) / (2 * qa));
                    candidates.Add((-qb + root) / (2 * qa));
                }
            }
            else if (Math.Abs(h0 - h1) > 1e-12)
            {
                // The line passes through the plane once.
                candidates.Add(length * h0 / (h0 - h1));
            }

            foreach (var s in candidates.Where(s => s >= -tolerance && s <= length + tolerance))
            {
                var point = line.PointAt(Math.Max(0, Math.Min(length, s)));
                if (arc.PointAt(arc.ClosestParameter(point)).DistanceTo(point) <= tolerance) yield return point;
            }
        }
    }
}
