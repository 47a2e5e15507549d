/*
 * Holds a from/to range, a fade flag, a color count, and a Palette with its PaletteId; none of
 * these is validated.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeDepth : Base
    {
        public double from_cm { get; set; }
        public double to_cm { get; set; }
        public bool bFadeColors { get; set; }
   
        /// <summary>
        /// Separate from Palette.numColors, and nothing here keeps the two equal.
        /// </summary>
        public int m_nNumColors { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }

}
