/*
 * Builds an angle-by-range gain correction for intensities. The histogram constructor sets the bin
 * bounds from the 0.01 and 0.99 points of the angle and range histograms, widened by 1.05. The add
 * method then accumulates intensity sums and counts per bin. createScaleMap averages the bins and
 * fills empty bins from coarser mipmaps. It smooths the result and stores 1000 divided by the
 * average. getIntensity applies the scale from headFilters[head], not from its own map, so a
 * parent filter holds one trained filter per head.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvetro.Common.MGeometry;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public class GainMapFilter : ColorFilter
	{
		private class Series
		{
			public List<double> vx = new List<double>();
			public List<double> vy = new List<double>();

			public Series(IList<EVector2D> v)
			{
				// A null or single-point input becomes the constant point (0, 1).
				if (v == null || v.Count == 1)
				{
					vx.Add(0);
					vy.Add(1.0);
					return;
				}


				 vx = new List<double>(v.Count);
				 vy = new List<double>(v.Count);

				 foreach (EVector2D V in v)
				 {
				 	vx.Add(V.x);
					vy.Add(V.y);
				 }
				
			}


			public double gety(double x)
			{
				// Interpolates y at x along the stored points through Geometry.PointAlongLine.
				return Geometry.PointAlongLine(vy, vx, x);
			}
		}




		/// <summary>
		/// Lower bounds of the first angle and range bins, copied from the gain arrays.
		/// </summary>
		int mina;
		int minr;

		int cellSizeAngle;
		int cellSizeRange;

		public int resa;
		public int resr;

		/// <summary>
		/// Flat per-bin accumulators indexed pa + pr * resa.
		/// </summary>
		int[] sumMap;
		int[] numMap;
		public double[] scaleMap = null;

		public GainArray gainAngle;
		public GainArray gainRange;
		public List<GainMapFilter> headFilters = new List<GainMapFilter>();



		public Histogram hista;
		public Histogram histr;
		public Histogram histi;

		public string name;

		public GainMapFilter()
		{
			gainAngle = new GainArray(0, 1000);
			gainRange = new GainArray(0, 50000);
		}

		public GainMapFilter(string name, Histogram hista, Histogram histr, Histogram histi)
		{

			this.name = name;
			this.hista = hista;
			this.histr = histr;
			this.histi = histi;

			// compute filter parameters

			int minh, maxh;

			// compute range and angle filters

			minh = hista.getMedian(0.01);


			maxh = hista.getMedian(0.99);

			Geometry.inflate(ref minh, ref maxh, 1.05);
			gainAngle = new GainArray(minh, maxh);

			minh = histr.getMedian(0.01);
			maxh = histr.getMedian(0.99);
			Geometry.inflate(ref minh, ref maxh, 1.05);

			gainRange = new GainArray(minh, maxh);

			// compute size of maps

			resa = gainAngle.getSize();
			resr = gainRange.getSize();

			cellSizeAngle = gainAngle.cellSize;
			cellSizeRange = gainRange.cellSize;

			sumMap = new int[resa * resr];
			numMap = new int[resa * resr];
			mina = gainAngle.min;
			minr = gainRange.min;
		}

		public void add(int vala, int valr, int intensity)
		{
			// Samples below the first bin or past the last one are dropped before they reach the
			// gain arrays. Example: mina 1000, cellSizeAngle 500 and vala 2300 give pa 2.
			if (vala < mina) return;
			if (valr < minr) return;

			int pa = (vala - mina) / cellSizeAngle;
			int pr = (valr - minr) / cellSizeRange;

			if (pa >= resa) return;
			if (pr >= resr) return;


			gainAngle.add(vala, intensity);
			gainRange.add(valr, intensity);

			int idx = pa + pr * resa;
			if (idx < 0) return;
			if (idx >= sumMap.Length) return;
			if (idx >= numMap.Length) return;

			sumMap[idx] += intensity;
			numMap[idx] += 1;
		}

		public override int getIntensity(int intensity, int angle, int range, int head)
		{
			if (intensity == int.MinValue) return int.MinValue;

			int valx = angle / 1000; // transform to mdeg
			int valy = range;

			double s = 1.0;
			// When no filter exists for this head, s stays 1 and the intensity is returned
			// unchanged.
			if (headFilters.Count > head)
			{

				s = headFilters[head].getScaleFromMap(valx, valy);
			}

			return (int)(intensity * s);
		}

		/// <summary>
		/// Unlike add, out-of-range coordinates clamp to the edge bins rather than being dropped.
		/// </summary>
		internal double getScaleFromMap(int valx, int valy)
		{
			if (scaleMap == null) return 1.0;
			if (valx < mina) valx = mina;
			if (valy < minr) valy = minr;

			int px = (valx - mina) / cellSizeAngle;
			int py = (valy - minr) / cellSizeRange;
			if (px >= resa) px = resa - 1;
			if (py >= resr) py = resr - 1;


			int idx = px + py * resa;


			double s = scaleMap[idx];
			// Bins marked int.MinValue do not rescale.
			if (s == int.MinValue) s = 1.0;

			return s;
		}

		public void createScaleMap(Alvetro.Common.MGeometry.progressCallback cb)
		{
			cb(0, "Create Scale Map");

			QuadMap q = new QuadMap();
			scaleMap = new double[resa * resr];


			int idx = 0;


			for (int y = 0; y < resr; y++)
			{

				for (int x = 0; x < resa; x++)
				{

					int i = x + y * resa;

					int sum = sumMap[i];
					int num = numMap[i];

					// A bin needs at least two samples to count, and its average is an integer
					// division.
					if (num > 1)
					{
						int av = sum / num;

						q.setPixel(x, y, av);

					}

				}
			}

			List<QuadMap> mipMaps = new List<QuadMap>();
			mipMaps.Add(q);

			q = new QuadMap();


			for (int y = 0; y < resr; y++)
			{

				for (int x = 0; x < resa; x++)
				{
					// Empty bins take the first non-empty value from successively coarser mipmaps.
					int sca = (int)getScale(x, y, mipMaps, resa, resr);
					if (sca != int.MinValue)
						q.setPixel(x, y, sca);
				}
			}

			// Progress from smoothing is forwarded to cb.
			q = q.smooth(2, (x) => { cb(x, "Smooth"); });

			idx = 0;
			scaleMap = new double[resa * resr];
			for (int y = 0; y < resr; y++)
			{

				for (int x = 0; x < resa; x++)
				{
					int av = q.getPixel(x, y);

					if (av != int.MinValue)
					{
						// A bin averaging 500 gets scale 2.0 and one averaging 2000 gets 0.5,
						// pulling corrected intensities toward 1000.
						scaleMap[idx++] = 1000.0 / av;

					}
				}
			}

		}

		/// <summary>
		/// Tries up to 10 levels, halving the coordinates and resolution at each step, and returns
		/// 1.0 if all are empty. Missing levels are built on first need and kept in the shared list
		/// for later cells.
		/// </summary>
		private double getScale(int x, int y, List<QuadMap> mipMaps, int resx, int resy)
		{
			for (int idx = 0; idx < 10; idx++)
			{
				if (idx == mipMaps.Count)
				{
					// create next mipmap
					QuadMap last = createMipMap(mipMaps[idx - 1], resx, resy);
					mipMaps.Add(last);
				}


				if (x >= resx) x = resx - 1;
				if (y >= resy) y = resy - 1;
				if (x < 0) x = 0;
				if (y < 0) y = 0;

				int val = mipMaps[idx].getPixel(x, y);
				if (val != int.MinValue) return val;


				x /= 2;
				y /= 2;
				resx /= 2;
				resy /= 2;

			}
			return 1.0;

		}
		/// <summary>
		/// Each child pixel is getAveragePixel of the parent at (2x, 2y) with argument 1, and empty
		/// results leave the pixel unset.
		/// </summary>
		private QuadMap createMipMap(QuadMap m, int childresx, int childresy)
		{
			QuadMap c = new QuadMap();
			for (int y = 0; y < childresy; y++)
			{
				for (int x = 0; x < childresx; x++)
				{
					int meda = m.getAveragePixel(x * 2, y * 2, 1);

					if (meda != int.MinValue)
						c.setPixel(x, y, meda);
				}
			}

			return c;

		}

		public override string ToString()
		{
			return "Range and Angle " + name;
		}
	}
}
