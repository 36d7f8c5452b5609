/*
 * Packs three lists of joint offsets (radial, circumferential and axial) into one Joint object.
 * SolveInstance reads the lists, and JointFactory copies them, puts a 0 in front of the radial
 * copy, and requires all three to end up the same length. It then writes them into Joint's private
 * fields by reflection. Joint exposes the lists only as read-only views, and a PrintAll text dump
 * goes to the second output.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using System;
using System.Reflection;
namespace SelneRa.Tunnel_Shield
{
    public class JointData : GH_Component
    {
        #region constructor

        public JointData()
        : base("JointData", "JD",
                "Including RadialJointOffset、CircumferentialJointOffset and AxialJointOffset values.\n"
              + "包括径向偏移值、环缝环向偏移值、纵缝纵向偏移值等。",
               "EBThelper", "Tunnel Shield"){}

        /// <summary>
        /// The defaults are sized to pass the factory's check: 11 radial values become 12 once the
        /// leading 0 is added, matching 12 circumferential and 12 axial values.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // 径向偏移值
            pManager.AddNumberParameter("ROffset", "R",
                                        "Radial joint offset values, from inner to outer.\n"
                                      + "接缝的径向偏移值,由内而外。",
                                        GH_ParamAccess.list,
                                        new List<double>() { 5, 20, 5, 243.4, 4.6, 22.3, 3.1, 38, 3.6, 50, 5 });
            // 环缝环向偏移值
            pManager.AddNumberParameter("COffset", "C",
                                        "Circumferential joint offset values.\n"
                                      + "接缝的环向偏移值。",
                                        GH_ParamAccess.list,
                                        new List<double>() { 10, 5, 6.5, 0.5, 0.5, 3.5, 4, 14, 14, 2, 3, 8 });
            // 纵缝纵向偏移值
            pManager.AddNumberParameter("AOffset", "A",
                                        "Axial joint offset values.\n"
                                      + "接缝的轴向偏移值。",
                                        GH_ParamAccess.list,
                                        new List<double>() { 10, 5, 7, 0, 0, 4, 4, 14, 14, 2, 3, 8 });
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("JointData", "J",
                                         "JointData.\n接缝数据。",
                                         GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T",
                                      "Print all the parameters.\n以字符类型输出所有参数。",
                                      GH_ParamAccess.item);
        }
        
        /// <summary>
        /// An input with no data leaves its list empty. With all three empty, the radial copy still
        /// gets its 0, so the counts 1, 0 and 0 differ and the factory throws.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            List<double> radialOffsets = new List<double>();
            List<double> circOffsets   = new List<double>();
            List<double> axialOffsets  = new List<double>();

            // Obtain data from input 
            DA.GetDataList(0, radialOffsets);
            DA.GetDataList(1, circOffsets);
            DA.GetDataList(2, axialOffsets);

            // Create throws on a null list or a length mismatch, in which case neither output is
            // set.
            Joint joint = JointFactory.Create(radialOffsets, circOffsets, axialOffsets);

            // print all the parameters
            PrintAll printAll          = new PrintAll();
            string   parametersDetails = printAll.PrintProperties(joint);

            DA.SetData(0, joint);
            DA.SetData(1, parametersDetails);
        }

        #endregion constructor

        #region factory

        private static class JointFactory
        {
            /// <summary>
            /// Joint has only an internal constructor and private fields, so its data is assigned
            /// here.
            /// </summary>
            public static Joint Create(List<double> radialOffsets, List<double> circOffsets, List<double> axialOffsets)
            {
                Joint joint = new Joint();
                AddJointData(joint, radialOffsets, circOffsets, axialOffsets);
                return joint;
            }

            /// <summary>
            /// 通过反射将偏移量数据添加到连接对象的私有字段中
            /// </summary>
            ///  Add data to the elements
            /// <param name="joint">目标连接对象，用于接收偏移量数据</param>
            /// <param name="radialOffsets">径向偏移量列表</param>
            /// <param name="circOffsets">环向偏移量列表</param>
            /// <param name="axialOffsets">轴向偏移量列表</param>
            /// <exception cref="ArgumentNullException">当任意输入列表为空时抛出</exception>
            /// <exception cref="ArgumentException">当输入列表长度不满足要求时抛出</exception>
            private static void AddJointData(Joint joint, List<double> radialOffsets, 
                                           List<double> circOffsets, List<double> axialOffsets)
            {
                // 参数校验
                if (radialOffsets == null) 
                    throw new ArgumentNullException(nameof(radialOffsets));
                if (circOffsets == null)
                    throw new ArgumentNullException(nameof(circOffsets));
                if (axialOffsets == null)
                    throw new ArgumentNullException(nameof(axialOffsets));

                // 创建副本以避免修改原始列表
                var safeRadial = new List<double>(radialOffsets);
                // Working on copies means the Insert below does not shift the caller's list, and
                // Joint keeps lists that the caller does not hold.
                var safeCirc = new List<double>(circOffsets);
                var safeAxial = new List<double>(axialOffsets);

                // 径向偏移量需要在开头添加0
                safeRadial.Insert(0, 0);

                // 验证数据一致性
                if (safeRadial.Count != safeCirc.Count || 
                    safeRadial.Count != safeAxial.Count)
                {
                    // The counts are compared after the insert, so radial input needs one value
                    // fewer than the other two: 11 radial against 12 and 12 passes, but 12 against
                    // 12 fails because 13 ≠ 12.
                    throw new ArgumentException(
                        $"三组数据数量必须一致（径向: {safeRadial.Count} + 1 = 环向: {safeCirc.Count} = 轴向: {safeAxial.Count}）");
                }

                // 使用反射获取私有字段
                FieldInfo radialField = typeof(Joint).GetField("_radialOffset", 
                    BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo circField = typeof(Joint).GetField("_circOffset", 
                    BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo axialField = typeof(Joint).GetField("_axialOffset", 
                    BindingFlags.Instance | BindingFlags.NonPublic);

                // 安全赋值（确保字段存在）
                radialField?.SetValue(joint, safeRadial);
                // If a field name does not match, GetField returns null and the ?. skips that
                // assignment without an error, leaving Joint's empty list in place.
                circField?.SetValue(joint, safeCirc);
                axialField?.SetValue(joint, safeAxial);
            }
        }
        #endregion factory

        #region utility functions
        /// <summary>
        /// Joins the values with ", " and returns an empty string for null or an empty sequence.
        /// </summary>
        public static string ListToString(IEnumerable<double> list) =>
        list != null && list.Any() ? string.Join(", ", list) : string.Empty;

        #endregion utility functions
        protected override Bitmap Icon => null;

        public override Guid ComponentGuid => new("839D6789-3C70-40C0-9E5F-B623FAE3E80E");

    }
    /// <summary>
    /// Each public property wraps its private list in a new read-only view on every access, so
    /// callers can read entries but cannot add, remove or replace them.
    /// </summary>
    public class Joint
    {
        public IReadOnlyList<double> RadialOffset => _radialOffset.AsReadOnly();
        public IReadOnlyList<double> CircOffset => _circOffset.AsReadOnly();
        public IReadOnlyList<double> AxialOffset => _axialOffset.AsReadOnly();
        
        /// <summary>
        /// Initialized empty, so a Joint whose fields were not set reports empty lists rather than
        /// null.
        /// </summary>
        private List<double> _radialOffset = new();
        private List<double> _circOffset = new();
        private List<double> _axialOffset = new();
        internal Joint() { }
    }
}
