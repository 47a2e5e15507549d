using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.Segy;
using SelroNor;

namespace NaviModel
{
	/// <summary>
	/// Shows the traces of a SEG-Y file or line as an image, one column per trace and one row per
	/// sample, in the SegyView's palette, with the areas of the SEG-Y filter drawn over it (red for
	/// top areas, blue for bottom areas). It also runs the SegYManager's filter on a file's traces.
	/// </summary>
	public class SegyForm : EDockForm
	{
		/// <summary>One trace handed to the filters: its index in the file, samples and header.</summary>
		public class TraceEntry
		{
			public int index;
			public float[] data;
			public SegY.TraceHeader header;
		}

		/// <summary>A box whose Height is its vertical extent.</summary>
		public class AreaBoundingBox : EBoundingBox
		{
			public double Height => dz;
		}

		/// <summary>The cells of a high intensity area gathered in 3D around a marker (metres).</summary>
		public class SegYArea3D
		{
			public double maxIntensity;
			public int count;
			public List<double> intensity = new List<double>();
			public int InLineNumber;
			public int CrossLineNumber;
			public EVector3D CenterPosistion;
			public string LineName;
			public AreaBoundingBox bb = new AreaBoundingBox();
		}

		private readonly SegyView view;
		private SegY segy;
		private SegY.LoaderData loader = new SegY.LoaderData(true);
		private int[] shownIndices;
		private NMSegYSinglePointSourceFilter filterOverlay;
		private bool mappingDone;
		private Bitmap image;
		private bool loadedImage;
		private readonly DoubleBufferedPanel canvas = new DoubleBufferedPanel();
		private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

		private class DoubleBufferedPanel : Panel
		{
			public DoubleBufferedPanel()
			{
				DoubleBuffered = true;
			}
		}

		public SegyForm(SegyView view)
		{
			this.view = view;
			Text = "SEG-Y";
			canvas.Dock = DockStyle.Fill;
			canvas.BackColor = Color.Black;
			canvas.Paint += onCanvasPaint;
			canvas.Resize += (s, e) => canvas.Invalidate();
			Controls.Add(canvas);
			timer.Interval = 500;
			timer.Tick += (s, e) => onTimer();
			// A form made only to run a calculation (no view) shows nothing.
			if (view != null)
				timer.Start();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			timer.Stop();
			loader.stop();
			base.OnFormClosed(e);
		}

		public SegY.LoaderData getLoader()
		{
			return loader;
		}

		/// <summary>Starts loading the traces of the file (a line: its own traces) for display.</summary>
		public void setSegy(NMSegYFile file)
		{
			loader.stop();
			loader = new SegY.LoaderData(false);
			shownIndices = (file as NMSegYLine)?.getTraceIndexs();
			filterOverlay = null;
			loadedImage = false;
			segy = SegY.startReadingTraces(file.FilePath, loader, shownIndices);
			if (segy.traces == null)
				loader.done = true;
		}

		/// <summary>Draws the stored areas of the filter, width traces by height samples, over the traces.</summary>
		public void setupFilterResults(NMSegYFilters filters, int width, int height)
		{
			filterOverlay = new NMSegYSinglePointSourceFilter(filters, width, height);
			mappingDone = false;
			loadedImage = false;
		}

		private int[] columns()
		{
			if (shownIndices != null && shownIndices.Length > 2)
				return shownIndices;
			return Enumerable.Range(0, segy?.traces?.Length ?? 0).ToArray();
		}

		private void onTimer()
		{
			if (segy?.traces == null || (loadedImage && loader.done))
				return;
			// The image is rebuilt while traces come in and once more when the loader is done.
			loadedImage = loader.done;
			buildImage();
			canvas.Invalidate();
		}

		private int[] paletteColors()
		{
			var colors = view == null ? null : GlobalSingleton.DataModel.getPalette(view.paletteName)?.m_Palette?.GetOrgColors();
			if (colors != null && colors.Length > 1)
				return colors;
			return Enumerable.Range(0, 256).Select(i => Color.FromArgb(i, i, i).ToArgb()).ToArray();
		}

		private void buildImage()
		{
			int[] cols = columns();
			int h = segy.maxSamples;
			if (cols.Length == 0 || h <= 0)
				return;
			var traces = cols.Select(i => i >= 0 && i < segy.traces.Length ? segy.traces[i] : null).ToArray();
			double max = 0;
			foreach (var t in traces.Where(t => t != null))
				foreach (var v in t.data)
					max = Math.Max(max, Math.Abs(v));
			if (filterOverlay != null && !mappingDone && loader.done)
			{
				filterOverlay.setFilterMappingValues(traces, cols.Select(i => new TraceEntry { index = i }).ToArray());
				mappingDone = true;
			}
			int[] palette = paletteColors();
			var bmp = new Bitmap(cols.Length, h);
			for (int x = 0; x < cols.Length; x++)
			{
				for (int y = 0; y < h; y++)
				{
					double v = traces[x] != null && y < traces[x].data.Length && max > 0 ? traces[x].data[y] / max : 0;
					Color c = Color.FromArgb(palette[(int)Math.Round((v + 1) / 2 * (palette.Length - 1))]);
					if (mappingDone)
					{
						double f = filterOverlay.getFilterValueForPixel(x, y);
						if (f > 0)
							c = Color.Red;
						else if (f < 0)
							c = Color.Blue;
					}
					bmp.SetPixel(x, y, c);
				}
			}
			image?.Dispose();
			image = bmp;
		}

		private void onCanvasPaint(object sender, PaintEventArgs e)
		{
			if (image == null)
				return;
			e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			e.Graphics.DrawImage(image, canvas.ClientRectangle);
			if (view != null)
			{
				double l, r, t, b;
				view.getKpRange(image.Height, out l, out r, out t, out b);
				using (var brush = new SolidBrush(Color.Yellow))
				{
					e.Graphics.DrawString(EUtil.Format(l), Font, brush, 2, canvas.Height - Font.Height - 2);
					var rs = EUtil.Format(r);
					e.Graphics.DrawString(rs, Font, brush, canvas.Width - e.Graphics.MeasureString(rs, Font).Width - 2, canvas.Height - Font.Height - 2);
					e.Graphics.DrawString(EUtil.Format(t), Font, brush, 2, 2);
				}
			}
		}

		/// <summary>Reads the traces at the file indices (all when null or fewer than three) and waits for them.</summary>
		private static SegY readTraces(string path, int[] indices, progressCallback cb)
		{
			var ld = new SegY.LoaderData(false);
			SegY s = SegY.startReadingTraces(path, ld, indices);
			if (s.traces == null)
				return null;
			while (!ld.done)
			{
				cb?.Invoke(ld.progress, "Reading traces");
				Thread.Sleep(50);
			}
			return s;
		}

		/// <summary>
		/// Runs the project's SEG-Y filter on the traces at the file indices and stores the areas
		/// found (NMSegYFilters.LoadResult). Horizontal: every sample is filtered as a slice over the
		/// inline/crossline grid, stored under the sample number and the summed trace positions.
		/// </summary>
		public void runCalculation(NMSegYFile file, int[] traceIndices, bool horizontal = false, progressCallback cb = null)
		{
			SegY s = readTraces(file.FilePath, traceIndices, cb);
			if (s == null)
				return;
			NMSegYFilters filters = GlobalSingleton.DataModel.GetManager<SegYManager>(true).SinglePointsourceFinder;
			int[] indices = traceIndices != null && traceIndices.Length > 2 ? traceIndices : Enumerable.Range(0, s.traces.Length).ToArray();
			var entries = indices.Select(i => i >= 0 && i < s.traces.Length && s.traces[i] != null ? new TraceEntry { index = i, data = s.traces[i].data, header = s.traces[i].header } : null).ToArray();
			if (!horizontal)
			{
				var engine = filters.method == NMSegYFilters.SegyFilterCalculationMethods.ParabulaFilter ? new NaviModel.EC3D.SegyFilterOpenCLEngine() : null;
				new NMSegYSinglePointSourceFilter(filters, engine, entries, cb ?? ((f, t) => { }));
				return;
			}
			var valid = entries.Where(e => e != null).ToList();
			if (valid.Count == 0)
				return;
			EVector3D center = new EVector3D();
			foreach (var th in file.TraceHeaders.Where(th => th != null))
				center += th.pos_m;
			int in0 = valid.Min(e => e.header.in_line_number);
			int cross0 = valid.Min(e => e.header.cross_line_number);
			int w = valid.Max(e => e.header.in_line_number) - in0 + 1;
			int h = valid.Max(e => e.header.cross_line_number) - cross0 + 1;
			int samples = valid.Max(e => e.data.Length);
			for (int i = 0; i < samples; i++)
			{
				var slice = new double[w, h];
				foreach (var e in valid)
					if (i < e.data.Length)
						slice[e.header.in_line_number - in0, e.header.cross_line_number - cross0] = e.data[i];
				filters.applyPointSourceFilterHorizontal(slice, center, null);
				filters.StoreResult(i, center);
				cb?.Invoke((double)i / samples, "Calculating horizontal areas");
			}
		}

		/// <summary>
		/// Gathers the cells of the area a marker stands for from the traces at the file indices:
		/// cells of the marker's polarity at or above the target filter's intensity threshold, within
		/// the marker area's vertical extent (plus one sample) around the marker depth. Null when there
		/// are none. The cells can be kept as a point cloud.
		/// </summary>
		public SegYArea3D runFindAreaAroundPoint(NMSegYFile file, int[] indices, NMSegYFilters.SegyFilterTopPoint point, bool savePointCloud, progressCallback cb)
		{
			if (indices.Length == 0)
				return null;
			SegY s = readTraces(file.FilePath, indices, cb);
			if (s == null)
				return null;
			var traces = indices.Where(i => i >= 0 && i < s.traces.Length && s.traces[i] != null).Select(i => s.traces[i]).ToList();
			double max = 0;
			foreach (var t in traces)
				foreach (var v in t.data)
					max = Math.Max(max, Math.Abs(v));
			if (max == 0)
				return null;
			double threshold = GlobalSingleton.DataModel.GetManager<SegYManager>(true).TargerFilter.intensityThreshold;
			int sign = point.MaxIntensity < 0 ? -1 : 1;
			int centerSample = (int)Math.Round(point.position_m.z / file.sampleDepth_m);
			int half = (point.maxY - point.minY) / 2 + 1;
			var area = new SegYArea3D { InLineNumber = point.inlineNumber, CrossLineNumber = point.crosslineNumber, LineName = point.lineName };
			var positions = new List<EVector3D>();
			foreach (var t in traces)
			{
				for (int y = Math.Max(0, centerSample - half); y <= centerSample + half && y < t.data.Length; y++)
				{
					double v = t.data[y] / max;
					if (sign * v < threshold)
						continue;
					var p = new EVector3D(t.header.pos_m.x, t.header.pos_m.y, y * file.sampleDepth_m);
					positions.Add(p);
					area.intensity.Add(v);
					area.bb.Add(p);
				}
			}
			area.count = positions.Count;
			if (area.count == 0)
				return null;
			area.maxIntensity = sign > 0 ? area.intensity.Max() : area.intensity.Min();
			area.CenterPosistion = new EVector3D(positions.Average(p => p.x), positions.Average(p => p.y), positions.Average(p => p.z));
			if (savePointCloud)
				file.addPointCloud(positions, "SEG-Y area " + point.lineName, area.intensity);
			return area;
		}
	}
}
