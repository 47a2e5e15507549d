using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.Utils
{
    public class EPaletteUtils
    {
        /// <summary>
        /// Resamples the palette to numColors entries by linear steps along the colors treated as
        /// 3D points. Example: 2 colors into 3 gives t = 0, 0.5, 1, so the middle color is the
        /// average. numColors 1 divides by zero and gives NaN positions; a null result becomes
        /// 0x808080.
        /// </summary>
        public static int[] InterpolateToNumberOfColors(int[] a, int numColors)
        {
            List<EVector3D> originalPalette = a.Select(k => new EVector3D(k)).ToList();

            // Create a new list to store the interpolated colors
            int[] interpolatedPalette = new int[numColors];

            // Calculate the step size for interpolation
            for (int i = 0; i < numColors; i++)
            {
                int max = (a.Length - 1);
                double t = (double)i / (numColors - 1);
                double index_double = max * t;
                EVector3D interpolatedColor = Geometry.PointAlongLine(originalPalette, index_double);

                // Add the interpolated color to the new palette
                interpolatedPalette[i] = interpolatedColor?.toArgb() ?? 0x808080;
            }
            return interpolatedPalette;
        }

        /// <summary>
        /// Lines starting with # are comments, and lines that fail to parse are skipped silently.
        /// Always returns true; file read errors are thrown, not returned.
        /// </summary>
        public static bool LoadPalFile(string palFile, out int[] aColors)
        {
            string[] ss = File.ReadAllLines(palFile);
            List<int> colors = new List<int>(ss.Length);
            foreach (string s in ss)
            {
                if (!s.StartsWith("#"))
                {
                    int c = 0;
                    if (ParsingTool.ParseColor(s, ref c))
                    {
                        colors.Add(c);
                    }
                }
            }

            aColors = colors.ToArray();
            return true;
        }

        public static string paletteToString(int[] colors)
        {
            StringBuilder sb = new StringBuilder();
            foreach ( int col in colors )
            {
                if (sb.Length > 0)
                    sb.Append(";");
                sb.Append(ColorTool.FormatColor(col));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads numbers in R,G,B triples; extra trailing numbers are dropped. Any component
        /// outside 0-255 turns that entry into 0xC0C0C0. Example: 255,0,16 gives 0xFF0010.
        /// </summary>
        public static int[] paletteFromString(string s)
        {
            List<double> ds = Geometry.parseLine(s, 1.0);
            int[] ret = new int[ds.Count/3];
            for (int i = 0; i < ret.Length; i++)
            {
                double iR = ds[i * 3 + 0];
                double iG = ds[i * 3 + 1];
                double iB = ds[i * 3 + 2];
                int all = 1 & (0 <= iR && iR <= 255 ? 1 : 0) & (0 <= iG && iG <= 255 ? 1 : 0) & (0 <= iB && iB <= 255 ? 1 : 0);
                int c = 0xC0C0C0;
                if (all != 0)
                {
                    int iiR = (int)iR;
                    int iiG = (int)iG;
                    int iiB = (int)iB;
                    c = (iiR << 16) + (iiG << 8) + iiB;
                }
                ret[i] = c;
            }
            return ret;
        }

        /// <summary>
        /// Splits [min,max] into palette.Length equal bands. Example: 4 colors on 0..8 gives band
        /// width 2, so value 3 maps to index 1. Values below the first band's top give index 0,
        /// and values at or above max are clamped to the last color. An empty or reversed range
        /// gives the first color.
        /// </summary>
        public static int GetPaletteColorFromValue(float value, int[] paletteColors, float min, float max)
        {
            int index = 0;
            double range = max - min;
            if (range <= 0)
                return paletteColors[index];
            int number = paletteColors.Length;
            double rangeStep = range / number;
            double rangeCum = min;
            while (rangeCum + rangeStep <= value)
            {
                rangeCum += rangeStep;
                index++;
            }
            if (index >= number)
                index = number - 1;
            index = paletteColors[index];

            return index;
        }
    }
}
