// Stand-in for Grasshopper's goo: the wrappers that carry values through parameters and trees.
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        IGH_Goo Duplicate();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }

        protected GH_Goo(T value) => Value = value;

        public T Value { get; set; }

        /// <summary>
        /// A copy of the wrapper; value types are copied with it.
        /// </summary>
        public virtual IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();

        public override string ToString() => Value?.ToString() ?? "null";
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String(string value) : base(value) { }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number(double value) : base(value) { }

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point(Point3d value) : base(value) { }
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector(Vector3d value) : base(value) { }
    }

    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform(Transform value) : base(value) { }
    }

    /// <summary>
    /// In this stub Duplicate copies only the wrapper, so the copy shares its Brep, unlike
    /// Grasshopper's GH_Brep, which duplicates the geometry.
    /// </summary>
    public class GH_Brep : GH_Goo<Brep>
    {
        public GH_Brep(Brep value) : base(value) { }
    }

    public class GH_Curve : GH_Goo<Curve>
    {
        public GH_Curve() { }

        public GH_Curve(Curve value) : base(value) { }

        public override IGH_Goo Duplicate() => new GH_Curve(Value?.DuplicateCurve());

        /// <summary>
        /// Transforms the curve in place.
        /// </summary>
        public GH_Curve Transform(Transform xform)
        {
            Value.Transform(xform);
            return this;
        }
    }
}
