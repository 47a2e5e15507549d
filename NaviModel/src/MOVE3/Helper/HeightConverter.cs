/*
 * Converts between heights and depths by flipping the sign when depth mode is on, and fills %DH%
 * and %dh% placeholders in labels with the matching word.
 */
using System;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel.MOVE3.Helper
{
    public class HeightConverter
    {
        public static double DepthToHeight(double depth, bool useDepth)
        {
            if (useDepth)
                return depth * -1.0;
            else
                return depth;
        }
        public static double HeightToDepth(double height, bool useDepth)
        {
            if (useDepth)
                return height * -1.0;
            else
                return height;
        }
        public static string GenerateDepthHeightLabel(string label, bool useDepth)
        {
            // Only the exact upper- and lower-case placeholders match. In depth mode "Water %dh%
            // (%DH%)" becomes "Water depth (Depth)".
            if (!label.Contains("%DH%") && !label.Contains("%dh%"))
                return label;

            if (useDepth)
                return label.Replace("%dh%", "depth")
                            .Replace("%DH%", "Depth");
            else
                return label.Replace("%dh%", "height")
                            .Replace("%DH%", "Height");
        }
    }
}
