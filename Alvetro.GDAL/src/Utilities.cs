using OSGeo.GDAL;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Alvetro.GDAL
{
    /// <summary>Images read through GDAL, for the formats the framework's own image loading can't open.</summary>
    public static class Utilities
    {
        /// <summary>
        /// The image as a bitmap: bands 1-3 as red, green and blue (an image with fewer bands as grey from
        /// band 1), each band's value range stretched to 0-255. Null, with GDAL's reason in error, when the
        /// file can't be read.
        /// </summary>
        public static Bitmap GetBitmapFromImage(string fileName, ref string error)
        {
            try
            {
                Initialize.All();
                using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
                {
                    int w = ds.RasterXSize, h = ds.RasterYSize;
                    var argb = new int[w * h];
                    var band = new float[w * h];
                    int bands = ds.RasterCount >= 3 ? 3 : 1;
                    for (int b = 0; b < bands; b++)
                    {
                        ds.GetRasterBand(b + 1).ReadRaster(0, 0, w, h, band, w, h, 0, 0);
                        byte[] grey = Stretch(band);
                        for (int i = 0; i < argb.Length; i++)
                            argb[i] |= bands == 1 ? (grey[i] << 16) | (grey[i] << 8) | grey[i] : grey[i] << (16 - 8 * b);
                    }
                    var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                    BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    for (int i = 0; i < argb.Length; i++)
                        argb[i] |= unchecked((int)0xFF000000);
                    for (int y = 0; y < h; y++)
                        Marshal.Copy(argb, y * w, data.Scan0 + y * data.Stride, w);
                    bmp.UnlockBits(data);
                    return bmp;
                }
            }
            catch (ApplicationException e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Band 1 of the image as grey ARGB pixels, row by row from the top, its value range stretched to
        /// 0-255; the band is read into a float array from getFloatArray and the pixels are written into an
        /// int array from getIntArray (both get the pixel count), which is returned.
        /// </summary>
        public static int[] Load1BandAsGreyScale(string fileName, out int resx, out int resy, Func<int, float[]> getFloatArray, Func<int, int[]> getIntArray)
        {
            Initialize.All();
            using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                resx = ds.RasterXSize;
                resy = ds.RasterYSize;
                int n = resx * resy;
                float[] band = getFloatArray(n);
                ds.GetRasterBand(1).ReadRaster(0, 0, resx, resy, band, resx, resy, 0, 0);
                byte[] grey = Stretch(band, n);
                int[] pixels = getIntArray(n);
                for (int i = 0; i < n; i++)
                    pixels[i] = unchecked((int)0xFF000000) | (grey[i] << 16) | (grey[i] << 8) | grey[i];
                return pixels;
            }
        }

        private static byte[] Stretch(float[] v, int n = -1)
        {
            if (n < 0)
                n = v.Length;
            float min = float.MaxValue, max = float.MinValue;
            for (int i = 0; i < n; i++)
                if (!float.IsNaN(v[i]))
                {
                    min = Math.Min(min, v[i]);
                    max = Math.Max(max, v[i]);
                }
            var g = new byte[n];
            double scale = max > min ? 255.0 / (max - min) : 0;
            for (int i = 0; i < n; i++)
                g[i] = float.IsNaN(v[i]) ? (byte)0 : (byte)Math.Round((v[i] - min) * scale);
            return g;
        }
    }
}
