/*
 * Holds a dMax_deg limit, a Fade flag, and a Palette with its PaletteId; the limit is not
 * range-checked.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeSlope : Base
    {
        public double dMax_deg{get;set;} //In degress

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }

        public bool Fade { get; set; }
    }
}
