/*
 * Holds a palette from/to range, a fade flag, a map name, a scale and a Unit string, and a Palette
 * whose PaletteId is stored separately.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeThu : Base
    {
        public double palette_from { get; set; }
        public double palette_to { get; set; }
        public bool fade { get; set; }
        public String mapName { get; set; }
        public double mapScale { get; set; }
        public String Unit { get; set; }

        public Palette Palette { get; set; }
        public Guid PaletteId { get; set; }
    }
}
