/*
 * Holds an image as a flat row-major array of int pixels, loaded from a file or created blank,
 * with reads outside the bounds returning 0 and writes outside them ignored.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Drawing;

namespace Alvetro.Utils
{
	public class EBitmap
	{
		int w, h;
		int[] pixels;

		public int Width { get { return w; } }
		public int Height { get { return h; } }

		private EBitmap(string fn)
		{
			using (Bitmap img = new Bitmap(fn))
			{
				pixels = EUtil.getPixelsFromBitmap(img, out w, out h);
			}
		}

		/// <summary>
		/// Returns null instead of throwing when the file cannot be loaded.
		/// </summary>
		public static EBitmap createBitmap(string fn)
		{
			try
			{
				return new EBitmap(fn);
			}
			catch (Exception)
			{
			}
			return null;
		}
		public static EBitmap createBitmap(int w, int h)
		{
			try
			{
				return new EBitmap(w, h);
			}
			catch (Exception)
			{
			}
			return null;
		}

		private EBitmap(int w, int h)
		{
			this.w = w;
			this.h = h;
			// A blank bitmap starts with every pixel 0.
			pixels = new int[w * h];
		}

		public void Dispose()
		{
		}

		public int GetPixel(int x, int y)
		{
			if (x < 0)
			{
				return 0;
			}
			if (y < 0)
			{
				return 0;
			}
			if (x >= w)
			{
				return 0;
			}
			if (y >= h)
			{
				return 0;
			}
			// Row-major index: with w = 4, pixel (1, 2) is element 1 + 2 * 4 = 9.
			return pixels[x + y * w];
		}

		public void Save(string geoTiffPictureName)
		{
			EUtil.savePixelsFromBitmap(pixels, geoTiffPictureName,w,h);
		}

		public void SetPixel(int x, int y, int color)
		{
			if (x < 0)
			{
				return;
			}
			if (y < 0)
			{
				return;
			}
			if (x >= w)
			{
				return;
			}
			if (y >= h)
			{
				return;
			}
			pixels[x + y * w] = color;
		}
	}
}
