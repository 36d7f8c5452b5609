// Stand-in for RhinoCommon's lines, circles, polylines and text entities.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// From start along span, to start + span.
        /// </summary>
        public Line(Point3d start, Vector3d span) : this(start, start + span) { }

        /// <summary>
        /// From start along direction for length; a negative length runs the other way.
        /// </summary>
        public Line(Point3d start, Vector3d direction, double length)
        {
            direction.Unitize();
            From = start;
            To = start + direction * length;
        }

        public Point3d From { get; }
        public Point3d To { get; }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { new LinePiece(From, To) });
    }

    public struct Circle
    {
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        public Plane Plane { get; private set; }
        public double Radius { get; private set; }

        public bool Transform(Transform xform)
        {
            var plane = Plane;
            var rim = xform.Apply(plane.Origin + plane.XAxis * Radius);
            plane.Transform(xform);
            Radius = rim.DistanceTo(plane.Origin);
            Plane = plane;
            return true;
        }

        /// <summary>
        /// The full circle as a curve, starting on the plane's X axis and running toward its Y axis.
        /// </summary>
        public NurbsCurve ToNurbsCurve() =>
            new NurbsCurve(new[] { new ArcPiece(Plane.Origin, Plane.XAxis, Plane.YAxis, Radius, 2 * Math.PI) });
    }

    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        public NurbsCurve ToNurbsCurve() =>
            new NurbsCurve(this.Zip(this.Skip(1), (a, b) => new LinePiece(a, b)));
    }

    /// <summary>
    /// A text in the drawing: its plane and its plain text.
    /// </summary>
    public class TextEntity
    {
        public Plane Plane { get; set; }
        public string PlainText { get; set; }

        public override string ToString() => $"Text \"{PlainText}\" at {Plane.Origin}";
    }
}
