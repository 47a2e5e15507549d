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
    }
}
