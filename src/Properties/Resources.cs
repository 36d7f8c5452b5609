using System.Drawing;

namespace SelneRa.Properties
{
    /// <summary>
    /// The components' icons: blank 24x24 placeholders until the real images are added.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap datafetchfromtable => Blank();

        internal static Bitmap readexcel => Blank();

        internal static Bitmap textcommondiff => Blank();

        internal static Bitmap textdispatch => Blank();

        private static Bitmap Blank() => new Bitmap(24, 24);
    }
}
