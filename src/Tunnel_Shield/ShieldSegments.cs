/*
 * Builds tunnel shield segment geometry from five data objects received on generic inputs.
 * SolveInstance reads Basic, Segment, Joint, Holes and Parts, and makes the key segment breps
 * through ToJoints. It then gets the bolt and handhole axes, with their tangent, radial and
 * vertical vectors, from MakeHoles. From those axes and vectors it derives the handhole edge
 * points, and from the edge points it builds handhole profile breps. Each hole step consumes trees
 * produced by the one before, so these calls must keep their order.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Rhino;

namespace SelneRa.Tunnel_Shield
{
    /// <summary>
    /// Tunnel shield segments. 生成盾构管片实例.
    /// </summary>
    public class ShieldSegments : GH_Component
    {
        public ShieldSegments()
          : base(
                "ShieldSegments", // 组件名称
                "SS", // 组件简称
                "Generate shield segments based on the parameters.\n" + // 组件描述
                "根据参数生成盾构管片。",
                "EBThelper", // 所属插件
                "Tunnel Shield")  // 选项卡的名称
        { }

        /// <summary>
        /// All five inputs are generic items, so their types are checked only when GetData casts
        /// them in SolveInstance.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Basic",
                "B",
                "Basic data.\n" +
                "管片基础数据。",
                GH_ParamAccess.item
                );

            pManager.AddGenericParameter(
               "Segments",
               "S",
               "Segments Data.\n" +
               "管片分块数据。",
               GH_ParamAccess.item
               );

            pManager.AddGenericParameter(
                "Joint",
                "J",
                "Joint data.\n" +
                "接缝数据。",
                GH_ParamAccess.item
                );

            pManager.AddGenericParameter(
                "Holes",
                "H",
                "Data of bolt holes, grouting holes and assembly points positions.\n" +
                "螺栓孔、注浆孔、拼装点位的数据。",
                GH_ParamAccess.item
                );

            pManager.AddGenericParameter(
                "Parts",
                "P",
                "Data such as bolts, gaskets, and labels.\n" +
                "螺栓、垫片、标注等数据。",
                GH_ParamAccess.item
                );
        }

        /// <summary>
        /// The outputs mix tree access with one list. SolveInstance fills them by index, so
        /// reordering these registrations changes which data lands in which slot.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter(
                "K_segments",
                "K",
                "Key segment.\n" +
                "Key块。",
                GH_ParamAccess.tree
                );

            pManager.AddBrepParameter(
                "L_segments",
                "L",
                "Adjacent segment.\n" +
                "邻接块。",
                GH_ParamAccess.list
                );

            pManager.AddPointParameter(
                "B_segments",
                "B",
                "Standard segment.\n" +
                "标准块。",
                GH_ParamAccess.tree
                );

            pManager.AddVectorParameter(
                "CircBolts",
                "C",
                "Circumferential bolts.\n" +
                "环向螺栓。",
                GH_ParamAccess.tree
               );

            pManager.AddCurveParameter(
                "AxialBolts",
                "A",
                "Axial bolts.\n" +
                "轴向螺栓。",
                GH_ParamAccess.tree
                );

            // This slot receives the handhole profile breps.
            pManager.AddBrepParameter(
                "Test",
                "T",
                "",
                GH_ParamAccess.tree
                );
        }

        /// <summary>
        /// The GetData results are not checked. An input without data leaves its variable null, and
        /// that null is passed on to the builders.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Basic basic = null;
            Segment segment = null;
            Joint joint = null;
            Holes holes = null;
            Parts parts = null;

            DA.GetData(0, ref basic);
            DA.GetData(1, ref segment);
            DA.GetData(2, ref joint);
            DA.GetData(3, ref holes);
            DA.GetData(4, ref parts);

            // The key segments use only Basic, Segment and Joint. Holes and Parts are used by the
            // hole steps.
            GH_Structure<GH_Brep> K_segments = ToJoints.CreateSegments(basic, segment, joint);
            // Nothing is ever added to this list, so the L output is always empty.
            List<Brep> L_segments = new List<Brep>();

            // Bolt and handhole axes come out first. The three out trees hold the handhole
            // direction vectors, which the edge-point step reuses. boltCenters is not used after
            // this.
            GH_Structure<GH_Curve> axis = MakeHoles.GetVectorsAndAxis(
                basic, segment,
                holes, parts,
                out GH_Structure<GH_Vector> tangentVectors,
                out GH_Structure<GH_Vector> radialVectors,
                out GH_Structure<GH_Vector> verticalVectors,
                out GH_Structure<GH_Point> boltCenters);

            // The edge points depend on the axis tree and all three vector trees, so this call
            // must come after GetVectorsAndAxis.
            GH_Structure<GH_Point> edgePts = MakeHoles.GetEdgePtsOfHandholes(
                basic, holes,
                axis,
                tangentVectors, radialVectors, verticalVectors);

            // The handhole profiles only use the tangent vectors, and they go to the Test output.
            GH_Structure<GH_Brep> handholes = MakeHoles.GetProfileOfHandholes(holes, edgePts, tangentVectors, axis);

            // The outputs do not match their labels: B_segments carries the handhole edge points,
            // CircBolts the bolt axes' tangent vectors, and AxialBolts the axes.
            DA.SetDataTree(0, K_segments);
            DA.SetDataList(1, L_segments);
            DA.SetDataTree(2, edgePts);
            DA.SetDataTree(3, tangentVectors);
            DA.SetDataTree(4, axis);
            DA.SetDataTree(5, handholes);
        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Grasshopper identifies this component type in saved definitions by this Guid, so it must
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("BB68D2A1-1725-43FD-A825-6313FD41E49B");

        /// <summary>
        /// Throws when the summed radial offsets and the segment thickness differ by 1e-6 or more.
        /// The int thickness is widened to double for the comparison.
        /// </summary>
        public static void TestData(double offsets, int thickness)
        {
            if (Math.Abs(offsets - thickness) >= 1e-6)
                throw new System.ArgumentException(
                    "The sum of the radial offset values should be equal to the thickness of the segment!\n" +
                    "径向偏移值之和应等于管片厚度！");
        }
    }
}
