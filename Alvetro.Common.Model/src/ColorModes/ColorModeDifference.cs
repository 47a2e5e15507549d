/*
 * Holds a min/max pair and a Palette with its PaletteId; nothing enforces min_m ≤ max_m.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeDifference : Base
    {
        public double min_m { get; set; }
        public double max_m { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
