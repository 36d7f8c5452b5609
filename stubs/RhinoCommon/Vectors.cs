// Stand-in for RhinoCommon's points, vectors, intervals, planes and transforms: real value types.
using System;
using static Rhino.RhinoMath;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { }

        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public bool Transform(Transform xform)
        {
            this = xform.Apply(this);
            return true;
        }

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator /(Point3d p, double d) => new Point3d(p.X / d, p.Y / d, p.Z / d);

        /// <summary>
        /// Each coordinate is rounded to at most three decimals here, unlike RhinoCommon, which
        /// prints the full values.
        /// </summary>
        public override string ToString() => $"{Format(X)},{Format(Y)},{Format(Z)}";
    }

    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal static Vector3d XAxis => new Vector3d(1, 0, 0);
        internal static Vector3d YAxis => new Vector3d(0, 1, 0);
        internal static Vector3d ZAxis => new Vector3d(0, 0, 1);

        internal double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>
        /// Scales the vector to length 1; false, and unchanged, for a zero vector.
        /// </summary>
        public bool Unitize()
        {
            double length = Length;
            if (length == 0) return false;
            this = this / length;
            return true;
        }

        public bool Transform(Transform xform)
        {
            this = xform.Apply(this);
            return true;
        }

        /// <summary>
        /// The angle between two vectors in radians, 0 to pi.
        /// </summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            // A zero vector gives a NaN cosine here, so the angle comes out NaN, whereas
            // RhinoCommon returns RhinoMath.UnsetValue when a vector cannot be unitized.
            double cos = a * b / (a.Length * b.Length);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        internal static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static Vector3d operator *(Vector3d v, double d) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
        public static Vector3d operator *(double d, Vector3d v) => v * d;
        public static Vector3d operator /(Vector3d v, double d) => new Vector3d(v.X / d, v.Y / d, v.Z / d);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public override string ToString() => $"{Format(X)},{Format(Y)},{Format(Z)}";
    }

    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; }
        public double T1 { get; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;
        public bool IsDecreasing => T0 > T1;

        public override string ToString() => $"{Format(T0)},{Format(T1)}";
    }

    public struct Plane
    {
        public Plane(Plane other) : this(other.Origin, other.XAxis, other.YAxis) { }

        private Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin;
            XAxis = xAxis;
            YAxis = yAxis;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis => Vector3d.CrossProduct(XAxis, YAxis);
        public Vector3d Normal => ZAxis;

        public static Plane WorldXY => new Plane(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis);

        /// <summary>
        /// A plane through origin whose Z axis is normal; its X axis is any unit vector
        /// perpendicular to it.
        /// </summary>
        public static Plane CreateFromNormal(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            var other = Math.Abs(normal.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis;
            var x = Vector3d.CrossProduct(other, normal);
            x.Unitize();
            return new Plane(origin, x, Vector3d.CrossProduct(normal, x));
        }

        /// <summary>
        /// X along xDirection; Y is yDirection made perpendicular to it.
        /// </summary>
        public static Plane CreateFromFrame(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            xDirection.Unitize();
            var y = yDirection - xDirection * (yDirection * xDirection);
            y.Unitize();
            return new Plane(origin, xDirection, y);
        }

        public bool Transform(Transform xform)
        {
            var origin = xform.Apply(Origin);
            var x = xform.Apply(Origin + XAxis) - origin;
            var y = xform.Apply(Origin + YAxis) - origin;
            x.Unitize();
            y.Unitize();
            this = new Plane(origin, x, y);
            return true;
        }

        public override string ToString() => $"Origin={Origin} XAxis={XAxis}, YAxis={YAxis}, ZAxis={ZAxis}";
    }

    /// <summary>
    /// A 4x4 matrix acting on points (with translation) and vectors (without).
    /// </summary>
    public struct Transform
    {
        private readonly double[] _m;

        private Transform(double[] m) => _m = m;

        private double this[int row, int col] => _m == null ? 0 : _m[row * 4 + col];

        public static Transform Translation(Vector3d motion) => new Transform(new double[]
            { 1, 0, 0, motion.X, 0, 1, 0, motion.Y, 0, 0, 1, motion.Z, 0, 0, 0, 1 });

        /// <summary>
        /// Rotation by angle (radians) about the world Z axis through center.
        /// </summary>
        public static Transform Rotation(double angleRadians, Point3d center) =>
            Rotation(angleRadians, Vector3d.ZAxis, center);

        /// <summary>
        /// Rotation by angle (radians) about axis through center, counterclockwise seen from the
        /// axis' tip.
        /// </summary>
        public static Transform Rotation(double angleRadians, Vector3d axis, Point3d center)
        {
            axis.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            double x = axis.X, y = axis.Y, z = axis.Z;
            var r = new double[]
            {
                c + x * x * k, x * y * k - z * s, x * z * k + y * s, 0,
                y * x * k + z * s, c + y * y * k, y * z * k - x * s, 0,
                z * x * k - y * s, z * y * k + x * s, c + z * z * k, 0,
                0, 0, 0, 1
            };
            return WithFixedPoint(r, center);
        }

        /// <summary>
        /// Reflection in the plane.
        /// </summary>
        public static Transform Mirror(Plane mirrorPlane)
        {
            var n = mirrorPlane.ZAxis;
            n.Unitize();
            double x = n.X, y = n.Y, z = n.Z;
            var r = new double[]
            {
                1 - 2 * x * x, -2 * x * y, -2 * x * z, 0,
                -2 * y * x, 1 - 2 * y * y, -2 * y * z, 0,
                -2 * z * x, -2 * z * y, 1 - 2 * z * z, 0,
                0, 0, 0, 1
            };
            return WithFixedPoint(r, mirrorPlane.Origin);
        }

        /// <summary>
        /// Uniform scale about anchor.
        /// </summary>
        public static Transform Scale(Point3d anchor, double scaleFactor) => WithFixedPoint(new double[]
            { scaleFactor, 0, 0, 0, 0, scaleFactor, 0, 0, 0, 0, scaleFactor, 0, 0, 0, 0, 1 }, anchor);

        /// <summary>
        /// Completes a linear map so that it leaves point p where it is.
        /// </summary>
        private static Transform WithFixedPoint(double[] m, Point3d p)
        {
            var moved = new Transform(m).Apply(new Vector3d(p.X, p.Y, p.Z));
            m[3] = p.X - moved.X;
            m[7] = p.Y - moved.Y;
            m[11] = p.Z - moved.Z;
            return new Transform(m);
        }

        internal Point3d Apply(Point3d p) => new Point3d(
            this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3],
            this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3],
            this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3]);

        internal Vector3d Apply(Vector3d v) => new Vector3d(
            this[0, 0] * v.X + this[0, 1] * v.Y + this[0, 2] * v.Z,
            this[1, 0] * v.X + this[1, 1] * v.Y + this[1, 2] * v.Z,
            this[2, 0] * v.X + this[2, 1] * v.Y + this[2, 2] * v.Z);

        public override string ToString()
        {
            var t = this;
            string Row(int r) => $"({Format(t[r, 0])},{Format(t[r, 1])},{Format(t[r, 2])},{Format(t[r, 3])})";
            return $"R0={Row(0)}, R1={Row(1)}, R2={Row(2)}, R3={Row(3)}";
        }
    }
}
