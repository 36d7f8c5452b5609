/*
 * Holds the base data of one ring of shield segments: direction flag, base plane, radii, layout
 * transforms, mirror, thickness, width and the ring circles. Its setters are private and its
 * constructor internal, so BasicData's factory fills it through reflection by member name.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace SelneRa.Tunnel_Shield
{
    public class Basic
    {
        /// <summary>
        /// 掘进方向-纵向
        /// </summary>
        public bool Direction { get; private set;}
        /// <summary>
        /// 基准Plane
        /// </summary>
        public Plane BasePlane{ get; private set;}
        /// <summary>
        /// Written by reflection under the literal name "_radiuses"; if the field is renamed, the
        /// write is skipped and the list stays empty.
        /// </summary>
        private List<int> _radiuses = new List<int>();
        /// <summary>
        /// 所有管片半径组成的列表
        /// </summary>
        public IReadOnlyList<int> Radiuses => _radiuses.AsReadOnly();
        
        /// <summary>
        /// Written by reflection under the literal name "_transforms", the same way as _radiuses.
        /// </summary>
        private List<Transform> _transforms = new List<Transform>();
        /// <summary>
        /// 没有缩放，没有镜像的Transform组成的列表，用于排版
        /// </summary>
        public IReadOnlyList<Transform> Transforms => _transforms.AsReadOnly();
        /// <summary>
        /// 镜像的Transform
        /// </summary>
        public Transform Mirror{ get; private set;}

        /// <summary>
        /// 管片厚度-半径差值
        /// </summary>
        public double Thickness{ get; private set;}
        /// <summary>
        /// 管片的宽度
        /// </summary>
        public int Width{ get; private set;}
        /// <summary>
        /// 管片圆环的Circle
        /// </summary>
        public GH_Structure<GH_Curve> Circles{ get; private set;} = new GH_Structure<GH_Curve>();
        
        internal Basic() {}
    }
}
