/*
 * Bins 3D points (easting, northing and height in meters) into a square grid of per-cell
 * statistics and renders that grid as colored, optionally shaded, pixel buffers or bitmaps.
 * addPoint converts each point to integer cell indices with en2xy and adds its height, in
 * centimeters, to statsMap. Depending on MapSettings.cellSizeMode, squeezeImage repeatedly doubles
 * the cell size and merges cells. The getPixels_ methods reduce the statistics to an integer value
 * map (height, point count or standard deviation) plus a normal map, and createRGB turns both into
 * bytes, north row first. Those methods store the color and light settings in fields that
 * createHeightMap and createRGB read, so the settings must be set before either runs.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Alvetro.Utils
{
    public class ShadedRelief
    {
        /// <summary>
        /// squeezeImage and init change cellSize_cm in place, so a MapSettings object passed to the
        /// constructor sees the changed cell size too.
        /// </summary>
        private MapSettings mapSettings;
        private ColorSettings colorSettings;
        private LightSettings lightSettings;
        /// <summary>
        /// Counts addPoint calls; in mode 0 the squeeze test runs only when this reaches a multiple
        /// of 10000.
        /// </summary>
        private int numPoints = 0;
        /// <summary>
        /// Maps a cell index (x, y), in units of the current cellSize_cm, to the statistics of the
        /// centimeter heights that fell into it; cells without data read as null.
        /// </summary>
        private QuadMap<EStatistics> statsMap = new QuadMap<EStatistics>(null);
        /// <summary>
        /// Extent of occupied cells in current cell units; mode 1 compares its w and h with
        /// maxImageSize, and squeezeImage rebuilds it from the halved indices.
        /// </summary>
        private EBoundingRecti rect_px = new EBoundingRecti();

        public class MapSettings
        {
            public int cellSizeMode;        // 0 = keep adaptively squeezing data. 1 = squeeze until the image fits maxImageSize
            public int cellSize_cm;         // In cm
            public int maxImageSize;        // In pixels (used only if (cellSizeMode==1)
            /// <summary>
            /// Defaults give adaptive mode, 1 cm cells and a 1000-pixel limit for mode 1.
            /// </summary>
            public MapSettings() { cellSizeMode = 0; cellSize_cm = 1; maxImageSize = vscale; }
        }
        public class ColorSettings
        {
            public List<EVector3D> getPalette()        // providing secondaryFill > 0 for a height map is good to cover holes due to swath gabs. This fakes relief shading if lightSettings are applied
            {
                var ret = new List<EVector3D>();

                // Names are compared after ToLower, so "RAINBOW" and "rainbow" both match; any
                // other name falls through to a single grey entry.
                if (palette.ToLower() == "rainbow")
                {
                    // createRGB uses the first entry for the low end of the range and the last
                    // entry for the high end.
                    ret.Add(new EVector3D(255, 0, 0));
                    ret.Add(new EVector3D(255, 255, 0));
                    ret.Add(new EVector3D(0, 255, 0));
                    ret.Add(new EVector3D(0, 255, 255));
                    ret.Add(new EVector3D(0, 0, 255));
                }

                if (palette.ToLower() == "three")
                {
                    ret.Add(new EVector3D(255, 0, 0));
                    ret.Add(new EVector3D(255, 255, 0));
                    ret.Add(new EVector3D(0, 255, 0));
                }

                if (ret.Count == 0)
                    ret.Add(new EVector3D(200, 200, 200));

                return ret;
            }

            public string palette = "Rainbow";                              // Must be 'Rainbow or Three', otherwise will default to one color
            public bool fadeColors = true;
            public int secondaryFill;
            public int geometryMode;                                        // [0:Mean][1:Min][2:Max][3:Median][4:NumPts]
            public int paletteRangeMode;                                    // [0:MinMax][1:Specified]
            public double firstColorIsEverythingBelow;                      // In meters
            public double lastColorIsEverythingAbove;                       // In meters
        };
        /// <summary>
        /// Byte order of each output pixel in createRGB; bgra adds an alpha byte and is the layout
        /// that convertToImage copies into a 32bpp ARGB bitmap.
        /// </summary>
        public enum pixelformat { bgr = 0, rgb = 1, bgra = 2 };

        /// <summary>
        /// Drops the three settings objects and replaces the cell map with an empty one.
        /// </summary>
        public void Clean()
        {
            mapSettings = null;
            colorSettings = null;
            lightSettings = null;
            statsMap = new QuadMap<EStatistics>(null);
        }
        public ShadedRelief()
        {
            this.mapSettings = new MapSettings() { cellSizeMode = 0, cellSize_cm = 1 };
            init();
        }
        public ShadedRelief(MapSettings set)
        {
            this.mapSettings = set;
            if (mapSettings == null)
                mapSettings = new MapSettings() { cellSizeMode = 0, cellSize_cm = 1 };
            init();
        }
        public void getBounds(out int x0, out int y0, out int x1, out int y1)
        {
            statsMap.getBounds(out x0, out y0, out x1, out y1);
        }
        private void init()
        {
            // In adaptive mode the cell size always restarts at 1 cm, whatever the caller set; in
            // mode 1 the caller's starting cell size is kept.
            if (mapSettings.cellSizeMode == 0 || mapSettings.cellSize_cm == 1)
                mapSettings.cellSize_cm = 1;
        }
        /// <summary>
        /// Rounds meters to whole centimeters, then floor-divides by the cell size so negative
        /// coordinates land in the right cell. Example with cell size 4: e = -0.01 m gives cX = -1,
        /// adjusted to -4, so x = -1; plain C# division would truncate -1/4 to 0 and merge the
        /// cells on either side of zero. e = 0.07 m gives 7/4 = 1.
        /// </summary>
        public void en2xy(double e_m, double n_m, out int x, out int y)
        {
            int n = mapSettings.cellSize_cm;
            // A cell size of zero or less is treated as 1, which avoids dividing by zero.
            if (n <= 0)
                n = 1;
            int cX, cY;

            cX = (int)Math.Round(e_m * 100);
            cY = (int)Math.Round(n_m * 100);
            if (cX < 0)
                cX -= (n - 1);
            if (cY < 0)
                cY -= (n - 1);

            x = cX / n;
            y = cY / n;
        }
        /// <summary>
        /// Used both as the default maxImageSize and as the scale factor for the density map.
        /// </summary>
        private const int vscale = 1000;
        public void addPoint(EVector3D end_m)
        {
            numPoints++;
            en2xy(end_m.x, end_m.y, out int x, out int y);
            addz(x, y, 1, (int)Math.Round(end_m.z * 100));                                // leave 10x for high res

            if (mapSettings.cellSizeMode == 0)          // 0 = keep adaptively squeezing image
            {
                // The check builds a histogram of per-cell point counts and squeezes again while
                // getCount(1) is at least half of numValues(). Example: 600 against 1000 gives a
                // ratio of 0.6, so the map is squeezed and the test repeats on the merged map.
                if (numPoints % 10000 == 0)                                             // call every 10k data points
                    while (true)
                    {
                        var h = new Histogram();
                        statsMap.iterateValues((xx, yy, k) =>
                        {
                            if (k == null) return;
                            h.add(k.Num());
                        });
                        var num_1 = h.getCount(1);
                        var numTallest = h.numValues();
                        var ratio_1 = (double)num_1 / (double)numTallest;
                        if (ratio_1 < 0.5)
                            break;

                        squeezeImage();
                    }
            }
            else if (mapSettings.cellSizeMode == 1)
            {
                // The extent is checked after every point. Each squeeze roughly halves w and h in
                // cell units, so the loop stops once both are at most maxImageSize.
                while (true)
                {
                    if (rect_px.w <= mapSettings.maxImageSize &&
                        rect_px.h <= mapSettings.maxImageSize)
                        break;

                    squeezeImage();
                }
            }
        }

        /// <summary>
        /// Grows rect_px to include the cell, creates the cell's statistics on first use, then adds
        /// the value.
        /// </summary>
        private void addz(int x, int y, int numz, int sumz)
        {
            rect_px.Add(x, y);
            var stats = statsMap.getPixel(x, y);
            if (stats == null)
            {
                stats = new EStatistics(false);
                statsMap.setPixel(x, y, stats);
            }
            stats.AddValue(sumz);
        }

        /// <summary>
        /// Returns the mean of the cell holding the position, in the centimeters stored by
        /// addPoint, or int.MinValue when that cell has no data.
        /// </summary>
        public double getZ(double e_m, double n_m)
        {
            en2xy(e_m, n_m, out int x, out int y);
            var stats = statsMap.getPixel(x, y);
            if (stats == null)
                return int.MinValue;
            return stats.Mean();
        }

        /// <summary>
        /// Each squeeze rebuilds the map. Old cell (x,y) merges into (floor(x/2),floor(y/2)), and the four merged
        /// cells' statistics are combined with Add. numPoints is kept, so the 10000-point cadence
        /// continues.
        /// </summary>
        private void squeezeImage()         // Half the pixel count by doubling the cell size
        {
            // The old map is kept in stats2 while the fields are replaced, so the iteration reads
            // old cells and writes only into the new map.
            var stats2 = statsMap;
            mapSettings.cellSize_cm *= 2;
            this.rect_px = new EBoundingRecti();
            statsMap = new QuadMap<EStatistics>(null);

            stats2.iterateValues((x, y, k) =>
            {
                if (k == null) return;
                // An arithmetic shift floors negative indices too (-1 >> 1 = -1), which matches
                // en2xy. A point at -1 cm with cell size 1 sits in cell -1, and with cell size 2
                // en2xy gives (-1 - 1) / 2 = -1 as well.
                x >>= 1;
                y >>= 1;
                rect_px.Add(x, y);
                var stats = statsMap.getPixel(x, y);
                if (stats == null)
                {
                    stats = new EStatistics(false);
                    statsMap.setPixel(x, y, stats);
                }
                stats.Add(k);
            });
        }

        /// <summary>
        /// Returns null unless there are exactly 4 bytes per pixel. The bytes are copied in one
        /// block, which relies on a 32bpp bitmap having a stride of w*4. The B,G,R,A byte order
        /// matches the in-memory layout of Format32bppArgb.
        /// </summary>
        public static Bitmap convertToImage(byte[] pixels, int w, int h)
        {
            if (pixels == null)
                return null;
            if (pixels.Length == 0)
                return null;
            if (h * w * 4 != pixels.Length)
                return null;
            var img = new Bitmap(Math.Max(1, w), Math.Max(1, h), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var img_ = img.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, img.PixelFormat);
            Marshal.Copy(pixels, 0, img_.Scan0, pixels.Length);
            img.UnlockBits(img_);

            return img;
        }
        public Bitmap getImage_depth(ColorSettings cs, LightSettings ls)
        {
            int w = 0, h = 0;
            return convertToImage(getPixels_depth(cs, ls, pixelformat.bgra, out w, out h), w, h);
        }
        public Bitmap getImage_density(ColorSettings cs, LightSettings ls)
        {
            int w = 0, h = 0;
            var bin = getPixels_density(cs, ls, pixelformat.bgra, out w, out h);
            if (h * w * 4 != bin.Length)
                return null;
            return convertToImage(bin, w, h);
        }

        public Bitmap getImage_stddev(ColorSettings cs, LightSettings ls)
        {
            int w = 0, h = 0;
            var bin = getPixels_stddev(cs, ls, pixelformat.bgra, out w, out h);
            if (h * w * 4 != bin.Length)
                return null;
            return convertToImage(bin, w, h);
        }
        public byte[] getPixels_depth(ColorSettings cs, LightSettings ls, pixelformat f, out int w, out int h)
        {
            // Null arguments are replaced by defaults and stored in fields, because
            // createHeightMap reads geometryMode and createRGB reads the palette and light
            // settings.
            colorSettings = cs;
            lightSettings = ls;
            if (colorSettings == null)
                colorSettings = new ColorSettings();
            if (lightSettings == null)
                lightSettings = new LightSettings();

            var map = createHeightMap();
            // Each fillSecondary pass returns a new map; secondaryFill sets how many passes run,
            // and zero passes leave holes empty.
            for (int i = 0; i < colorSettings.secondaryFill; i++)
                map = map.fillSecondary();

            // The normal map is built from the filled heights before scale(10), so shading uses
            // the unscaled values together with the cell size in centimeters.
            var nmap = map.createNormalMap(ushort.MaxValue, lightSettings.getLightVector(), mapSettings.cellSize_cm);
            map = map.scale(10);

            return createRGB(map, nmap, out w, out h, f);
        }

        public byte[] getPixels_density(ColorSettings cs, LightSettings ls, pixelformat f, out int w, out int h)
        {
            colorSettings = cs;
            lightSettings = ls;
            if (colorSettings == null)
                colorSettings = new ColorSettings();
            if (lightSettings == null)
                lightSettings = new LightSettings();

            var map = createHeightMap();
            var nummap = createNumMap();
            for (int i = 0; i < colorSettings.secondaryFill; i++)
                map = map.fillSecondary();
            // Shading comes from a fixed light vector (70, 270) rather than
            // lightSettings.getLightVector(); lightSettings still decides in createRGB whether
            // shading is applied.
            var nmap = map.createNormalMap(ushort.MaxValue, Geometry.getLightVector(70, 270), mapSettings.cellSize_cm);
            // The count map is scaled by vscale and then hole-filled on its own, apart from the
            // height map used for shading.
            nummap = nummap.scale(vscale);
            for (int i = 0; i < colorSettings.secondaryFill; i++)
                nummap = nummap.fillSecondary();

            return createRGB(nummap, nmap, out w, out h, f);
        }
        public byte[] getPixels_stddev(ColorSettings cs, LightSettings ls, pixelformat f, out int w, out int h)
        {
            colorSettings = cs;
            lightSettings = ls;
            if (colorSettings == null)
                colorSettings = new ColorSettings();
            if (lightSettings == null)
                lightSettings = new LightSettings();

            var map = createHeightMap();
            // Colors come from the rounded per-cell standard deviation of the stored centimeter
            // heights, scaled by 10, while shading still comes from the height map.
            var nummap = createStddevMap();
            for (int i = 0; i < colorSettings.secondaryFill; i++)
                map = map.fillSecondary();
            var nmap = map.createNormalMap(ushort.MaxValue, Geometry.getLightVector(70, 270), mapSettings.cellSize_cm);
            nummap = nummap.scale(10);
            for (int i = 0; i < colorSettings.secondaryFill; i++)
                nummap = nummap.fillSecondary();

            return createRGB(nummap, nmap, out w, out h, f);
        }

        /// <summary>
        /// Reduces each cell's statistics to one rounded integer chosen by geometryMode; with an
        /// unlisted mode, val stays 0 for every occupied cell.
        /// </summary>
        private QuadMap createHeightMap()
        {
            var ret = new QuadMap();
            statsMap.iterateValues((x, y, k) =>
            {
                if (k == null)
                    return;
                double val = 0;

                if (colorSettings.geometryMode == 0)
                    val = k.Mean();
                if (colorSettings.geometryMode == 1)
                    val = k.Min();
                if (colorSettings.geometryMode == 2)
                    val = k.Max();
                if (colorSettings.geometryMode == 3)
                    val = k.Median(0.5);
                if (colorSettings.geometryMode == 4)
                    val = k.Num();

                ret.setPixel(x, y, (int)Math.Round(val));
            });
            return ret;
        }
        private QuadMap createNumMap()
        {
            var ret = new QuadMap();
            statsMap.iterateValues((x, y, k) =>
            {
                if (k == null)
                    return;
                ret.setPixel(x, y, k.Num());
            });
            return ret;
        }
        private QuadMap createStddevMap()
        {
            var ret = new QuadMap();
            statsMap.iterateValues((x, y, k) =>
            {
                if (k == null)
                    return;
                ret.setPixel(x, y, (int)Math.Round(k.Stddev()));
            });
            return ret;
        }

        /// <summary>
        /// Colors valueMap pixel by pixel over the palette range [vb, ab]; normalMap gives the
        /// shading value for the same cell.
        /// </summary>
        public byte[] createRGB(QuadMap valueMap, QuadMap normalMap, out int w, out int h, pixelformat f)
        {
            // Specified thresholds are multiplied by 1000 to compare them with map values; 1.5 m
            // becomes 1500.
            int vb = (int)Math.Round(colorSettings.firstColorIsEverythingBelow * 1000);
            int ab = (int)Math.Round(colorSettings.lastColorIsEverythingAbove * 1000);
            var palette = colorSettings.getPalette();

            if (colorSettings.paletteRangeMode == 0)
            {
                // In MinMax mode the range comes from the map's own histogram at 0.01 and 0.99 and
                // replaces the specified thresholds.
                var h1 = valueMap.buildHistogram();
                vb = h1.getMedian(0.01);
                ab = h1.getMedian(0.99);

                if (!colorSettings.fadeColors)
                {
                    // Without fading, the range shrinks by one palette step at each end, so the
                    // first and last colors cover the tails. Example: vb = 0, ab = 1000 and five
                    // colors give diff = 200, so vb = 200 and ab = 800. These values are written
                    // back into colorSettings in map units.
                    var diff = (int)((ab - vb) / (double)palette.Count);
                    vb += diff;
                    ab -= diff;
                    colorSettings.firstColorIsEverythingBelow = vb;
                    colorSettings.lastColorIsEverythingAbove = ab;
                }
            }

            double fixed_vb = (double)vb;
            double fixed_ab = (double)ab;

            // pre-allocate a list with equally distributed values. That way Geometry.PointAlongLine would be called only once along each point, and it will reduce trig calls remarkably
            List<double> allRanges = null;
            if (colorSettings.fadeColors)
            {
                // Adds one breakpoint per palette color, evenly spaced from vb to ab; five colors
                // over 0..1000 give 0, 250, 500, 750 and 1000.
                allRanges = new List<double>();
                for (int i = 0; i < palette.Count; i++)
                    allRanges.Add((fixed_ab - fixed_vb) * (i) / (double)(palette.Count - 1) + fixed_vb);
            }

            var last = new EVector3D(255, 100, 100);

            int min_e = 0, min_n = 0, max_e = 0, max_n = 0;
            valueMap.getBounds(out min_e, out min_n, out max_e, out max_n);
            // Width and height come straight from the bounds, and the loops below treat the max
            // values as exclusive.
            w = max_e - min_e;
            h = max_n - min_n;

            int len = 3;
            if (f == pixelformat.bgra)
                len = 4;
            byte[] ret = new byte[len * w * h];
            var oi = 0;

            byte tr = 0, tg = 0, tb = 0;
            byte a = 0;
            // Rows run from max_n - 1 down to min_n, so the northernmost row is written first, at
            // the top of the image.
            for (int n = max_n - 1; n >= min_n; n--)
                for (int e = min_e; e < max_e; e++)
                {
                    var val = valueMap.getPixel(e, n);
                    // Cells with no value become white with zero alpha, which only the bgra format
                    // carries.
                    if (val == int.MinValue)
                    {
                        tr = (byte)255;
                        tg = (byte)255;
                        tb = (byte)255;
                        a = (byte)0;
                    }
                    else
                    {
                        if (val <= vb)
                            last = palette[0];
                        else if (val >= ab)
                            last = palette[palette.Count - 1];
                        else if (colorSettings.fadeColors)
                            last = Geometry.PointAlongLine(palette, allRanges, val);
                        else
                        {
                            // Integer index into the inner colors 1..Count-2, since the end colors
                            // are kept for values at or beyond vb and ab. Example with five
                            // colors, vb = 200, ab = 800, val = 500: 3*300/600 + 1 = 2.
                            var localidx = ((palette.Count - 2) * (val - vb)) / (ab - vb) + 1;
                            last = palette[Math.Min(localidx, palette.Count - 1)];
                        }

                        if (lightSettings.m_bLightEnabled)
                        {
                            var nm = normalMap.getPixel(e, n);
                            // The normal-map value is rescaled so that ushort.MaxValue becomes 180
                            // before it is passed to applyLight.
                            last = lightSettings.applyLight(last, 180 * (nm / (double)ushort.MaxValue));
                        }
                        last.GetColor(out tr, out tg, out tb);
                        a = 255;
                    }

                    if (f == pixelformat.rgb)
                    {
                        ret[oi++] = tr;
                        ret[oi++] = tg;
                        ret[oi++] = tb;
                    }
                    else if (f == pixelformat.bgr)
                    {
                        ret[oi++] = tb;
                        ret[oi++] = tg;
                        ret[oi++] = tr;
                    }
                    else if (f == pixelformat.bgra)     // b, g, r, a
                    {
                        ret[oi++] = tb;
                        ret[oi++] = tg;
                        ret[oi++] = tr;
                        ret[oi++] = a;
                    }
                    else
                        oi += len;
                }

            return ret;
        }

    }
}
