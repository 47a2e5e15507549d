using System.Runtime.InteropServices;

namespace NaviModel.Pointcloud
{
    /// <summary>
    /// Sequential layout keeps field order for interop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct rgbiPoint
    {
        public double x, y, z;
        public byte r, g, b;
        public double i;
        public int index;

        /// <summary>
        /// The point as a JSON object (the program's own layout; invariant numbers): "x", "y", "z", then "r", "g", "b"
        /// and "i"; with isSvPoint only the position.
        /// </summary>
        public string ToJson(bool isSvPoint)
        {
            var c = System.Globalization.CultureInfo.InvariantCulture;
            string xyz = "{\"x\":" + x.ToString(c) + ",\"y\":" + y.ToString(c) + ",\"z\":" + z.ToString(c);
            if (isSvPoint)
                return xyz + "}";
            return xyz + ",\"r\":" + r + ",\"g\":" + g + ",\"b\":" + b + ",\"i\":" + i.ToString(c) + "}";
        }
    }
}
