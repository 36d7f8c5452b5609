// Stand-in for RhinoCommon (Rhino's geometry library, part of a CAD system that is not to be had here).
// It holds only what SelneRa calls; see the README.
using System;
using System.Globalization;

namespace Rhino
{
    public static class RhinoMath
    {
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        /// <summary>
        /// A number as the stand-in prints it: invariant culture, at most three decimals.
        /// </summary>
        internal static string Format(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
