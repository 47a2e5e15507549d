using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace NaviModel.Pictures
{
    /// <summary>Pixel access and conversions of the pictures.</summary>
    public static class ImageExtensions
    {
        /// <summary>Writes the pixels into data, 4 bytes (B, G, R, A) per pixel, row by row.</summary>
        public static void SaveAsBytes(this Image image, byte[] data)
        {
            using (var bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                var bits = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(bits.Scan0, data, 0, data.Length);
                bmp.UnlockBits(bits);
            }
        }

        /// <summary>A greyscale copy (luma 0.299 R + 0.587 G + 0.114 B).</summary>
        public static Image ApplyGrayscale(this Image image)
        {
            var grey = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            var m = new ColorMatrix(new[]
            {
                new float[] { 0.299f, 0.299f, 0.299f, 0, 0 },
                new float[] { 0.587f, 0.587f, 0.587f, 0, 0 },
                new float[] { 0.114f, 0.114f, 0.114f, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { 0, 0, 0, 0, 1 },
            });
            using (var g = Graphics.FromImage(grey))
            using (var att = new ImageAttributes())
            {
                att.SetColorMatrix(m);
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, att);
            }
            return grey;
        }

        public static void SaveAsPng(this Image image, Stream stream) => image.Save(stream, ImageFormat.Png);

        /// <summary>Channel 1 (blue) of pixel number index (counted row by row).</summary>
        public static byte Get1(this Image image, ref int index) => Pixel(image, index).B;

        /// <summary>Channel 2 (green) of pixel number index.</summary>
        public static byte Get2(this Image image, ref int index) => Pixel(image, index).G;

        /// <summary>Channel 3 (red) of pixel number index.</summary>
        public static byte Get3(this Image image, ref int index) => Pixel(image, index).R;

        private static Color Pixel(Image image, int index) => ((Bitmap)image).GetPixel(index % image.Width, index / image.Width);
    }
}
