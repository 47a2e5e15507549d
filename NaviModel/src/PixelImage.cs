namespace NaviModel
{
    /// <summary>
    /// A view of a map's pixel array (rows of width cells, row after row) as an image.
    /// </summary>
    public class PixelImage
    {
        private readonly int[] pixels;
        private readonly int width;

        public PixelImage(int[] pixels, int width)
        {
            this.pixels = pixels;
            this.width = width;
        }

        public int getPixel(int x, int y)
        {
            return pixels[y * width + x];
        }
    }
}
