namespace NaviModel
{
	public class HoughTestForm : System.Windows.Forms.Form , DataModel.TimerTarget
	{
		private System.ComponentModel.IContainer components;

		private System.Collections.Generic.List<ImageEntry> images=new System.Collections.Generic.List<ImageEntry>();


		private class hough_edge
		{
			public double angle;
			public double distfrac;
		}

		private class Processed
		{
			public Alvetro.Utils.EdgeDetector.Pixels hmap;
			public System.Drawing.Bitmap houghbm;
		}
		private class ImageEntry
		{
			public System.Drawing.Bitmap inputImage;
			public System.Drawing.Bitmap inputImageThumb;
			public Alvetro.Utils.EdgeDetector.Pixels imap;
			public Processed p;
			public System.Drawing.Rectangle rect_px;
			public System.Collections.Generic.List<hough_edge> edges;
			public hough_edge currentEdge;

		}
		private DetectSettings ds = new DetectSettings(); 
		public HoughTestForm ()
		{
			InitializeComponent();
			SetStyle (
			System.Windows.Forms.ControlStyles.UserPaint |
			System.Windows.Forms.ControlStyles.Opaque |
			System.Windows.Forms.ControlStyles.ResizeRedraw |
			System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
			System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
			AllowDrop = true;
			DragEnter += OnDragEnter;
			DragDrop += OnDragDrop;
			new SelroNor.AutoForm (ds, "Detect Settings") {Location = new System.Drawing.Point (0, 0)}.Show (this);
			GlobalSingleton.DataModel.addTimerTarget (this);

		}
		public void onTick ()
		{
			var dc = Alvetro.Common.Utils.DirtyCheck.begin (this, "drawsettings");
			dc.add (ds.smoothStrength);
			dc.add (ds.useMagnitude);
			dc.add (ds.header_px);
			dc.add (ds.footer_px);
			dc.add (ds.sideMargin_px);
			dc.add (ds.clipImageEdges);
			dc.add (ds.pipeClip);
			if (dc.isDirty ())
			{
				for (int x = 0; x < images.Count; x++)
				{
					startUpdate (images[x]);
				}
			}

		}
		private void startUpdate (ImageEntry ie)
		{
			var th = new System.Threading.Thread (() => { wupdate (ie); });
			th.Start ();
		}
		private void wupdate (ImageEntry ie)
		{
			var p = new Processed ();
			Alvetro.Utils.EdgeDetector.Pixels x1 = Alvetro.Utils.EdgeDetector.smooth(ie.imap, ds.smoothStrength);
			p.hmap = Alvetro.Utils.EdgeDetector.calculateHoughMap(x1, ds.useMagnitude, ds.clipImageEdges ? ds.header_px : 0, ds.clipImageEdges ? ds.footer_px : 0, ds.clipImageEdges ? ds.sideMargin_px : 0, ds.pipeClip);
			p.houghbm = p.hmap.getBitmap_histogram ();
			ie.p = p;
			GlobalSingleton.invoke (() => { updateEnd (); });
		}
		private void updateEnd ()
		{
			Invalidate ();
		}
		private void OnDragEnter (object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent (System.Windows.Forms.DataFormats.FileDrop))
			{
				e.Effect = System.Windows.Forms.DragDropEffects.Copy;
			}
		}
		private delegate void doDrop_delegate (string[] vFiles);
		private void OnDragDrop (object sender, System.Windows.Forms.DragEventArgs e)
		{

			if (e.Data.GetDataPresent (System.Windows.Forms.DataFormats.FileDrop))
			{
				string[] vDropURIArray = (string[])e.Data.GetData (System.Windows.Forms.DataFormats.FileDrop);
				BeginInvoke (new doDrop_delegate (doDrop), new object[] { vDropURIArray });
			}
		}
		private void doDrop (string[]vFiles)
		{
			var ie = createImageEntry (vFiles[0]);
			images.Add (ie);
			Invalidate ();
		}
		private ImageEntry createImageEntry (string fn)
		{
			var ie = new ImageEntry ();
			ie.inputImage = new System.Drawing.Bitmap (fn);
			ie.imap = Alvetro.Utils.EdgeDetector.getIntensityMap (ie.inputImage, 0, 0, 0);
			int rh = ie.inputImage.Height * 360 / ie.inputImage.Height;
			int rw = ie.inputImage.Width * 360 / ie.inputImage.Height;
			ie.inputImageThumb = (System.Drawing.Bitmap)Alvetro.Utils.EUtil.resizeImage (ie.inputImage, rw, rh);
			startUpdate (ie);
			return ie;

		}

		protected override void OnPaint (System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			e.Graphics.FillRectangle (System.Drawing.Brushes.DarkGray, 0, 0, ClientSize.Width, ClientSize.Height);
			int xx = 10;
			int yy = 0;
			for(int x=0;x<images.Count;x++)
			{
				yy+=10;
				drawEntry(images[x],e.Graphics, xx,yy);
				yy += images[x].rect_px.Height;
			}
		}
		private void drawEntry (ImageEntry ie, System.Drawing.Graphics g, int xx, int yy)
		{
			if (ie == null) return;
				var p = ie.p;
			g.ResetTransform ();
			g.TranslateTransform (xx, yy);
			if (ie.inputImageThumb != null)
			{
				var m1 = g.Transform;
				g.TranslateTransform (360, 0);
				g.DrawImage (ie.inputImageThumb, 0, 0);
				if (ds.clipImageEdges)
				{
					var wx = ie.inputImage.Width * 360 / ie.imap.h;
					var ch = ds.header_px * 360 / ie.imap.h;
					var cf = ds.footer_px * 360 / ie.imap.h;
					var cs = ds.sideMargin_px * 360 / ie.imap.h;
					g.FillRectangle (new System.Drawing.SolidBrush (System.Drawing.Color.FromArgb (30,255,0,0)), 0, 0, wx, ch);
					g.FillRectangle (new System.Drawing.SolidBrush (System.Drawing.Color.FromArgb (30,255,0,0)), 0, 360-cf, wx, cf);
					g.FillRectangle (new System.Drawing.SolidBrush (System.Drawing.Color.FromArgb (30,255,0,0)), 0, 0, cs, 360);
					g.FillRectangle (new System.Drawing.SolidBrush (System.Drawing.Color.FromArgb (30,255,0,0)), ie.inputImageThumb.Width - cs, 0, cs, 360);
				}
				g.Transform = m1;
			}
			if (p == null) return;

			if (p.houghbm != null)
			{
				g.DrawImage (p.houghbm, 0, 0);
				int xh = p.houghbm.Width / 2;
				int yh = p.houghbm.Height / 2;
				g.DrawLine (System.Drawing.Pens.Yellow, 0, yh, p.houghbm.Width, yh);
				g.DrawLine (System.Drawing.Pens.Yellow, xh, 0, xh, p.houghbm.Height);
			}
			ie.rect_px = new System.Drawing.Rectangle (xx, yy, p.houghbm.Width + ie.inputImageThumb.Width, 360);

			if (ie.edges != null)
			{
				for (int x = 0; x < ie.edges.Count; x++)
				{
					var pp = getHoughPosition_px (ie.edges[x]);
					double u = 0.5;
					g.FillEllipse (System.Drawing.Brushes.Red, (float)(pp.x - u), (float)(pp.y - u), (float)(u * 2), (float)(u * 2));

				}
			}
			if (ie.currentEdge != null)
			{
				var df = ie.currentEdge.distfrac;
				var angle = ie.currentEdge.angle;
				g.DrawString ("angle=" + angle + "\ndist=" + df, Font, System.Drawing.Brushes.Red, 0, 0);
				var pp = getHoughPosition_px (ie.currentEdge);
				double u = 10;
				g.DrawLine (System.Drawing.Pens.Red, (float)(pp.x - u), (float)(pp.y), (float)(pp.x + u), (float)(pp.y));
				g.DrawLine (System.Drawing.Pens.Red, (float)(pp.x), (float)(pp.y-u), (float)(pp.x), (float)(pp.y + u));

				Alvetro.Common.MGeometry.EVector2D center = new Alvetro.Common.MGeometry.EVector2D(360+ ie.inputImageThumb.Width*0.5,ie.inputImageThumb.Height*0.5);
				var w1 = ie.inputImageThumb.Width;
				var h1 = ie.inputImageThumb.Height;
				var diag = System.Math.Sqrt (w1 * w1 + h1 * h1) * 0.5 * df;
				var ev = new Alvetro.Common.MGeometry.EVector2D (1, 0);
				ev.rotateDEG (angle);
				var pos = center + ev * diag;
				ev = ev.hat ();
				var lp0 = pos - ev * ie.inputImageThumb.Width * 0.5;
				var lp1 = pos + ev * ie.inputImageThumb.Width * 0.5;
				if (lp0 != null && lp1 != null)
				{
					g.DrawLine (System.Drawing.Pens.Red, (float)lp0.x, (float)lp0.y, (float)lp1.x, (float)lp1.y);
					var du = (lp1 - lp0).hatcw ().normalize () * 10;
					for (int x = 0; x < 30; x++)
					{
						var ph = (lp1 - lp0) * (x / (30.0-1)) + lp0;
						var ph2 = ph + du;
						g.DrawLine (System.Drawing.Pens.Red, (float)ph.x, (float)ph.y, (float)ph2.x, (float)ph2.y);
					}
				}
				{
					int kx = (int)(360 + ie.inputImageThumb.Width / 2 - diag);
					int ky = (int)(ie.inputImageThumb.Height / 2 - diag);
					int kw = (int)((diag * 2 ));
					g.DrawEllipse (System.Drawing.Pens.Red, kx, ky, kw, kw);
				}
			}
		}
		private static Alvetro.Common.MGeometry.EVector2D getHoughPosition_px (hough_edge he)
		{
			var x = (he.angle);
			var y = (he.distfrac) * 180 + 180;
			return new Alvetro.Common.MGeometry.EVector2D (x, y);
		}
		protected override void OnMouseMove (System.Windows.Forms.MouseEventArgs e)
		{
			for (int x = 0; x < images.Count; x++)
			{
				onMouseMove (images[x], e);
			}
			Invalidate ();
		}

		private static void onMouseMove (ImageEntry ie, System.Windows.Forms.MouseEventArgs e)
		{
			if (ie == null) return;
			if(ie.p==null)return;
			var p = ie.p;

			var x = e.X - ie.rect_px.Left;
			var y = e.Y - ie.rect_px.Top;
			ie.edges = null;
			ie.currentEdge = null;
			if (x < 0) return;
			if (y < 0) return;

			if (x >= ie.rect_px.Width) return;
			if (y >= ie.rect_px.Height) return;
			var w1 = ie.inputImageThumb.Width;
			var h1 = ie.inputImageThumb.Height;
			var diag = System.Math.Sqrt (w1 * w1 + h1 * h1) * 0.5;

			if(x<360)
			{
				var angle = x;
				var distfrac = 2.0*((y - p.houghbm.Height * 0.5) / p.houghbm.Height);
				var he = new hough_edge ();
				he.angle = angle;
				he.distfrac = distfrac;
				ie.currentEdge = he;
				return;
			}
			Alvetro.Common.MGeometry.EVector2D center = new Alvetro.Common.MGeometry.EVector2D (360 + ie.inputImageThumb.Width * 0.5, ie.inputImageThumb.Height * 0.5);
			var mpos = new Alvetro.Common.MGeometry.EVector2D (x,y);
			var mdelta = mpos - center;
			int hr = 3;
			int bestr = 0;
			double bestfx = 0;
			double bestfy = 0;
			ie.edges = new System.Collections.Generic.List<hough_edge> ();
			for (int r = 0; r <= 359; r++)
			{
				var ev = new Alvetro.Common.MGeometry.EVector2D (1, 0);
				ev.rotateDEG (r);
				var dist = ev.dot (mdelta);
				var he = new hough_edge ();
				he.angle = r;
				he.distfrac = dist / diag;
				ie.edges.Add (he);

				var pp = getHoughPosition_px (he);
				var imt = (int)System.Math.Round (pp.x);
				var hmt = (int)System.Math.Round (pp.y);
				for (int yy = hmt - hr; yy <= hmt + hr; yy++)
				{
					for (int xx = imt - hr; xx <= imt + hr; xx++)
					{
						var pxv = ie.p.hmap.getPixel (xx, yy);
						if (pxv > bestr)
						{
							bestr = pxv;
							bestfx = xx;
							bestfy = yy;
						}
					}
				}
			}
			var he1 = new hough_edge ();
			he1.angle = (int)bestfx;
			he1.distfrac = (bestfy-180) / 180;
			ie.currentEdge = he1;
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}
		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container ();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "HoughTestForm";
		}
		private class DetectSettings : SelroNor.AutoForm.Host
		{
			public int smoothStrength;
			public bool useMagnitude;
			public int header_px=100;
			public int footer_px=80;
			public int sideMargin_px=20;
			public bool pipeClip;
			public bool clipImageEdges;
			public void ExposeGui (SelroNor.AutoControl.Handler v)
		   {
				v.Int ("Smooth strength", ref smoothStrength);
				v.Check ("Use magnitude", ref useMagnitude);
				v.Check ("Pipe clip", ref pipeClip);
				v.Check ("Clip edges", ref clipImageEdges);
				v.Int ("Header height", ref header_px, "px", 1, null, clipImageEdges);
				v.Int ("Footer height", ref footer_px, "px", 1, null, clipImageEdges);
				v.Int ("Side margin", ref sideMargin_px, "px", 1, null, clipImageEdges);
			}
		}
	}
}
