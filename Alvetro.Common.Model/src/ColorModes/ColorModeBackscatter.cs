/*
 * Holds a palette range, a fade flag, a map name, a scale and a unit, plus a Palette reference and
 * a PaletteId that nothing here keeps in agreement.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeBackscatter : Base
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
