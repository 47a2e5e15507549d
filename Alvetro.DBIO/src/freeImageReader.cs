/*
 * Loads a raster image and its world file through FreeImage, and stores every pixel as a packed
 * 32-bit value, row by row, for the base reader's indexer. The constructor reads the world file
 * before it checks the load result. It then converts the image to 32 bits, copies the pixels with
 * the rows flipped, and unloads both bitmaps. CanRead is a cheap pre-check of whether the world
 * file exists and whether the format is one of five.
 */
using System;
using FreeImageAPI;
using System.IO;
using Alvetro.Common.MGeometry;

namespace Alvetro.DBIO
{
    public class freeImageReader : ImageReader
    {
        public int[][] data;

        public freeImageReader(string fn, progressCallback cb)
        {
            uint loaded = FreeImage.Load(FreeImage.GetFileType(fn, 0), fn, 0);
            if (!tryReadWorldfile(worldFileName(fn)))
                throw new Exception("No World File");
            if (loaded == 0)
                throw new Exception("Read error");

            uint converted = FreeImage.ConvertTo32Bits(loaded);
            width = (int)FreeImage.GetWidth(converted);
            height = (int)FreeImage.GetHeight(converted);
            RGBQUAD c = new RGBQUAD();
            data = new int[height][];
            for (int y = 0; y < height; y++)
            {
                // The progress fraction runs from 0 up to (height-1)/height and never reaches 1.
                if (cb != null) cb((double)y / (double)height, "Parsing image file");
                data[y] = new int[width];
                for (int x = 0; x < width; x++)
                {
                    // FreeImage stores scanlines bottom-up, so with height 100, y=0 reads scanline
                    // 99 and data[0] holds the top row.
                    FreeImage.GetPixelColor(converted, (uint)x, (uint)(height - y - 1), c);
                    byte a = c.rgbReserved;
                    int r = c.rgbRed;
                    int g = c.rgbGreen;
                    int b = c.rgbBlue;
                    // Packs alpha into the top byte, then blue, green and red into the lowest
                    // byte, so a pixel with alpha 128 or more comes out negative.
                    int rgb = (a << 24) + (b << 16) + (g << 8) + (r);
                    data[y][x] = rgb;
                }
            }
            FreeImage.Unload(loaded);
            FreeImage.Unload(converted);
        }

        public override int this[int x, int y]
        {
            get
            {
                // Coordinates outside the image return int.MinValue instead of throwing.
                if (y < 0 || y >= height) return int.MinValue;
                if (x < 0 || x >= width) return int.MinValue;
                return data[y][x];
            }
        }

        public static bool CanRead(string fn)
        {
            if (!File.Exists(worldFileName(fn)))
                return false;
            try{
                switch (FreeImage.GetFileType(fn, 0))
                {
                    case FREE_IMAGE_FORMAT.FIF_BMP:
                    case FREE_IMAGE_FORMAT.FIF_GIF:
                    case FREE_IMAGE_FORMAT.FIF_PNG:
                    case FREE_IMAGE_FORMAT.FIF_TIFF:
                    case FREE_IMAGE_FORMAT.FIF_JPEG:
                        // Any other format falls through to false.
                        return FreeImage.FIFSupportsReading(FreeImage.GetFileType(fn, 0));

                }
            }
            catch (BadImageFormatException)
            { }
            catch (DllNotFoundException)
            { }            
            // A missing native library or a wrong-architecture one makes the format probe throw,
            // and both cases count as unreadable.
            return false;
        }

    }
}
