/*
 * Holds a from/to pair, an integer resolution, a directory path string, and a Palette with its
 * PaletteId; the path is never checked.
 */
namespace Alvetro.Common.Model.ColorModes
{
    public class ColorModeImageDrape : Base
    {
        public double From_m { get; set; }
        public double To_m { get; set; }
        public int MResolution { get; set; }
        public string MDirectoryPath { get; set; }

        public Palette Palette { get; set; }
        public System.Guid PaletteId { get; set; }
    }
}
