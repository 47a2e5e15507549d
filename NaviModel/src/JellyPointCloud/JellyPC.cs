/*
 * Keeps an intensity-coloured point cloud for a host object that implements IJellyCloudHost and
 * draws it in the transparent pass. On each timer tick the camera target and intensity limits are
 * checked against the previous build, together with the host's settings hash. When any of them
 * changes and no build is running, a background task asks the host to fill a CloudBuilder. The
 * builder sorts the points by descending intensity and packs them into offset coordinates and RGBA
 * bytes. The result replaces cloud and all views are redrawn. The file also holds the parallel
 * radix sort used for that ordering.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static Alvetro.Utils.EUtil;

namespace NaviModel.JellyPointCloud
{
    public class JellyPC : ENMSelectable
    {
        /// <summary>
        /// Replaced as a whole by the background build; drawing uses whichever reference is current
        /// at the time.
        /// </summary>
        private Cloud cloud;
        /// <summary>
        /// Set when a build starts and cleared when it ends, so at most one build is started at a
        /// time.
        /// </summary>
        private bool running;

        private NMReference<ENMSelectable> host = new NMReference<ENMSelectable>();
        /// <summary>
        /// Fraction of points drawn. The points are sorted brightest first, so 0.5 of 10,000 points
        /// draws the 5,000 highest-intensity points.
        /// </summary>
        private double filter = 1;
		/// <summary>
		/// Point size in metres; render multiplies it by 100 before asking the camera for a size in
		/// pixels.
		/// </summary>
		private double pointsize_m = 0.05;

		private float min_i = 3f;
		private float max_i = 20f;

		public JellyPC() : base()
		{
        }
        /// <summary>
        /// If host is not an ENMSelectable, the reference stays empty and OnTimer never builds.
        /// </summary>
        public JellyPC(IJellyCloudHost host) : this()
        {
            this.host.Target = host as ENMSelectable;
        }

        public static void create(IJellyCloudHost host)
        {
            new JellyPC(host).addToProject();
        }
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
        }
        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
			// Drawn in the transparent pass because each point's alpha grows with its intensity.
			render(Glp, cloud, filter, pointsize_m);
		}

		private static void render(GLParameters glp, Cloud k, double filter, double pointsize_m)
		{
			if (k == null || !k.isok()) return;
			var target = glp.Camera.TargetENZ_cm;
			// points_xyz holds three doubles per point, so a 3,000-element array with filter 0.25
			// draws (int)(0.25 * 1000) = 250 points.
			var c = (int)(filter * (k.points_xyz.Length / 3));
			var kk = 0.5f;
			// Screen size of the point diameter at the camera target, halved and clamped to 1–10
			// pixels.
			eGl.PointSize(Alvetro.Common.MGeometry.Geometry.limit((float)(glp.Camera.ScreenSize_px(pointsize_m * 100, target) * kk), 1f, 10f));
			eGl.PushAttributes(eGl.AttributeMask.EnableBit);
			eGl.PushMatrix();
			// Vertices are stored as offsets from p0; this translation places them relative to the
			// camera target.
			eGl.glTranslate(k.p0 - target);
			eGl.DrawVertexArray(k.points_xyz, k.pts_rgb, c);
			eGl.PopMatrix();
			eGl.PopAttributes();
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addSlider("Filter", "filter", "%", 100, 0, 1, "", false);
            dgc.addSliderWithXYUnit("Point size", "pointsize_m", 0.01, 1, "", false);

			dgc.addFloat("Min I", "min_i", "", 1, "");
			dgc.addFloat("Max I", "max_i", "", 1, "");
			// getChoises limits the host picker to objects that implement IJellyCloudHost.
			dgc.addReference("Host", host, "", getChoises);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(host, "host");

			ser.SerializeFloat(ref min_i, "MinI", 3f);
			ser.SerializeFloat(ref max_i, "MaxI", 20f);
		}

        /// <summary>
        /// Every path returns false. Builds are started from here, never drawn from here.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
			var h = host.Target as IJellyCloudHost;
            if (h == null) return false;

            var target = GlobalSingleton.glp.Camera.TargetENZ_cm;
            // Truncating to int means camera moves smaller than one unit do not change the key;
            // 1234.7 and 1234.2 both give 1234.
            var e = (int)target.x;
            var n = (int)target.y;

            var pals_max = h.getPaletteMax();

			if (running) return false;

            var jsettings = h.getJellyCloudSettings(out int hash);
			// Change-detection key: target position, both intensity limits and the host's settings
			// hash. A change in any of them starts a rebuild.
			var dc = DirtyCheck.begin(this, "GVHKT").add(e).add(n).add(min_i).add(max_i).add(hash);
			if (!dc.isDirty()) return false;

			running = true;

			var cs = new CloudSettings();
			cs.e = e;
			cs.n = n;
			cs.min_intensity = min_i;
			cs.max_intensity = max_i;
			cs.size_m = 20;
			cs.hostsettings = jsettings;

			// Runs the host's point generation off the timer thread; OnTimer returns at once.
			Task.Run(() => updateCloud(cs, h));

			return false;
        }

        /// <summary>
        /// The timing list collects step durations in milliseconds, which are not printed here.
        /// </summary>
        private void updateCloud(CloudSettings cs, IJellyCloudHost h)
        {
			try
			{
                var list = new List<(string, double)>();
				var p0 = HiPerfTimer.GetTime_ms();

				var cb = new CloudBuilder();
				h.getJellyCloud(cb, cs);

                var p1 = HiPerfTimer.GetTime_ms();
                list.Add(("GetJellyCloud", p1 - p0));

                // A build that produced no points stores null, and render then draws nothing.
                cloud = cb.getCloud(cs.min_intensity, cs.max_intensity, list);
				GlobalSingleton.updateAllViews();
			}
			catch (Exception)
			{
			}

			// Cleared after the try/catch, so a failing host does not block later builds; its
			// exception is discarded.
			running = false;
		}

        /// <summary>
        /// Joins steps as name=milliseconds with at least three digits, for example "SORT=012
        /// COPY=045".
        /// </summary>
        private static void printPerformanceSteps(List<(string, double)> steps)
		{
			var sb = new StringBuilder();
            foreach (var (name, ms) in steps)
            {
                if (sb.Length > 0) sb.Append(" ");
                sb.Append($"{name}={ms:000}");
            }
            GlobalSingleton.LogMessage(sb.ToString());
		}

        private List<ENMSelectable> getChoises()
        {
            return GlobalSingleton.DataModel.getSelectablesLazyDepth<ENMSelectable>().Where(s => s is IJellyCloudHost).ToList();
        }


		/// <summary>
		/// Contract for hosts. The settings object is passed back to getJellyCloud, the hash goes
		/// into the change key, and points are delivered through CloudBuilder.addPoint.
		/// </summary>
		public interface IJellyCloudHost
        {
            object getJellyCloudSettings(out int hash);
            void getJellyCloud(CloudBuilder cb, CloudSettings cs);
            float getPaletteMax();
        }

		/// <summary>
		/// Request sent to the host: integer target position, a fixed 20 m size, intensity limits
		/// and the host's own settings.
		/// </summary>
		public class CloudSettings
        {
            public int e;
            public int n;
            public int size_m;
            public float min_intensity;
            public float max_intensity;
            public object hostsettings;
        }

        /// <summary>
        /// Collects points from the host on the build thread and turns them into a Cloud.
        /// </summary>
        public class CloudBuilder
        {
            List<Point> points = new List<Point>();

            public void addPoint(double e, double n, double z, float intensity)
            {
                points.Add(new Point(e, n, z, intensity));
            }

			/// <summary>
			/// Returns null when no points were added. Otherwise the first point added, taken
			/// before sorting, becomes p0 and every coordinate is stored as an offset from it.
			/// Intensity maps to t = 0.9·(I − min)/(max − min) + 0.1; with min 3 and max 20, I =
			/// 11.5 gives t = 0.55 and alpha 140. t picks the palette colour from aShire, clamped
			/// to its ends, and sets alpha, clamped to 0–255.
			/// </summary>
			internal Cloud getCloud(float min_intensity, float max_intensity, List<(string, double)> steps)
			{
				if (points.Count == 0)
				{
					return null;
				}

				float a = min_intensity;
				float b = max_intensity - min_intensity;
				EVector3D p0 = new EVector3D(points[0].x, points[0].y, points[0].z);
				double[] xyz = new double[points.Count * 3];
				byte[] rgba = new byte[points.Count * 4];
				int j = 0;
				int k = 0;
                double p0_ms = HiPerfTimer.GetTime_ms();
				// Descending order makes the filter prefix in render the brightest points.
				sort(points);
                double p1_ms = HiPerfTimer.GetTime_ms();
                steps.Add(("SORT", p1_ms - p0_ms));

				float minf = 0.1f; float maxf = 1f;
				foreach (var p in points)
				{
					xyz[j++] = p.x - p0.x;
					xyz[j++] = p.y - p0.y;
					xyz[j++] = p.z - p0.z;

					// Calculate normalized intensity
					float t = (maxf - minf) * (p.intensity - a) / b + minf;

					// Map normalized intensity to RGBA
					int indx = (int)(EUtil.aShire.Length * t);
					indx = Geometry.limit( indx, 0, EUtil.aShire.Length-1);
					int col =  EUtil.aShire[indx];
					byte alpha = (byte)(255f * Alvetro.Common.MGeometry.Geometry.limit( t, 0,1));

					// The palette entry is packed as 0xRRGGBB; the bytes are written in R, G, B, A
					// order.
					rgba[k++] = (byte)((col >> 16) & 0xFF); // R
					rgba[k++] = (byte)((col >> 8) & 0xFF);  // G
					rgba[k++] = (byte)((col) & 0xFF);  // B
					rgba[k++] = alpha;          // A
				}
                var p2_ms = HiPerfTimer.GetTime_ms();
                steps.Add(("COPY", p2_ms - p1_ms));

                return new Cloud { p0 = p0, points_xyz = xyz, pts_rgb = rgba };
			}

			private void sort(List<Point> points)
			{
				RadixSortDescending.Sort(points, 8);
            }

			private int eee(Point x, Point y)
            {
                return y.intensity.CompareTo(x.intensity);
            }
		}
		public struct Point
		{
			public double x;
			public double y;
			public double z;
			public float intensity;

			public Point(double x, double y, double z, float intensity)
			{
				this.x = x;
				this.y = y;
				this.z = z;
				this.intensity = intensity;
			}
		}

		/// <summary>
		/// Draw-ready cloud: p0 plus offset coordinates, with four colour bytes per point in
		/// pts_rgb.
		/// </summary>
		public class Cloud
		{
			public EVector3D p0;
			public double[] points_xyz;
			public byte[] pts_rgb;

			/// <summary>
			/// Render skips any cloud that fails this check.
			/// </summary>
			internal bool isok()
			{
				return (p0!=null && points_xyz !=null && pts_rgb != null);
			}
		}
	}

	/// <summary>
	/// Sorts points descending by intensity using a parallel 8-bit radix sort.
	/// </summary>
	public static class RadixSortDescending
	{
		// Radix size for 8-bit pass
		private const int RADIX = 256;
		/// <summary>
		/// Four 8-bit passes cover all 32 bits of the key, least significant byte first.
		/// </summary>
		private const int PASSES = 4; // 32-bit / 8-bit

		/// <summary>
		/// Reinterprets the float's IEEE 754 bits without any numeric conversion.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private static unsafe uint FloatToUIntBits(float v)
		{
			// Interpret float as uint32 bits
			return *(uint*)&v;
		}

		/// <summary>
		/// Sort 'list' descending by intensity using radix sort.
		/// degreeOfParallelism: if 0 or negative we'll use Environment.ProcessorCount.
		/// </summary>
		public static unsafe void Sort(List<JellyPC.Point> list, int degreeOfParallelism = 0)
		{
			// Lists with zero or one element are already sorted.
			int n = list.Count;
			if (n <= 1) return;

			if (degreeOfParallelism <= 0) degreeOfParallelism = Environment.ProcessorCount;

			// Work with arrays for speed
			JellyPC.Point[] items = list.ToArray();

			var uintPool = System.Buffers.ArrayPool<uint>.Shared;
			var pointPool = System.Buffers.ArrayPool<JellyPC.Point>.Shared;

			// Rented arrays may be longer than n; only the first n slots are used.
			uint[] keysA = uintPool.Rent(n);
			uint[] keysB = uintPool.Rent(n);
			JellyPC.Point[] valsB = pointPool.Rent(n);

			// Ensure histogram is big enough for degreeOfParallelism threads: each thread has its own RADIX bucket
			int threads = Math.Max(1, degreeOfParallelism);
			// Threads never outnumber items. Trailing threads can still get an empty range: with n
			// = 10 and 8 threads, chunk is 2 and threads 5–7 start at or past 10, so their loops
			// do nothing.
			if (threads > n) threads = n; // no need for more threads than items
			int[] hist = new int[threads * RADIX];

			try
			{
				fixed (JellyPC.Point* pItems = items)
				{
					// Initialize keys transformed for descending ordering
					for (int i = 0; i < n; i++)
					{
						// This transform makes unsigned order match float order. 1.0f (0x3F800000)
						// becomes 0xBF800000 and -1.0f (0xBF800000) becomes 0x407FFFFF, so -1
						// sorts below 1.
						uint bits = FloatToUIntBits(pItems[i].intensity);
						// standard float->uint monotonic transform
						if ((bits & 0x80000000u) != 0)
							bits = ~bits; // negative -> flip all bits
						else
							bits ^= 0x80000000u; // positive -> flip sign bit
						keysA[i] = bits;
					}

					// prepare source/destination
					uint[] srcKeys = keysA;
					uint[] dstKeys = keysB;
					JellyPC.Point[] srcVals = items;
					JellyPC.Point[] dstVals = valsB;

					// chunking
					int chunk = (n + threads - 1) / threads;



					// each pass uses 8 bits
					for (int pass = 0; pass < PASSES; pass++)
					{
						// Byte taken in this pass: 0, 8, 16, then 24 bits up.
						int shift = pass * 8;

						// zero hist
						Array.Clear(hist, 0, hist.Length);

						// 1) per-thread histogram
						Parallel.For(0, threads, new ParallelOptions { MaxDegreeOfParallelism = threads }, w =>
						{
							int start = w * chunk;
							int end = Math.Min(start + chunk, n);
							int histBase = w * RADIX;

							// count
							fixed (uint* ksrc = srcKeys)
							{
								uint* psrc = ksrc + start;
								for (int i = start; i < end; i++)
								{
									byte b = (byte)((*psrc >> shift) & 0xFF);
									// Each thread counts only into its own 256-slot slice of hist,
									// so the threads never write the same counter.
									hist[histBase + b]++;
									psrc++;
								}
							}
						});

						// 2) compute per-bucket totals (descending: bucket 255 -> 0)
						int[] totals = new int[RADIX];
						for (int b = 0; b < RADIX; b++)
						{
							int sum = 0;
							int col = b;
							for (int w = 0; w < threads; w++)
							{
								sum += hist[col];
								col += RADIX;
							}
							totals[b] = sum;
						}

						int[] bucketStart = new int[RADIX];
						int accum = 0;
						// Descending order comes from laying out buckets from 255 down. If
						// totals[255] = 2 and totals[254] = 3, bucket 255 starts at 0, 254 at 2
						// and 253 at 5.
						for (int b = 255; b >= 0; b--)
						{
							bucketStart[b] = accum;
							accum += totals[b];
						}

						// 3) compute per-thread offsets: offsets[w * RADIX + b]
						int[] offsets = new int[threads * RADIX];
						// Within a bucket, thread 0's items go first, then thread 1's and so on.
						// This keeps input order for equal bytes, which each LSD pass relies on to
						// preserve the order set by earlier passes.
						for (int b = 255; b >= 0; b--)
						{
							int baseStart = bucketStart[b];
							int run = baseStart;
							for (int w = 0; w < threads; w++)
							{
								int idx = w * RADIX + b;
								offsets[idx] = run;
								run += hist[w * RADIX + b];
							}
						}

						// 4) scatter in parallel using per-thread offsets
						Parallel.For(0, threads, new ParallelOptions { MaxDegreeOfParallelism = threads }, w =>
						{
							int start = w * chunk;
							int end = Math.Min(start + chunk, n);
							int offBase = w * RADIX;

							fixed (uint* ksrc = srcKeys)
							fixed (uint* kdst = dstKeys)
							fixed (JellyPC.Point* pvalsSrc = srcVals)
							fixed (JellyPC.Point* pvalsDst = dstVals)
							{
								uint* psrcKeys = ksrc + start;
								JellyPC.Point* psrcVals = pvalsSrc + start;

								// Each thread writes only through its own offsets slots, and those
								// point into ranges no other thread uses, so the scatter needs no
								// locking.
								while (start < end)
								{
									byte b = (byte)((*psrcKeys >> shift) & 0xFF);
									int idx = offBase + b;
									int pos = offsets[idx];
									kdst[pos] = *psrcKeys;
									pvalsDst[pos] = *psrcVals;
									offsets[idx] = pos + 1;
									psrcKeys++;
									psrcVals++;
									start++;
								}
							}
						});

						// swap buffers for next pass
						var tmpKeys = srcKeys; srcKeys = dstKeys; dstKeys = tmpKeys;
						// After an even number of passes, srcKeys and srcVals are back on keysA
						// and items.
						var tmpVals = srcVals; srcVals = dstVals; dstVals = tmpVals;
					}

					// copy results back into caller's list (order descending)
					for (int i = 0; i < n; i++)
					{
						// Writes the sorted order back into the caller's list, brightest first.
						list[i] = srcVals[i];
					}
				}
			}
			finally
			{
				// Cleared on return so no point data stays in the shared pools.
				uintPool.Return(keysA, clearArray: true);
				uintPool.Return(keysB, clearArray: true);
				pointPool.Return(valsB, clearArray: true);
			}
		}
	}
}
