/*
 * Holds a palette from/to range, a fade flag, a map name and a scale, with a Palette and its
 * PaletteId; unlike ColorModeQuality, it has no Unit.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeLayer : Base
    {
        public double palette_from { get; set; }
        public double palette_to { get; set; }
        public bool fade { get; set; }
        public String mapName { get; set; }
        public double mapScale { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
