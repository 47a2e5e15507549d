/*
 * Carries only a Palette and its PaletteId on top of the identity inherited from Base.
 */
namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeGsup : Base
    {
        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
