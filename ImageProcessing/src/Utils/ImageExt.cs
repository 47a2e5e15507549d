using System;
using System.Drawing;

namespace ImageProcessing.Utils
{
    /// <summary>
    /// Cutting parts out of images.
    /// </summary>
    public static class ImageExt
    {
        /// <summary>
        /// The width x height part of the image whose top left corner is topLeft, as a new bitmap;
        /// null when that part does not lie wholly inside the image or is empty.
        /// </summary>
        public static Image Crop(this Image image, Point topLeft, int width, int height)
        {
            if (width <= 0 || height <= 0 || topLeft.X < 0 || topLeft.Y < 0 || topLeft.X + width > image.Width || topLeft.Y + height > image.Height)
                return null;
            var result = new Bitmap(width, height);
            using (var g = Graphics.FromImage(result))
                g.DrawImage(image, new Rectangle(0, 0, width, height), new Rectangle(topLeft, new Size(width, height)), GraphicsUnit.Pixel);
            return result;
        }

        /// <summary>
        /// A width x height cut (at most the image's size) centred on the target where the image
        /// allows and moved inwards at its edges. yScale and xScale come back as the target's place
        /// in the cut, as fractions of its height and width (0.5 when centred).
        /// </summary>
        public static Bitmap WaterfallTargetCrop(Image image, Point target, int width, int height, ref float yScale, ref float xScale)
        {
            width = Math.Min(width, image.Width);
            height = Math.Min(height, image.Height);
            int x0 = Math.Max(0, Math.Min(target.X - width / 2, image.Width - width));
            int y0 = Math.Max(0, Math.Min(target.Y - height / 2, image.Height - height));
            var cut = (Bitmap)Crop(image, new Point(x0, y0), width, height);
            if (cut == null)
                return null;
            xScale = (float)(target.X - x0) / width;
            yScale = (float)(target.Y - y0) / height;
            return cut;
        }
    }
}
