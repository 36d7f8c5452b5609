// Stand-in for Grasshopper's parameters: one plain class for every kind.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>
    /// One input or output of a component. An input's Data is what the host set (empty: the
    /// defaults count); an output's Data is what the last solve set: one item, the list's items,
    /// or the one tree.
    /// </summary>
    public class GH_Param
    {
        internal GH_Param(string kind, string name, string nickname, GH_ParamAccess access, object[] defaults)
        {
            Kind = kind;
            Name = name;
            NickName = nickname;
            Access = access;
            Defaults = defaults.ToList();
        }

        /// <summary>
        /// Text, Integer, Number, Angle, Boolean, Interval, Plane, Generic, Geometry, Brep, Point,
        /// Vector or Curve.
        /// </summary>
        public string Kind { get; }
        public string Name { get; }
        public string NickName { get; }
        public GH_ParamAccess Access { get; }
        public List<object> Defaults { get; }
        public List<object> Data { get; } = new List<object>();
    }
}
