/*
 * Draws a histogram of its owner's data in a FreeDrawGraphicsForm and lets the user pan, zoom and
 * mark a range along the value axis (s). Each paint asks the owner for buckets about 8–10 pixels
 * wide, draws them as bars, labels the axis, and shows what percentage of counts lies left of,
 * inside and right of the marking. Mouse moves set the marking snapped to bucket edges,
 * middle-drag pans, the wheel zooms around the cursor, Space fits the data and Tab toggles a
 * logarithmic y scale. Handlers that use buckets and bs depend on values stored by the last paint.
 */
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using System.Collections.Generic;
using System;
using System.Drawing;
using Alvetro.Utils;
using static Alvetro.Utils.AdaptiveHistogram;
using NaviModel.ActionItems;
using WeifenLuo.WinFormsUI.Docking;
using static Alvetro.Utils.GraphicsWrapper;

namespace NaviModel
{
	public class AdaptiveHistogramViewNode : ENMSelectable, FreeDrawGraphicsForm.IOwner
	{
		/// <summary>
		/// The owner must implement IHistogramOwner; onPaint casts it back to fetch the histogram.
		/// </summary>
		public NMReference<ENMSelectable> owner = new NMReference<ENMSelectable>();

		// view
		double screenw_s = 1000;
		/// <summary>
		/// scenter is the s value at the form's horizontal middle. screenw_s is the visible width
		/// in s units, and s_per_x is derived from it on every paint.
		/// </summary>
		double scenter = 0;
		double s_per_x = 1;
		/// <summary>
		/// int.MinValue means no middle-drag is in progress, so the first drag event only records
		/// its position.
		/// </summary>
		int lastx = int.MinValue;

		// marking
		double marking0_s = 0;
		/// <summary>
		/// marking0_s and marking1_s are the sorted copies of markStart_s and markEnd_s; equal
		/// values mean a single point.
		/// </summary>
		double marking1_s = 0;

		double optimal_bucket_size_px = 10;

		TickedAxis saxis = new TickedAxis();
		TickedAxis taxis = new TickedAxis();
		protected FreeDrawGraphicsForm f;
		double markStart_s;
		double markEnd_s;
		/// <summary>
		/// Set by each paint together with the bucket width bs; Space reads both.
		/// </summary>
		private List<WorkBucket> buckets;
		double bs;
		bool logarithmic = false;

		public AdaptiveHistogramViewNode(IHistogramOwner histogramOwner)
		{
			owner.Target = histogramOwner as ENMSelectable;
		}

		public override void GetActions(ActionCollection ac)
		{
			base.GetActions(ac);
		}

		public override EDockForm getForm()
		{
			if (f == null)
			{
				f = new FreeDrawGraphicsForm(this, DockState.DockRight);
			}

			return f;
		}

		public void keydown(KeyEventArgs e)
		{
			// Fits the data span with 20% extra width. Example: buckets i=2..9 with bs=0.5 give s
			// 1..5, a center of 3 and a width of 4.8.
			if (e.KeyCode == Keys.Space)
			{
				// fit to view
				var s0 = buckets.First().i * bs;
				var s1 = (buckets.Last().i + 1) * bs;
				scenter = (s0 + s1) * 0.5;
				screenw_s = (s1 - s0) * 1.2;
			}

			if (e.KeyCode == Keys.Tab)
			{
				// toggle linear/logarithmic
				this.logarithmic = !this.logarithmic;
			}
			
			invalidate();
		}

		public void keydown(PreviewKeyDownEventArgs e)
		{
		}

		public void mousedown(MouseEventArgs e)
		{
		}

		public void mouseleave()
		{
		}

		public virtual void mousemove(MouseEventArgs e)
		{
			// Panning: dragging right by dx pixels lowers scenter by dx·s_per_x, so the content
			// follows the mouse.
			if (e.Button == MouseButtons.Middle)
			{
				if (this.lastx == int.MinValue)
				{
					this.lastx = e.X;
				}
				else
				{
					int dx = e.X - this.lastx;
					this.lastx = e.X;
					scenter -= dx * s_per_x;
					invalidate();
				}
			}
			else
			{
				this.lastx = int.MinValue;
			}

			var s_mouse = this.x2s(e.X);
			// Snaps to the nearest bucket edge. With bs=0.5, s=1.3 snaps to 1.5.
			var bucket_s_mouse = Math.Round(s_mouse / this.bs) * this.bs;

			// Without the left button, the start follows the cursor to give a single point;
			// holding left keeps the start fixed and stretches a range.
			if (e.Button != MouseButtons.Left)
				this.markStart_s = bucket_s_mouse;
			this.markEnd_s = bucket_s_mouse;


			this.marking0_s = Math.Min(this.markStart_s, this.markEnd_s);
			this.marking1_s = Math.Max(this.markStart_s, this.markEnd_s);

			invalidate();
		}

		public virtual void mousewheel(MouseEventArgs e)
		{
			// Each wheel step zooms by a factor of 1.1, or 1.02 with Control held. A positive
			// delta zooms in (f<1).
			var f = 1.1;
			if (KeyboardInfo.GetKeyState(Keys.ControlKey).IsPressed) f = 1.02;

			if (e.Delta > 0) f = 1 / f;
			var s1 = this.x2s(e.X);
			// Keeps the s value under the cursor at the same pixel. With scenter=0, cursor s1=10
			// and f=1/1.1, scenter becomes 0.909.
			this.scenter = (this.scenter - s1) * f + s1;
			this.screenw_s *= f;
			invalidate();
		}

		/// <summary>
		/// x2s and s2x are inverses around the form's middle. With a width of 800, s_per_x=2 and
		/// scenter=100, x=500 maps to s=300.
		/// </summary>
		double x2s(double x_px)
		{
			return (x_px - this.f.Width * 0.5) * s_per_x + scenter;
		}

		double s2x(double s)
		{
			return (s - scenter) / s_per_x + this.f.Width * 0.5;
		}


		/// <summary>
		/// The target size is fixed at 8 px, so only the first tick changes it from its initial 10
		/// and repaints.
		/// </summary>
		public override bool OnTimer(int ticks)
		{
			base.OnTimer(ticks);

			var size = 8.0;

			if (size != this.optimal_bucket_size_px)
			{
				optimal_bucket_size_px = size;
				invalidate();
			}

			return false;
		}

		public virtual void mouseup(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				ContextMenuStrip cm = new ContextMenuStrip();

				// The debug toggle appears only in test versions; its check mark reflects the
				// current shared flag.
				if (DataModel.IsTestVersion())
				{
					// toggle show info
					(cm.Items.Add("DEBUG show info", null, (sender, args) => { this.onToggleInfo(); }) as ToolStripMenuItem).Checked
						= FreeDrawGraphicsForm.showperformance;
				}

				cm.Show(Cursor.Position);
			}
		}

		void onToggleInfo()
		{
			FreeDrawGraphicsForm.showperformance = !FreeDrawGraphicsForm.showperformance;
		}
		
		internal void invalidate()
		{
			f?.Invalidate();
		}

		public void onPaint(GraphicsWrapper gw)
		{
			// Recomputed on every paint, so resizing the form keeps screenw_s and changes the zoom
			// level in pixels.
			this.s_per_x = this.screenw_s / gw.Width;
			var histo = (this.owner.Target as IHistogramOwner).getHistogram();
			GraphicsFont ff = gw.CreateFont("Roboto", 14);
			GraphicsBrush bb = gw.CreateBrush(Color.Yellow);
			var red = gw.CreateBrush(Color.Red);
			var black = gw.CreateBrush(Color.Black);
			var pen = gw.CreatePen(Color.Yellow);

			double screenh_px = 100;			// maximum bucket size

			double pixelw = gw.Width / screenh_px; // compute y resolution based on screen width

			double screenw_px = gw.Width * s_per_x; // s = px * sperpx -> screenw = width * sperpx

			// Example: with s_per_x=2, an 8 px target asks for buckets about 16 s wide. getBuckets
			// returns the actual width in bs.
			double optimal_bucket_size_s = optimal_bucket_size_px * s_per_x; // how large a bucket, in terms of screen space, corresponds to optimal_bucket_size_px pixels?

			this.buckets = histo.getBuckets(optimal_bucket_size_s, out this.bs);

			// total instances
			int ntotal = 0;
			double nbiggest = 0;
			for (int k = 0; k < this.buckets.Count; k++)
			{
				ntotal += this.buckets[k].cnt;
				if (buckets[k].cnt > nbiggest) nbiggest = buckets[k].cnt;
			}

			// Maybe log view?
			//-------------------------
			double ymax = nbiggest;
			double ymin = 0;

			// On the log scale, ymin=-1 gives a bucket with a count of 1 (log 0) a bar one unit
			// tall.
			if (logarithmic)
			{
				ymax = Math.Log10(nbiggest);
				ymin = -1;
			}

			double viewy0px = 60;
			double viewy1px = gw.Height - 60;

			// Maps pixel x = Width/2 to scenter and the bottom line to ymin. The negative t scale
			// sends ymax to viewy0px, 60 px below the top.
			var ty = new transform(gw.Width / 2, viewy1px, scenter, ymin, s_per_x, -(ymax - ymin) / (viewy1px - viewy0px));
			//-------------------------





			double s0 = this.buckets.Count > 0 ? this.buckets.First().i * this.bs : 0;
			double s1 = this.buckets.Count > 0 ? (this.buckets.Last().i + 1) * this.bs : 0;

			// print view box
			int dx0 = (int)this.s2x(s0);
			int dx1 = (int)this.s2x(s1);

			dx0 = Geometry.Clamp(dx0, 0, (int)gw.Width);
			dx1 = Geometry.Clamp(dx1, 0, (int)gw.Width);


			var r = new ERectangle(dx0, viewy0px, dx1 - dx0, (viewy1px - viewy0px));



			// px positions for markings
			int mx0 = (int)this.s2x(this.marking0_s);
			int mx1 = (int)this.s2x(this.marking1_s);

			// A range is shaded over the full height, before the bars are drawn on top.
			if (this.marking0_s != this.marking1_s)
			{
				// print shade in marking area
				gw.FillRectangle(
					bb,
					mx0,
					0,
					mx1 - mx0, gw.Height
				);
			}

			for (int k = 0; k < this.buckets.Count; k++)
			{
				// print bucket
				var bucket = this.buckets[k];
				double bucket_s0 = bucket.i * this.bs;
				double bucket_s1 = (bucket.i + 1) * this.bs;

				double cnt = bucket.cnt;
				if (logarithmic)
				{
					cnt = Math.Log10(bucket.cnt);
				}


				int dy0 = (int)ty.t2y(cnt);
				int dy1 = (int)ty.t2y(ymin);

				int dx0k = (int)ty.s2x(bucket_s0);
				int dx1k = (int)ty.s2x(bucket_s1);
				// Every bucket is drawn at least 1 px wide so narrow buckets stay visible.
				if (dx1k == dx0k)
					dx1k = dx0k + 1;


				// there is a problem/precision that makes it scurrilous to draw the rectangle
				// otherwise.
				var q = new ERectangle(dx0k, dy0, dx1k - dx0k, dy1 - dy0);
				// Drawing black first and then red deflated by 1 px leaves a black outline around
				// each bar.
				gw.FillRectangle(
				black,
				q);

				gw.FillRectangle(red, q.deflate(1, 1));
			}



			gw.CreatePen(
			Color.Yellow);

			// print x axis

			saxis.Setup(scenter, screenw_px, screenw_px / pixelw);

			// The tick labels use as many decimals as the axis chose for its spacing.
			string sfmt = "F" + saxis.m_nNumDecimals;
			foreach (double x_s in saxis.m_vTicks)
			{
				int x = (int)ty.s2x(x_s);

				gw.DrawStringCentered(x_s.ToString(sfmt), ff, bb, new EVector2D(x, gw.Height - 20));
			}

			if(logarithmic)
			{
				taxis.Setup((0 + ymax + ymin) * 0.5, ymax - ymin, 1);
			}
			else
			{
				taxis.Setup(0.5*(ymin+ymax), ymax-ymin, (ymax-ymin)/20);
			}


			var cursor = this.f.PointToClient(Cursor.Position);
			this.x2s(cursor.X);

			// print marking indicator(s)
			if (this.marking0_s == this.marking1_s)
			{
				// A single-point marking is drawn as a 2 px wide yellow line.
				gw.DrawLine(pen, mx0, 0, mx0, gw.Height);
				gw.DrawLine(pen, mx0 - 1, 0, mx0 - 1, gw.Height);
			}

			// stats for that part
			long le0 = 0;
			long le1 = 0;
			long le2 = 0;

			// Each bucket is placed by its midpoint: below marking0_s, above marking1_s, or
			// inside, with both ends included. Example: bs=2 and i=3 give a midpoint of 7, which
			// is inside a marking of 6..10.
			foreach (var b in this.buckets)
			{
				double s01 = b.i * this.bs;
				double s11 = (b.i + 1) * this.bs;

				double s = (s01 + s11) * 0.5;

				if (s < marking0_s)
				{
					le0 += b.cnt;
				}
				else if (s > marking1_s)
				{
					le1 += b.cnt;
				}
				else
				{
					le2 += b.cnt;
				}
			}

			// These are shares of all counts, so the three rounded values add up to about 100.
			double e0 = 100.0 * le0 / (le0 + le1 + le2);
			double e1 = 100.0 * le1 / (le0 + le1 + le2);
			double e2 = 100.0 * le2 / (le0 + le1 + le2);

			var snappedx = (mx0);
			var snappedx2 = (mx1);


			gw.DrawString(System.Math.Round(e0).ToString() + "%", ff, bb, snappedx, 0, 2);
			gw.DrawString(System.Math.Round(e1).ToString() + "%", ff, bb, snappedx2, 0);

			// The inside percentage is drawn only when the marking is more than 50 px wide, in
			// black over the yellow shade.
			if (snappedx2 - snappedx > 50)
			{
				gw.DrawString(System.Math.Round(e2).ToString() + "%", ff, black, (snappedx + snappedx2) * 0.5, 0, 1);
			}

			if (this.marking0_s == this.marking1_s)
			{
				// A single point gets one label box centered on the line, 37 px below the top.
				var s = this.marking0_s.ToString();
				var sz = gw.MeasureStringBetter(s, ff);
				var b = new ERectangle(mx0, 0, 0, 0);
				b = b.inflate(sz.w * 0.5, 7);

				b = b.inflate(6, 4);
				b = b.offset(0, 37);
				gw.FillRectangleRounded(bb, b, 3);
				gw.DrawStringCentered(s, ff, black, b);
			}
			else
			{
				drawLabel(this.marking0_s, -1, ff, mx0, bb, black, gw);
				drawLabel(this.marking1_s, +1, ff, mx1, bb, black, gw);
			}
		}

		/// <summary>
		/// dir -1 puts the label left of the line and +1 to the right. The box half-width is w/2+6
		/// with its center offset w/2+10, leaving a 4 px gap from the line; it spans y 26..48.
		/// </summary>
		private static void drawLabel(double marking_s, int dir, GraphicsFont ff, int snappedx, GraphicsBrush bb, GraphicsBrush black, GraphicsWrapper gw)
		{
			var s = marking_s.ToString();
			var sz = gw.MeasureStringBetter(s, ff);
			var b = new ERectangle(snappedx, 0, 0, 0);

			b = b.inflate(6, 4);
			b = b.offset(dir * (sz.w * 0.5 + 10), 37);
			b = b.inflate(sz.w * 0.5, 7);

			gw.FillRectangleRounded(bb, b, 3);
			gw.DrawStringCentered(s, ff, black, b);
		}
	}
}
