/*
 * Mirrors ColorModeDepth field for field, with a from/to range, a fade flag, a color count, and a
 * Palette with its PaletteId.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeWorldTopography : Base
    {
        public double from_cm { get; set; }
        public double to_cm { get; set; }
        public bool bFadeColors { get; set; }
        public int m_nNumColors { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
