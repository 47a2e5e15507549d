/*
 * Maps float intensities to ARGB colors through a lookup palette scaled by iscale, and gives zero
 * intensity a fixed no-data color. createColorMapper samples a 500-entry palette from the colors
 * of a PaletteBridge and hashes the scale together with every entry.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.eboss
{
    public class ColorMapper
    {
        public int[] palette;
        public double iscale;
        public int hash;
        private int nocolor;

        public int getcolor(float ii)
        {
            if (ii == 0f)
            {
                return nocolor;
            }

            // The index is intensity times iscale, truncated and clamped: with 500 entries and
            // palettemax 10, intensity 4.2 gives 210, and anything from 10 up gives 499.
            int num = (int)(ii * iscale);
            if (num < 0)
            {
                num = 0;
            }

            if (num >= palette.Length)
            {
                num = palette.Length - 1;
            }
            return palette[num];
        }

        private ColorMapper()
        {
            palette = new int[]
            {
                -16777216
            }; //This number stands for the backround color 
            iscale = 1.0;
            nocolor = Color.FromArgb(30, 37, 38).ToArgb();
        }

        public static ColorMapper createDefault()
        {
            return new ColorMapper();
        }

        public static ColorMapper createColorMapper(PaletteBridge palettebridge, double palettemax)
        {
            int totalColors = 500;
            ColorMapper result = new ColorMapper();

            List<EVector3D> bridgeColors = palettebridge.getColors().Select(k => new EVector3D(k)).ToList();
            result.iscale = totalColors / palettemax;
            result.palette = new int[totalColors];

            //Each palette entry is taken from the line running through the colors of the palette bridge
            for (int i = 0; i < totalColors; i++)
            {
                // Spreads the entries evenly along the bridge colors: with 3 colors, entry 0 sits
                // at position 0 and entry 499 at position 2.
                double position = i / (totalColors - 1.0) * (bridgeColors.Count - 1);
                EVector3D rgb = Geometry.PointAlongLine(bridgeColors, position);
                Color color = Color.FromArgb((int) rgb.x, (int) rgb.y, (int) rgb.z);
                result.palette[i] = color.ToArgb() | -16777216;
            }

            Hash hash = new Hash();
            hash.add(palettemax);
            foreach (int item in result.palette)
            {
                hash.add(item);
            }
            // Mappers with equal palettemax and equal entries get the same hash value.
            result.hash = hash.val;

            return result;
        }
    }
}
