using System;

namespace Alvetro.Common.Model.ColorModes
{
    /// <summary>
    /// Chooses whether density is measured per square metre or per cell.
    /// </summary>
    public enum ColorModeDensityConstants
    {
        PtsPerSquareMeter,
        PtsPerCell
    }
    public class ColorModeDensity:Base
    {
        public ColorModeDensityConstants mode { get; set; }
        /// <summary>
        /// Only dMax_ppm2 applies in PtsPerSquareMeter mode; step applies in PtsPerCell mode.
        /// </summary>
        public double dMax_ppm2 { get; set; }       //Max density pts per square meter
        public int step { get; set; }               //steps of precision in pts per cell (if mode=ptsPerCell) 

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }

        public bool Fade { get; set; }
    }
}
