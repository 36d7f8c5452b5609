// Stand-in for Grasshopper's component model (Grasshopper is the host program inside Rhino, a CAD
// system not to be had here). Plain but working: a host sets inputs, solves once and reads outputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public enum GH_RuntimeMessageLevel
    {
        /// <summary>
        /// Only Error exists in this stub, unlike Grasshopper, which also has Warning, Remark and
        /// Blank.
        /// </summary>
        Error
    }

    /// <summary>
    /// What a plug-in assembly says of itself.
    /// </summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string AssemblyVersion => "";
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    public abstract class GH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Inputs));
            RegisterOutputParams(new GH_OutputParamManager(Outputs));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public List<GH_Param> Inputs { get; } = new List<GH_Param>();
        public List<GH_Param> Outputs { get; } = new List<GH_Param>();
        public List<(GH_RuntimeMessageLevel Level, string Text)> RuntimeMessages { get; } =
            new List<(GH_RuntimeMessageLevel Level, string Text)>();

        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => RuntimeMessages.Add((level, text));

        /// <summary>
        /// Solves once from the inputs' data: the outputs and messages of an earlier solve are
        /// cleared, and an exception out of SolveInstance becomes an Error message.
        /// </summary>
        public void ComputeData()
        {
            RuntimeMessages.Clear();
            Outputs.ForEach(o => o.Data.Clear());
            try
            {
                // The stub runs SolveInstance exactly once with the whole input lists, unlike
                // Grasshopper, which matches the inputs' data and runs it once per iteration.
                SolveInstance(new DataAccess(this));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<GH_Param> parameters) : base(parameters) { }

            /// <summary>
            /// The description argument is dropped in this stub, unlike Grasshopper, whose
            /// parameters keep it.
            /// </summary>
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) =>
                Add("Integer", name, nickname, access, defaultValue);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) =>
                Add("Boolean", name, nickname, access, defaultValue);

            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Rhino.Geometry.Plane defaultValue) =>
                Add("Plane", name, nickname, access, defaultValue);

            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Rhino.Geometry.Interval defaultValue) =>
                Add("Interval", name, nickname, access, defaultValue);

            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, List<Rhino.Geometry.Interval> defaultValue) =>
                Add("Interval", name, nickname, access, defaultValue.Cast<object>().ToArray());

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) =>
                Add("Number", name, nickname, access, defaultValue);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, List<double> defaultValue) =>
                Add("Number", name, nickname, access, defaultValue.Cast<object>().ToArray());

            public int AddAngleParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) =>
                Add("Angle", name, nickname, access, defaultValue);

            public int AddAngleParameter(string name, string nickname, string description, GH_ParamAccess access, List<double> defaultValue) =>
                Add("Angle", name, nickname, access, defaultValue.Cast<object>().ToArray());
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<GH_Param> parameters) : base(parameters) { }
        }

        /// <summary>
        /// An input that was not set gives its registered default; Get* return false where there
        /// is neither and leave the target as it was.
        /// </summary>
        private class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component _component;

            internal DataAccess(GH_Component component) => _component = component;

            private List<object> Values(int index)
            {
                var input = _component.Inputs[index];
                return input.Data.Count > 0 ? input.Data : input.Defaults;
            }

            private static T Cast<T>(object value) =>
                value is T t ? t : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);

            public bool GetData<T>(int index, ref T destination)
            {
                var values = Values(index);
                if (values.Count == 0) return false;
                // The stub casts raw values by a type test and Convert.ChangeType, unlike
                // Grasshopper, whose parameters hold goo and convert through it.
                destination = Cast<T>(values[0]);
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                var values = Values(index);
                if (values.Count == 0) return false;
                list.Clear();
                values.ForEach(v => list.Add(Cast<T>(v)));
                return true;
            }

            public bool SetData(int index, object data) => SetDataList(index, new[] { data });

            public bool SetDataList(int index, IEnumerable data)
            {
                var output = _component.Outputs[index].Data;
                output.Clear();
                foreach (var item in data) output.Add(item);
                return true;
            }

            /// <summary>
            /// In this stub the whole tree becomes one item of the output's Data, unlike
            /// Grasshopper, which keeps the tree's branches as the output's data.
            /// </summary>
            public bool SetDataTree(int index, IGH_Structure tree) => SetData(index, tree);
        }
    }

    /// <summary>
    /// Registers a component's parameters, each with its kind and access and any default.
    /// </summary>
    public abstract class GH_ParamManager
    {
        private readonly List<GH_Param> _parameters;

        private protected GH_ParamManager(List<GH_Param> parameters) => _parameters = parameters;

        private protected int Add(string kind, string name, string nickname, GH_ParamAccess access, params object[] defaults)
        {
            _parameters.Add(new GH_Param(kind, name, nickname, access, defaults));
            return _parameters.Count - 1;
        }

        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Text", name, nickname, access);

        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Integer", name, nickname, access);

        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Boolean", name, nickname, access);

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Generic", name, nickname, access);

        public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Geometry", name, nickname, access);

        public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Brep", name, nickname, access);

        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Point", name, nickname, access);

        public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Vector", name, nickname, access);

        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add("Curve", name, nickname, access);
    }
}
