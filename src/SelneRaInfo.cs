using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;

namespace SelneRa
{
    public class SelneRaInfo : GH_AssemblyInfo
    {
        /// <summary>
        /// Name and Id identify this plugin assembly to Grasshopper; keep Id fixed once files
        /// reference it.
        /// </summary>
        public override string Name => "SelneRa";

        //Return a 24x24 pixel bitmap to represent this GHA library.
        public override Bitmap Icon => null;

        //Return a short string describing the purpose of this GHA library.
        public override string Description => "";

        public override Guid Id => new Guid("8d400665-c0e1-449f-947c-70e337aeec20");

        public override string AuthorName => "sample.author";

        public override string AuthorContact => "Email:sample.author@mail.example\nWechat:sample_author";

        /// <summary>
        /// Reports the version compiled into the assembly.
        /// </summary>
        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
}
