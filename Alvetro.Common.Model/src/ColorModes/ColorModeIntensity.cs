/*
 * Holds integer minI/maxI bounds, a fade flag, and a Palette with its PaletteId; these bounds are
 * integers, unlike the double ranges in most other modes.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeIntensity : Base
    {
        public int minI { get; set; }
        public int maxI { get; set; }
        public bool fade { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
