/*
 * Splits a list of strings into the part they all share at the start and end and the part that
 * varies in between. SolveInstance finds the longest common prefix and strips it. It then reverses
 * the remainders so GetLongestCommonPrefix also yields the common suffix, and cuts that off. For
 * ["wall_A_01", "wall_B_01"] the prefix is "wall_", the suffix "_01", Commons is ["wall_", "_01"]
 * and Differences is ["A", "B"].
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SelneRa.Data
{
    public class TextCommonDiff : GH_Component
    {
        public TextCommonDiff()
          : base("CommonAndDiff", "CDStr",
              "Find commons and differences in string list.\n根据输入的字符串列表，返回其相同和差异的字符串部分。",
              "BellaTec", "Data")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Strings", "S", "Input list of strings.\n输入的字符串列表。", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Commons", "C", "Commons in the strings.\n字符串中的相同部分。", GH_ParamAccess.list);
            pManager.AddTextParameter("Differences", "D", "Differences in the strings.\n字符串中的差异部分。", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputStrings = new List<string>();
            if (!DA.GetDataList(0, inputStrings)) return;

            // 去除公共前缀
            string commonPrefix = GetLongestCommonPrefix(inputStrings);
            // The prefix is never longer than any input, so Substring stays in range. A single
            // input becomes its own prefix and leaves one empty difference.
            var diffStrs = inputStrings.Select(s => s.Substring(commonPrefix.Length)).ToList();

            // 去除公共后缀
            var reversedDiff = diffStrs.Select(s => new string(s.Reverse().ToArray())).ToList();
            // The suffix is searched only in the remainders, so it cannot overlap the prefix. For
            // ["ab", "ab"] the prefix is "ab", the suffix is "" and Commons holds only "ab".
            string reversedCommonSuffix = GetLongestCommonPrefix(reversedDiff);
            string commonSuffix = new string(reversedCommonSuffix.Reverse().ToArray());

            // 构造 differences（不含公共 prefix 和 suffix）
            var differences = diffStrs.Select(s =>
                s.Length >= commonSuffix.Length ?
                    s.Substring(0, s.Length - commonSuffix.Length) : ""
            ).ToList();

            var commons = new List<string>();
            // Empty prefix or suffix is left out, so Commons may hold zero, one or two strings.
            if (!string.IsNullOrEmpty(commonPrefix)) commons.Add(commonPrefix);
            if (!string.IsNullOrEmpty(commonSuffix)) commons.Add(commonSuffix);

            DA.SetDataList(0, commons);
            DA.SetDataList(1, differences);
        }


        private string GetLongestCommonPrefix(List<string> strs)
        {
            if (strs == null || !strs.Any()) return "";

            // Starts from the whole first string and shrinks minLength against each later string;
            // the result is always a leading part of strs[0].
            string prefix = strs[0];
            int minLength = prefix.Length;

            foreach (string str in strs.Skip(1))
            {
                minLength = Math.Min(minLength, str.Length);
                for (int i = 0; i < minLength; i++)
                {
                    // Characters are compared one by one, so the match is case-sensitive.
                    if (str[i] != prefix[i])
                    {
                        minLength = i;
                        break;
                    }
                }

                // Once nothing is shared, the remaining strings cannot change the result.
                if (minLength == 0)
                {
                    break;
                }
            }

            return prefix.Substring(0, minLength);
        }

        protected override Bitmap Icon => Properties.Resources.textcommondiff;

        public override Guid ComponentGuid => new Guid("892E5024-0A80-400F-8C7D-81DB14187129");
    }

}
