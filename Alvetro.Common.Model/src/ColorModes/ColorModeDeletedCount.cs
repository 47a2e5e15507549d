/*
 * Holds a palette range, a fade flag, a map name and a scale, with a Palette reference and a
 * PaletteId that are set independently of each other.
 */
using Alvetro.Common.Model;
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeDeletedCount : Base
    {
        public double palette_from { get; set; }
        public double palette_to { get; set; }
        public bool fade { get; set; }
        public string mapName { get; set; }
        public double mapScale { get; set; }

        public Palette Palette { get; set; }
        public Guid PaletteId { get; set; }
    }
}
