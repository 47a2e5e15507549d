/*
 * Describes a palette by an invert flag, a color count and a Path string, on top of the Base
 * identity and Parent.
 */
using Alvetro.Common.Model;
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class Palette : Base
    {
        public bool invert { get; set; }
        public int numColors { get; set; }
        public String Path { get; set; }

        public Palette()
        { }
    }
}
