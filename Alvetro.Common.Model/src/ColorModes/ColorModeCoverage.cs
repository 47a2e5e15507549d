/*
 * Groups acquisition inputs (beams per swath, ping rate, vessel speed, sonar Z settings and angle)
 * with color settings: a fade flag, a from/to range, and a Palette with its PaletteId.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeCoverage : Base
    {
        //General settings
        public double beamsPerSwath {get; set;}
        public double pingRate_hz { get; set; }
        public double vesselspeed_mps { get; set; }
        /// <summary>
        /// Free-form string, since no enum limits its values.
        /// </summary>
        public string sonar_z_mode { get; set; }
        public double sonarZ_m { get; set; }
        public int angle { get; set; }

       //Color mode settings
        public Boolean fadeColors { get; set; }
        public double from_ppm2 { get; set; } 
        public double to_ppm2 { get; set; }

        public Palette Palette { get; set; }
        public Guid PaletteId { get; set; }
    }
}
