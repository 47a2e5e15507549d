/*
 * Holds a From_m/To_m pair and a Palette with its PaletteId; nothing stops From_m from exceeding
 * To_m.
 */
namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeTpu : Base
    {
        public double From_m { get; set; }
        public double To_m { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
