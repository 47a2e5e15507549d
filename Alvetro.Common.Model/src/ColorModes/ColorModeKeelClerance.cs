/*
 * Refers to a vessel only through VesselId, with no object reference, and adds offset, step and
 * Palette settings.
 */
using System;

namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeKeelClerance : Base
    {
        public Guid VesselId { get; set; }
        public Double keel_offset { get; set; }
        public Double step { get; set; }

        public Palette Palette { get; set; }
        public Guid PaletteId { get; set; }
    }
}
