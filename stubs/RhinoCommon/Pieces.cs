// Stand-in for RhinoCommon: the straight and circular pieces that every stand-in curve is a chain of.
// A piece's parameter is the arc length from its start.
using System;

namespace Rhino.Geometry
{
    internal abstract class Piece
    {
        internal abstract double Length { get; }
        internal abstract Point3d PointAt(double s);
        internal abstract Vector3d TangentAt(double s);

        /// <summary>
        /// The parameter of the piece's point nearest to p.
        /// </summary>
        internal abstract double ClosestParameter(Point3d p);

        internal abstract Piece Reversed();
        internal abstract Piece Transformed(Transform xform);

        /// <summary>
        /// The part between parameters s0 and s1, s0 before s1.
        /// </summary>
        internal abstract Piece Sub(double s0, double s1);
    }

    internal sealed class LinePiece : Piece
    {
        internal readonly Point3d From, To;

        internal LinePiece(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        internal Vector3d Direction
        {
            get
            {
                var d = To - From;
                d.Unitize();
                return d;
            }
        }

        internal override double Length => From.DistanceTo(To);
        internal override Point3d PointAt(double s) => From + Direction * s;
        internal override Vector3d TangentAt(double s) => Direction;
        internal override double ClosestParameter(Point3d p) => Math.Max(0, Math.Min(Length, (p - From) * Direction));
        internal override Piece Reversed() => new LinePiece(To, From);
        internal override Piece Transformed(Transform xform) => new LinePiece(xform.Apply(From), xform.Apply(To));
        internal override Piece Sub(double s0, double s1) => new LinePiece(PointAt(s0), PointAt(s1));
    }

    /// <summary>
    /// An arc about Center: it starts at Center + Radius * U and turns toward V through Angle
    /// radians.
    /// </summary>
    internal sealed class ArcPiece : Piece
    {
        internal readonly Point3d Center;
        internal readonly Vector3d U, V;
        internal readonly double Radius, Angle;

        internal ArcPiece(Point3d center, Vector3d u, Vector3d v, double radius, double angle)
        {
            Center = center;
            U = u;
            V = v;
            Radius = radius;
            Angle = angle;
        }

        internal Vector3d Normal => Vector3d.CrossProduct(U, V);
        internal override double Length => Radius * Angle;

        private Vector3d Direction(double a) => U * Math.Cos(a) + V * Math.Sin(a);

        internal override Point3d PointAt(double s) => Center + Direction(s / Radius) * Radius;
        internal override Vector3d TangentAt(double s) => Direction(s / Radius + Math.PI / 2);

        internal override double ClosestParameter(Point3d p)
        {
            var d = p - Center;
            double x = d * U, y = d * V;
            if (x == 0 && y == 0) return 0;
            double phi = Math.Atan2(y, x);
            if (phi < 0) phi += 2 * Math.PI;
            if (phi <= Angle) return phi * Radius;
            // Outside the sweep the nearer end is the one nearer in angle.
            return 2 * Math.PI - phi < phi - Angle ? 0 : Length;
        }

        internal override Piece Reversed() =>
            new ArcPiece(Center, Direction(Angle), -Direction(Angle + Math.PI / 2), Radius, Angle);

        internal override Piece Transformed(Transform xform)
        {
            var center = xform.Apply(Center);
            var u = xform.Apply(Center + U * Radius) - center;
            var v = xform.Apply(Center + V * Radius) - center;
            double radius = u.Length;
            return new ArcPiece(center, u / radius, v / radius, radius, Angle);
        }

        internal override Piece Sub(double s0, double s1)
        {
            double a = s0 / Radius;
            return new ArcPiece(Center, Direction(a), Direction(a + Math.PI / 2), Radius, (s1 - s0) / Radius);
        }
    }
}
