/*
 * Holds a palette range, a fade flag, a map name, a scale and a Unit string, plus a Palette
 * reference and a PaletteId that nothing synchronises.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeQuality :Base
    {
        public double palette_from { get; set; }
        public double palette_to { get; set; }
        public bool fade { get; set; }
        public String mapName { get; set; }

        public double mapScale { get; set; }
        public String Unit { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
