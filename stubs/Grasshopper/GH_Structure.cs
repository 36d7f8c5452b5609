// Stand-in for Grasshopper's data trees: branches of items, each under a path such as {0;1}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public enum GH_GraftMode
    {
        None,
        GraftAll
    }

    public class GH_Path : IComparable<GH_Path>
    {
        public GH_Path(params int[] indices) => Indices = indices.ToArray();

        public int[] Indices { get; }

        public int Dimension(int index) => Indices[index];

        public int get_Dimension(int index) => Dimension(index);

        /// <summary>
        /// Index by index; a path that another path begins with comes first.
        /// </summary>
        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Indices.Length, other.Indices.Length); i++)
            {
                if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            }
            return Indices.Length.CompareTo(other.Indices.Length);
        }

        public override bool Equals(object obj) => obj is GH_Path other && CompareTo(other) == 0;

        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);

        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    /// <summary>
    /// What a host reads of any tree.
    /// </summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList Branch(GH_Path path);
    }

    /// <summary>
    /// Branches kept sorted by path; enumerating it gives every item in path order.
    /// </summary>
    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _branches.Keys.ToList();

        public IList<List<T>> Branches => _branches.Values.ToList();

        private List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch)) _branches[path] = branch = new List<T>();
            return branch;
        }

        /// <summary>
        /// Adds to the last branch, {0} when there is none.
        /// </summary>
        public void Append(T data) => Append(data, _branches.Count == 0 ? new GH_Path(0) : _branches.Keys.Last());

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>
        /// The branch's own list, null for a path the tree does not hold.
        /// </summary>
        public List<T> Branch(GH_Path path) => _branches.TryGetValue(path, out var branch) ? branch : null;

        IList IGH_Structure.Branch(GH_Path path) => Branch(path);

        public List<T> get_Branch(GH_Path path) => Branch(path);

        /// <summary>
        /// The branch at this index in path order.
        /// </summary>
        public List<T> get_Branch(int index) => _branches.Values.ElementAt(index);

        public List<T> DataList(GH_Path path) => Branch(path);

        public List<T> DataList(int index) => get_Branch(index);

        public List<T> get_DataList(GH_Path path) => Branch(path);

        public List<T> get_DataList(int index) => get_Branch(index);

        /// <summary>
        /// Each item gets its own branch, at its path plus its index (either mode).
        /// </summary>
        public void Graft(GH_GraftMode mode)
        {
            var old = _branches.ToList();
            _branches.Clear();
            foreach (var branch in old)
            {
                for (int i = 0; i < branch.Value.Count; i++)
                {
                    Append(branch.Value[i], new GH_Path(branch.Key.Indices.Concat(new[] { i }).ToArray()));
                }
            }
        }

        /// <summary>
        /// Every item into one branch, {0} unless a path is given, in path order.
        /// </summary>
        public void Flatten(GH_Path path = null)
        {
            var items = this.ToList();
            _branches.Clear();
            AppendRange(items, path ?? new GH_Path(0));
        }

        /// <summary>
        /// A deep copy: every item is duplicated.
        /// </summary>
        public GH_Structure<T> Duplicate()
        {
            var copy = new GH_Structure<T>();
            foreach (var branch in _branches)
            {
                copy.AppendRange(branch.Value.Select(item => (T)item.Duplicate()), branch.Key);
            }
            return copy;
        }

        public IEnumerator<T> GetEnumerator() => _branches.Values.SelectMany(b => b).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
