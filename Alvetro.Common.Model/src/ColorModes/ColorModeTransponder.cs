/*
 * Holds two distances, transponderRange_m and receiverHeight_m, plus a Palette with its PaletteId;
 * neither distance is checked for sign.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeTransponder : Base
    {
        public double transponderRange_m { get; set; }
        public double receiverHeight_m { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
