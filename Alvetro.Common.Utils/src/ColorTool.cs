namespace Alvetro.Common.Utils
{
    public static class ColorTool
    {
        /// <summary>
        /// Writes the R, G and B of an RGB int as "r g b", the form ParsingTool.ParseColor reads back.
        /// </summary>
        public static string FormatColor(int rgb)
        {
            int r = (rgb >> 16) & 0xFF, g = (rgb >> 8) & 0xFF, b = rgb & 0xFF;
            return r.ToString() + " " + g.ToString() + " " + b.ToString();
        }
    }
}
