/*
 * Converts between System.Drawing bitmaps and flat pixel arrays, and cuts bitmaps into overlapping
 * windows. The flatten methods store pixels row by row with channels interleaved, at index (row *
 * width + column) * channels. The array-to-bitmap methods read that same layout, so one's output
 * can feed the other when width, height and channel count match. The unsafe variants lock bitmap
 * memory and process rows in parallel; the others work one pixel at a time through GetPixel and
 * SetPixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ImageProcessing.Utils
{
  public static class BitmapExt
  {
    /// <summary>
    /// Lazily yields copies of windowHeight by windowWidth regions, row by row from the top-left,
    /// stepping by stepSize on both axes; each Clone is a new Bitmap owned by the caller. Where the
    /// step grid would leave an uncovered strip at the right or bottom, one extra window flush with
    /// that edge is added, overlapping its neighbour more than usual.
    /// </summary>
    public static IEnumerable<Bitmap> SlidingWindowEnumerable(this Bitmap sourceBitmap, int windowHeight,
      int windowWidth, int stepSize)
    {
      var pxFormat = sourceBitmap.PixelFormat;

      var imHeight = sourceBitmap.Height;
      var imWidth = sourceBitmap.Width;

      int x;
      int y;
      for (y = 0; y <= imHeight - windowHeight; y += stepSize)
      {
        for (x = 0; x <= imWidth - windowWidth; x += stepSize)
        {
          var rect = new Rectangle(x, y, windowWidth, windowHeight);
          yield return sourceBitmap.Clone(rect, pxFormat);
        }

        // After the inner loop x is one step past the last start, so x - stepSize is that start.
        // Example: width 11, window 4, step 3 gives starts 0, 3, 6; 6 < 7, so a window at x = 7 is
        // added. With width 10 the last start 6 equals 10 - 4 and nothing is added.
        if ((x - stepSize) < imWidth - windowWidth) //Take the last part of the image
        {
          var rect = new Rectangle(imWidth - windowWidth, y, windowWidth, windowHeight);
          yield return sourceBitmap.Clone(rect, pxFormat);
        }
      }

      // A final row of windows is added flush with the bottom edge. Like the main loop, it ends
      // with a window flush with the right edge.
      if ((y - stepSize) < imHeight - windowHeight) //Take the last little bit of the x-axis
      {
        for (x = 0; x <= imWidth - windowWidth; x += stepSize)
        {
          var rect = new Rectangle(x, imHeight - windowHeight, windowWidth, windowHeight);
          yield return sourceBitmap.Clone(rect, pxFormat);
        }

        if ((x - stepSize) < imWidth - windowWidth)
        {
          var rect = new Rectangle(imWidth - windowWidth, imHeight - windowHeight, windowWidth, windowHeight);
          yield return sourceBitmap.Clone(rect, pxFormat);
        }
      }
    }

    /// <summary>
    /// Writes (int)t bytes per output pixel. Locked memory is read in B, G, R byte order, the GDI+
    /// layout for 24- and 32-bit formats, so the source needs at least three bytes per pixel; any
    /// further byte per pixel, such as alpha, is skipped.
    /// </summary>
    public static unsafe byte[] FlattenBitmapUnsafe(this Bitmap bm, ImageType t)
    {
      var channels = (int)t;
      var toRet = new byte[bm.Height * bm.Width * channels];

      var data = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);

      int bytesPerPixel = Image.GetPixelFormatSize(bm.PixelFormat) / 8;

      int heightInPixels = data.Height;
      int widthInPixels = data.Width;
      int widthInBytes = data.Width * bytesPerPixel;
      byte* PtrFirstPixel = (byte*)data.Scan0;

      Parallel.For(0, heightInPixels,
        y =>
        {
          // Rows start Stride bytes apart, which can exceed widthInBytes because of row padding;
          // each parallel iteration writes only its own row's output range.
          byte* currentLine = PtrFirstPixel + (y * data.Stride);

          for (int x = 0; x < widthInBytes; x = x + bytesPerPixel)
          {
            // x is a byte offset, so x / bytesPerPixel is the column. Example: 4 bytes per pixel,
            // 3 channels, width 10, y = 1, x = 8 gives column 2 and offset (10 + 2) * 3 = 36.
            int calcOffset = ((y * widthInPixels) * channels) + ((x * channels) / bytesPerPixel);
            byte blue = currentLine[x];
            byte green = currentLine[x + 1];
            byte red = currentLine[x + 2];

            switch (t)
            {
              case ImageType.GreyScale:
                // The weights sum to 1, so the grey value stays within 0 to 255 before the cast
                // truncates it.
                toRet[calcOffset] = (byte)(0.2125 * red + 0.7154 * green + 0.0721 * blue);
                break;

              case ImageType.RGB:
                toRet[calcOffset] = red;
                toRet[calcOffset + 1] = green;
                toRet[calcOffset + 2] = blue;
                break;

              case ImageType.ARGB:
                throw new NotSupportedException();
              case ImageType.BGR:
                toRet[calcOffset] = blue;
                toRet[calcOffset + 1] = green;
                toRet[calcOffset + 2] = red;
                break;

              default:
                throw new ArgumentOutOfRangeException(nameof(t), t, null);
            }
          }
        }
      );
      bm.UnlockBits(data);
      return toRet;
    }

    /// <summary>
    /// Builds an opaque 32-bit ARGB bitmap from interleaved R, G, B bytes, deriving the channel
    /// count from data.Length / (width * height) and ignoring any bytes after the third of each
    /// pixel. Example: a 2 by 2 image with 16 bytes gives 4 channels, and pixel (1, 1) starts at
    /// offset 12.
    /// </summary>
    public static unsafe Bitmap ToBitmapUnsafe(this byte[] data, int width, int height)
    {
      var toRet = new Bitmap(width, height);
      var channels = data.Length / (width * height);

      var d = toRet.LockBits(new Rectangle(0, 0, toRet.Width, toRet.Height), ImageLockMode.WriteOnly,
        PixelFormat.Format32bppArgb);

      int heightInPixels = d.Height;
      int widthInPixels = d.Width;
      byte* PtrFirstPixel = (byte*)d.Scan0;

      Parallel.For(0, heightInPixels, y =>
      {
        uint* currentLine = (uint*)(PtrFirstPixel + (y * d.Stride));
        for (int x = 0; x < widthInPixels; x++)
        {
          int calcOffset = (y * widthInPixels * channels) + (x * channels);
          var red = (uint)data[calcOffset];
          var green = (uint)data[calcOffset + 1];
          var blue = (uint)data[calcOffset + 2];
          var alpha = 0xFF;

          // C# masks an int shift count to five bits, so alpha << 56 shifts by 24 and fills the
          // top byte; the uint result is 0xFFRRGGBB, stored in memory as B, G, R, A on
          // little-endian hardware.
          currentLine[x] = (uint)(alpha << 56 | red << 16 | green << 8 | blue);
        }
      });
      toRet.UnlockBits(d);
      return toRet;
    }

    /// <summary>
    /// Copies raw bytes into the bitmap without reordering, so data must already hold four bytes
    /// per pixel in the bitmap's memory order; null, empty or wrongly sized input returns null
    /// instead of throwing.
    /// </summary>
    public static Bitmap ToBitmapMarshal(this byte[] data, int width, int height)
    {
      //We do 3 checks first. Make sure that our incoming data is not invalid
      if (data == null) { return null; }
      if (data.Length == 0) { return null; }
      if ((height * width * 4) != data.Length) { return null; }

      //Now set up our target bitmap. Make sure use 1x1 at minimum because zero is not allowed
      var bmp = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
      var bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bmp.PixelFormat);
      // One bulk copy fits because a 32-bit row is always a multiple of four bytes, leaving no
      // padding to skip.
      Marshal.Copy(data, 0, bmpData.Scan0, data.Length);
      bmp.UnlockBits(bmpData);
      return bmp;
    }

    /// <summary>
    /// GetPixel-based path returning channel values 0 to 255 as floats in the shared layout, with
    /// ARGB pixels stored as A, R, G, B. The loops run column-outer, but the index j * Width + i
    /// still stores pixels row by row.
    /// </summary>
    public static float[] FlattenBitmap(this Bitmap bm, ImageType t)
    {
      switch (t)
      {
        case ImageType.GreyScale:
          {
            var toRet = new float[bm.Height * bm.Width];

            for (int i = 0; i < bm.Width; i++)
              for (int j = 0; j < bm.Height; j++)
              {
                var p1 = bm.GetPixel(i, j);
                var index = j * bm.Width + i;
                toRet[index] = (float)(0.2125 * p1.R + 0.7154 * p1.G + 0.0721 * p1.B);
              }

            return toRet;
          }
        case ImageType.RGB:
          {
            var toRet = new float[bm.Height * bm.Width * 3];
            for (int i = 0; i < bm.Width; i++)
              for (int j = 0; j < bm.Height; j++)
              {
                var p1 = bm.GetPixel(i, j);
                var index = ((j * bm.Width) + i) * 3;
                toRet[index] = p1.R;
                toRet[index + 1] = p1.G;
                toRet[index + 2] = p1.B;
              }
            return toRet;
          }
        case ImageType.ARGB:
          {
            var toRet = new float[bm.Height * bm.Width * 4];
            for (int i = 0; i < bm.Width; i++)
              for (int j = 0; j < bm.Height; j++)
              {
                var index = ((j * bm.Width) + i) * 4;
                var p1 = bm.GetPixel(i, j);
                toRet[index] = p1.A;
                toRet[index + 1] = p1.R;
                toRet[index + 2] = p1.G;
                toRet[index + 3] = p1.B;
              }
            return toRet;
          }
        default:
          throw new ArgumentOutOfRangeException(nameof(t), t, null);
      }
    }

    public static Image FloatArrayToImage(this float[] imageFloats, int width, int height, int channels)
    {
      var bm = new Bitmap(width, height);

      float min = imageFloats.Min();
      float max = imageFloats.Max();
      // Values already within 0 to 255 are used unscaled; otherwise min maps to 0 and max to 255.
      // Example: min -10, max 90, value 40 gives (50 / 100) * 255 = 127.5, truncated to 127 by the
      // int cast.
      if (max > 255 || min < 0)
      {
        //Normalize image
        var range = max - min;
        imageFloats = imageFloats.Select(d => (d - min) / range).Select(n => n * 255f).ToArray();
      }
      for (int i = 0; i < width; i++)
      {
        for (int j = 0; j < height; j++)
        {
          var index = (j * bm.Width + i) * channels; //Where current row is given by j * bm.Width
          Color c;
          if (channels == 1)
          {
            int vGrey = (int)imageFloats[index];
            c = Color.FromArgb(vGrey, vGrey, vGrey);
          }
          else if (channels == 3)
          {
            c = Color.FromArgb((int)imageFloats[index], (int)imageFloats[index + 1], (int)imageFloats[index + 2]);
          }
          else
          {
            // Any channel count other than 1 or 3 is read as four values in A, R, G, B order,
            // matching FlattenBitmap's ARGB case.
            c = Color.FromArgb((int)imageFloats[index], (int)imageFloats[index + 1], (int)imageFloats[index + 2],
              (int)imageFloats[index + 3]);
          }
          bm.SetPixel(i, j, c);
        }
      }

      return bm;
    }

    /// <summary>
    /// Paints a label map from the first channel of each pixel: negative values are drawn dark red
    /// with the given alpha, others get their label's colour.
    /// </summary>
    public static Bitmap LabelIntArrayToBitmap(this int[] imageInts, int width, int height, int channels,
      List<int> labels, int alpha = 255)
    {
      //Create Label colors
      var random = new Random(4);
      var labelColors = new Dictionary<int, Color>();
      foreach (var l in labels)
      {
        labelColors.Add(l, Color.FromArgb(alpha, random.Next(50, 255), random.Next(50, 255), random.Next(50, 255)));
      }

      var outsideColor = Color.FromArgb(alpha, Color.DarkRed);

      var bmp = new Bitmap(width, height);
      for (int i = 0; i < width; i++)
      {
        for (int j = 0; j < height; j++)
        {
          var index = (j * bmp.Width + i) * channels;
          var currentVal = imageInts[index];
          Color lbl;
          if (currentVal < 0)
          {
            lbl = outsideColor;
          }
          else
          {
            // A non-negative value missing from labels throws KeyNotFoundException here.
            lbl = labelColors[currentVal];
          }
          bmp.SetPixel(i, j, lbl);
        }
      }
      return bmp;
    }
  }
}
