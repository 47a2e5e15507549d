using System;
using System.Runtime.InteropServices;

namespace CaltaTec
{
    /// <summary>The native reader's result: the root shells (count before pointer, as in ShellDTO).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MeshDTO
    {
        public uint shellsSize;
        public IntPtr shells;
    }

    /// <summary>A colour of a mesh shell and the faces it paints.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorDTO
    {
        public IntPtr colorHSV;
        public uint faceIndexesSize;
        public IntPtr faceIndexes;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ColorHSV
    {
        public double hue;
        public double saturation;
        public double value;
    }

    /// <summary>A shell colour read from the native reader, with the faces it applies to.</summary>
    public class ShellColor
    {
        public ColorHSV colorHSV;
        public uint[] faceIndexes;
    }
}
