// Stand-in for RhinoCommon's breps. Solid modelling is not rebuilt: a brep only keeps the faces that
// made it, each face the curves it was made from, so that the plug-in's code can go on.
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum LoftType
    {
        Normal,
        Straight
    }

    public enum PipeCapMode
    {
        Flat
    }

    public class BrepFace
    {
        /// <summary>
        /// A loft's sections, an extrusion's profile, a pipe's rail or a planar face's boundaries.
        /// </summary>
        public IReadOnlyList<Curve> Curves { get; }

        /// <summary>
        /// An extrusion's direction.
        /// </summary>
        public Vector3d Direction { get; }

        /// <summary>
        /// A pipe's radius.
        /// </summary>
        public double Radius { get; }

        internal BrepFace(IEnumerable<Curve> curves, Vector3d direction = default, double radius = 0)
        {
            Curves = curves.ToList();
            Direction = direction;
            Radius = radius;
        }

        public Brep CreateExtrusion(Curve pathCurve, bool cap) =>
            new Brep(new BrepFace(Curves, pathCurve.PointAtEnd - pathCurve.PointAtStart));
    }

    public class Brep
    {
        public List<BrepFace> Faces { get; }

        internal Brep(params BrepFace[] faces) : this((IEnumerable<BrepFace>)faces) { }

        internal Brep(IEnumerable<BrepFace> faces) => Faces = faces.ToList();

        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed) =>
            new[] { new Brep(new BrepFace(curves)) };

        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance) =>
            new[] { new Brep(new BrepFace(inputLoops)) };

        public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail,
            double absoluteTolerance, double angleToleranceRadians) =>
            new[] { new Brep(new BrepFace(new[] { rail }, default, radius)) };

        /// <summary>
        /// One brep holding every face of the breps given.
        /// </summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance) =>
            new[] { new Brep(brepsToJoin.SelectMany(b => b.Faces)) };

        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) => JoinBreps(breps, tolerance);

        /// <summary>
        /// Not worked out by the stand-in: the brep comes back whole.
        /// </summary>
        public Brep[] Split(IEnumerable<Brep> cutters, double intersectionTolerance) => new[] { this };

        public Brep CapPlanarHoles(double tolerance) => this;

        public override string ToString() => $"Brep ({Faces.Count} faces)";
    }

    public class Extrusion
    {
        private readonly Curve _profile;
        private readonly double _height;

        private Extrusion(Curve profile, double height)
        {
            _profile = profile;
            _height = height;
        }

        public static Extrusion Create(Curve planarCurve, double height, bool cap) => new Extrusion(planarCurve, height);

        /// <summary>
        /// One face: the profile, run height along its plane's normal (found from its points).
        /// </summary>
        public Brep ToBrep()
        {
            _profile.DivideByCount(16, true, out Point3d[] pts);
            var normal = new Vector3d();
            for (int i = 0; i < pts.Length; i++)
            {
                normal += Vector3d.CrossProduct(pts[i] - pts[0], pts[(i + 1) % pts.Length] - pts[0]);
            }
            normal.Unitize();
            return new Brep(new BrepFace(new[] { _profile }, normal * _height));
        }
    }

    public class VolumeMassProperties
    {
        public Point3d Centroid { get; private set; }

        /// <summary>
        /// Plain: the centroid is the mean of the start points of the faces' curves.
        /// </summary>
        public static VolumeMassProperties Compute(Brep brep)
        {
            var points = brep.Faces.SelectMany(f => f.Curves).Select(c => c.PointAtStart).ToList();
            var sum = points.Aggregate(new Point3d(), (a, p) => a + p);
            return new VolumeMassProperties { Centroid = sum / points.Count };
        }
    }
}
