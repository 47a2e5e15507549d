/*
 * Holds a dMax_deg limit and a Palette with its PaletteId; it has no Fade flag, unlike
 * ColorModeSlope.
 */
namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeRelativeSlope : Base
    {
        public double dMax_deg { get; set; }
     public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
