/*
 * Maps each input string to true when it contains at least Gate letters, giving one boolean per
 * string in input order. SolveInstance reads the list and the gate and passes both to
 * HasEnoughLetters, which does the counting.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SelneRa.Data
{
    public class TextDispatch : GH_Component
    {
        public TextDispatch()
          : base("TextDispatch", "TD",
              "Filter the string based on the number of characters it contains and return a boolean value.\n根据字符串中字符的数量对其进行筛选，返回布尔值。",
              "BellaTec", "Data")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "String as list to be dispatched.\n被筛选的字符串列表。", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Gate", "G", "The number of character in strings.Integer as Item.\n字符串中的字符数量。", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Pattern", "P", "Boolean as List.\n布尔值列表.", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var textSets = new List<string>();
            var threshold = 0;

            // The return values are not checked. Missing text leaves the list empty and gives an
            // empty output, and a missing gate stays 0.
            DA.GetDataList(0, textSets);
            DA.GetData(1, ref threshold);

            var patterns = HasEnoughLetters(textSets, threshold);

            DA.SetDataList(0, patterns);


        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.textdispatch;

        public override Guid ComponentGuid => new Guid("12C48843-DF1A-4F2C-B8AC-BBCC0DBA6FD9");

        /// <summary>
        /// Being static and internal, it can be called without a component instance.
        /// </summary>
        internal static List<bool> HasEnoughLetters(List<string> textSets, int threshold)
        {
            var patterns = new List<bool>();
            foreach (var t in textSets)
            {
                // char.IsLetter counts Unicode letters, including CJK characters, but not digits,
                // spaces or punctuation. "A1 b" has 2 letters, so gate 2 gives true and gate 3
                // false; a gate of 0 or less makes every string true.
                patterns.Add(t.Count(char.IsLetter) >= threshold);
            }

            return patterns;

        }



    }


}
