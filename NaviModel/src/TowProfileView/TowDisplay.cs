/*
 * Draws a side profile along the current runline, with KP across and depth downward: the water
 * column, the seafloor, the chosen objects as dots, an optional slope surface, a grid and optional
 * debug overlays. OnTimer watches the runline, surface, zoom strategy, units, slope limit and
 * objects for changes, rebuilds the seafloor and slope samples, and requests repaints. On each
 * paint, the chosen zoom strategy supplies a data box unless a recent wheel zoom is being held.
 * The box is fitted to the panel and handed to the ViewTransformer, which maps KP and depth to
 * pixels. The chosen objects and zoom strategy are saved with the view.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.Runline;
using static NaviModel.SFAltimeter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.TowProfileView {
	public class TowDisplay : ENMSelectable, FreeDrawGraphicsForm.IOwner, ViewTransformer.Owner {



		FreeDrawGraphicsForm f;
		private ViewTransformer vd;
		/// <summary>
		/// Counts timer ticks before strategy zoom resumes. The wheel sets it to 500, so a manual
		/// zoom is kept until OnTimer counts it down to 0. It is cleared at once when the zoom
		/// strategy changes.
		/// </summary>
		private int waitzoomcnt;
		/// <summary>
		/// Seafloor samples, with x as KP and y as a scaled DTM depth. Every reader multiplies y by
		/// 0.01 before comparing it with object depths. The array is rebuilt in OnTimer.
		/// </summary>
		private EVector2D[] seafloor;
		private ZoomStrategy zoom;
		private bool shouldDrawDataBox;
		private bool shouldDrawDiagonals;
		private bool shouldDrawSlopeSurface;
		/// <summary>
		/// Slope-softened copy of the seafloor, already in KP and depth units so it is drawn
		/// without scaling. It is null when there is no seafloor.
		/// </summary>
		private List<EVector2D> slopedSurface;
		/// <summary>
		/// Slope limit handed to the softening step; 0.1 means 1:10.
		/// </summary>
		private double maxslope = 0.1;
		private SurfaceBridge surface = new SurfaceBridge();
		/// <summary>
		/// Last box computed by onZoom, including the border padding, in KP and depth.
		/// </summary>
		private databox viewbox;
		/// <summary>
		/// The constructor starts with the entry at index 0, which is Auto.
		/// </summary>
		ZoomStrategy[] zoomstrategies = new ZoomStrategy[] { new AutoStrategy(), new FixedStrategy(), new RunlineStrategy() };
		/// <summary>
		/// Boxes recorded during onZoom: strategy intermediates, then the raw and fitted box. They
		/// are drawn as coloured outlines when shouldDrawDataBox is set.
		/// </summary>
		private List<databox> zoomboxes = new List<databox>();
		private List<NMReference<E3DLink>> objects = new List<NMReference<E3DLink>>();

		public TowDisplay() {
			vd = new ViewTransformer(this);
			this.zoom = zoomstrategies[0];
		}


		public override EDockForm getForm() {
			if (f == null) {
				f = new FreeDrawGraphicsForm(this, DockState.DockBottom);
			}
			return f;
		}

		public static void s_onTowDisplay() {
			GlobalSingleton.DataModel.GetViews().AddChild(new TowDisplay());
		}

		public void onPaint(GraphicsWrapper gw) {
			if (drawProblem(gw)) {
				return;
			}

			// A nonzero counter means a wheel zoom is being held, so the strategy box is not
			// recomputed.
			if (waitzoomcnt == 0) {
				this.onZoom((int)gw.Width, (int)gw.Height);
			}
			// Must follow onZoom, because init derives the per-pixel scales from the centre and
			// span that onZoom has just set.
			vd.init((int)gw.Width, (int)gw.Height);
			this.drawWaterColumn(gw);
			this.drawSeafloor(gw);
			this.drawObjects(gw);
			if (shouldDrawSlopeSurface) {
				drawSlopeSurface(gw);
			}
			this.drawgrid(gw);
			if (shouldDrawDataBox) {
				this.drawDatabox(gw);
			}

			if (shouldDrawDiagonals) {
				this.drawMegaDiagonalCross(gw);
			}
		}

		/// <summary>
		/// Draws four yellow crosses, one across each quarter of the panel width.
		/// </summary>
		private void drawMegaDiagonalCross(GraphicsWrapper gw) {
			var p = gw.CreatePen(Color.Yellow);
			double w = gw.Width / 4d;
			for (int i = 0; i < 4; i++) {
				double x0 = gw.Width * i / 4d;
				gw.DrawLine(p, x0, 0, x0 + w, gw.Height);
				gw.DrawLine(p, x0 + w, 0, x0, gw.Height);
			}
		}

		/// <summary>
		/// Returns true when a red banner replaces the profile. The runline check comes second, so
		/// "NO RUNLINE" wins when both checks fail.
		/// </summary>
		private bool drawProblem(GraphicsWrapper gw) {

			string t = null;

			if (getObjects().Any() == false) {
				t = "NO OBJECTS SELECTED";
			}
			if (getRunline() == null) {
				t = "NO RUNLINE";
			}
			if (t != null) {
				var f = gw.CreateFont("Roboto", 20);
				var m = gw.getFontMetrics(f);
				var d = gw.MeasureStringBetter(t, f);
				double x = (int)(gw.Width * 0.5);
				double y = (int)(gw.Height * 0.5);
				var r = new ERectangle(x, y, 0, 0);
				// The banner is padded by half the text width and half the cap height around the
				// centre, plus 10 px on each side.
				r = r.inflate(d.w * 0.5, m.caph * 0.5);
				r = r.inflate(10, 10);
				gw.FillRectangle(gw.CreateBrush(Color.Red), r);
				gw.DrawStringCentered(t, f, gw.CreateBrush(Color.White), new EVector2D(x, y));

				return true;
			}

			return false;
		}

		private void drawDatabox(GraphicsWrapper gw) {
			var p = gw.CreatePen(Color.White);
			p.Width = 2;
			for (int i = 0; i < zoomboxes.Count; i++) {
				// The outline colour comes from the low three bits of i+1: box 0 gives 1 (blue),
				// box 1 gives 2 (green), box 2 gives 3 (cyan). Channels that are off use 50.
				int r = ((i + 1) & 4) == 0 ? 50 : 255;
				int g = ((i + 1) & 2) == 0 ? 50 : 255;
				int b = ((i + 1) & 1) == 0 ? 50 : 255;

				var box = zoomboxes[i];
				double x0 = vd.i2x(box.xmin);
				double x1 = vd.i2x(box.xmax);
				double y0 = vd.j2y(box.ymin);
				double y1 = vd.j2y(box.ymax);
				p.Color = Color.FromArgb(255, r, g, b);
				gw.DrawRectangle(p, x0, y0, x1 - x0, y1 - y0);
			}
		}

		private void drawObjects(GraphicsWrapper gw) {
			var r = getRunline();
			if (r == null) {
				return;
			}
			var w = gw.CreateBrush(Color.FromArgb(0xff, 0xff, 00, 0xff));

			foreach (var o in getObjects()) {
				var pos = o.Position;
				// Each object is placed by its position projected to a KP on the runline, and by
				// its own Z as depth.
				double kp = r.PositionToKp(pos);
				double z = pos.Z;
				double x = vd.i2x(kp);
				double y = vd.j2y(z);
				w.Color = o.WPColor;
				gw.FillCircle(w, new ERectangle(x, y, 0, 0).inflate(4.0));
			}
		}

		/// <summary>
		/// Yields only references whose target is set. It is lazy, so each call walks the list
		/// again.
		/// </summary>
		public IEnumerable<E3DLink> getObjects() {
			foreach (var o in objects) {
				if (o.Target != null) {
					yield return o.Target;
				}
			}
		}

		/// <summary>
		/// Marks each seafloor sample with a 3×3 px square.
		/// </summary>
		private void drawSeafloorPoints(GraphicsWrapper gw) {
			if (seafloor == null || seafloor.Any() == false) {
				return;
			}
			var w = gw.CreateBrush(Color.Yellow);
			for (int i = 0; i < seafloor.Length; i++) {
				double x = vd.i2x(seafloor[i].x);
				double y = vd.j2y(seafloor[i].y * 0.01);

				gw.FillRectangle(w, x - 1, y - 1, 3, 3);
			}
		}

		private void drawSeafloor(GraphicsWrapper gw) {
			if (seafloor == null || seafloor.Any() == false) {
				return;
			}
			GraphRenderer.View v = new GraphRenderer.View();
			v.rpx = new ERectangle(0, 0, gw.Width, gw.Height);
			// Gives the terrain plot the visible data rectangle, so that it maps the same range as
			// vd.
			v.rst = new ERectangle(vd.iLeft, vd.jTop, vd.iRight - vd.iLeft, vd.jBottom - vd.jTop);
			GraphRenderer.drawTerrain(gw, seafloor.Select(k => k.x).ToList(), seafloor.Select(k => k.y * 0.01).ToList(), v, Color.FromArgb(150, 0x55, 0x6f, 0x7f));
		}

		private void drawWaterColumn(GraphicsWrapper gw) {
			var r = getRunline();
			if (r != null) {
				double k0 = r.StartKP;
				double k1 = r.EndKP;
				double x0 = vd.i2x(k0);
				double x1 = vd.i2x(k1);
				double y0 = vd.j2y(0);
				var brush = gw.CreateBrush(Color.FromArgb(50, 0, 0, 255));
				// Water is filled from depth 0 down to the panel bottom, between the runline start
				// and end KP.
				gw.FillRectangle(brush, x0, y0, x1 - x0, gw.Height - y0);
			}
		}

		private void drawgrid(GraphicsWrapper gw) {
			double ystart = vd.jTop;
			double yend = vd.jBottom;
			double xstart = vd.iLeft;
			double xend = vd.iRight;
			// Grid labels follow the user's units, KP for x and Z for depth, so all four edges are
			// converted before drawing.
			ystart = GlobalUnitScheme.GetZValue(ystart);
			yend = GlobalUnitScheme.GetZValue(yend);
			xstart = GlobalUnitScheme.GetKPValue(xstart);
			xend = GlobalUnitScheme.GetKPValue(xend);

			EUtil.GridSettings g = new EUtil.GridSettings();
			g.lineColor = Color.FromArgb(255 * 60 / 255, 255, 255, 255);
			g.textColor = Color.FromArgb(200, 200, 200);
			g.lineStyle = EUtil.GridSettings.LineStyle.solid;
			EUtil.drawGrid(gw, xstart, ystart, xend, yend, g);
		}

		private void drawSlopeSurface(GraphicsWrapper gw) {
			if (slopedSurface == null) {
				return;
			}
			var w = gw.CreateBrush(Color.FromArgb(200, 255, 0, 255));
			foreach (var p in slopedSurface) {
				double x = vd.i2x(p.x);
				double y = vd.j2y(p.y);
				gw.FillRectangle(w, x - 1, y - 1, 3, 3);
			}
		}

		/// <summary>
		/// KP is multiplied by 1000 into metres, so the slope compares metres with metres. Depth is
		/// scaled by 0.01 and negated into z. The softened points are read back from v and
		/// converted back. Returns null when there is no seafloor.
		/// </summary>
		private static List<EVector2D> calculateSlopedSurface(EVector2D[] seafloor, double slope) {
			if (seafloor == null || seafloor.Any() == false) {
				return null;
			}
			List<EVector3D> v = new List<EVector3D>();
			foreach (var p in seafloor) {
				double x = p.x * 1000;
				double z = p.y * 0.01;
				v.Add(new EVector3D(x, 0, -z));
			}
			// The first and last samples are passed as the ends of the surface.
			SFAltimeter.SlopedSurface.softenSuface(v, v.First(), v.Last(), slope);
			var l = new List<EVector2D>();
			for (int i = 0; i < v.Count; i++) {
				var p = v[i];
				double x = p.x * 0.001;
				// hack to convert slope-z to world-z
				double z = -p.z;
				l.Add(new EVector2D(x, z));
			}
			return l;
		}

		public void mousedown(System.Windows.Forms.MouseEventArgs e) {

		}

		public void mouseup(System.Windows.Forms.MouseEventArgs e) {
			if (e.Clicks == 1) {
				// A single click selects this view in the data model.
				GlobalSingleton.DataModel.Select(this);
			}
		}

		public void mousemove(System.Windows.Forms.MouseEventArgs e) {
			var button = e.Button;
			// Only the middle button drags the view.
			vd.mousemove(e.X, e.Y, button == System.Windows.Forms.MouseButtons.Middle);
		}

		public void mouseleave() {

		}

		public void keydown(System.Windows.Forms.KeyEventArgs e) {

		}

		public void mousewheel(System.Windows.Forms.MouseEventArgs e) {
			// Ctrl gives 2% zoom steps instead of 10%, and Shift keeps the horizontal scale
			// unchanged.
			bool control_key_down = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ControlKey).IsPressed;
			bool shift_key_down = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ShiftKey).IsPressed;
			vd.mousewheel(e, control_key_down, shift_key_down);
			// Holds the manual zoom for 500 timer ticks before the strategy box takes over again.
			waitzoomcnt = 500;
		}

		public void keydown(System.Windows.Forms.PreviewKeyDownEventArgs e) {

		}

		public void invalidate() {
			f?.Invalidate();
		}

		public override void GetDynamicGrid(dynamicGridContent dgc) {
			base.GetDynamicGrid(dgc);
			dgc.addTextButton("Objects", getObjectsCountString, onclick, "");
			dgc.addBool("Slopes", (string)"shouldDrawSlopeSurface");
			if (shouldDrawSlopeSurface) {
				// The Cadance edit appears only while slopes are on. It writes maxslope by name,
				// and OnTimer's dirty check picks up the change.
				dgc.addDouble("Cadance", nameof(maxslope), "", 1, "Fraction slope, where 1 is 45 degrees. 0.1 is 1:10");
			}
			dgc.addCategory("Zoom strategy");
			dgc.addList("Zoom", (string)nameof(zoom), zoomstrategies, "");
			// Lists the settings of the current strategy below its selector.
			dgc.addClass(this.zoom);
		}

		private void onclick() {
			// ischecked pre-ticks the objects already shown. A null result leaves the current list
			// untouched.
			var selected = GlobalSingleton.DataModel.getSelectablesFromUser<E3DLink>("Choose items", null, ischecked);
			if (selected == null) {
				return;
			}
			// The selection replaces the whole list rather than being merged into it.
			objects = new List<NMReference<E3DLink>>(selected.Count);
			foreach (var l in selected) {
				var r = new NMReference<E3DLink>();
				r.Target = l;
				objects.Add(r);
			}
			invalidate();
		}

		private bool ischecked(E3DLink link) {
			if (objects == null)
				return false;
			foreach (var o in objects) {
				if (o.Target == link) {
					return true;
				}
			}
			return false;
		}

		private string getObjectsCountString() {
			if (objects == null) {
				return "0";
			}
			else {
				return objects.Count.ToString();
			}
		}

		public override void GetActions(ActionCollection ac) {
			base.GetActions(ac);
		}

		public override void Serialize(ESerializer ser) {
			base.Serialize(ser);
			// Objects are stored as OCOUNT, O1..On, followed by the zoom strategy. Loading runs
			// through the same calls in the same order.
			ser.SerializeReferenceList(ref objects, "O");
			ser.SerializeOptions("ZoomStrategy", ref zoom, zoomstrategies);
		}

		/// <summary>
		/// True when every object's KP and Z lie inside viewbox. It is also true when there are no
		/// objects.
		/// </summary>
		private bool objectsInBox(NMRunline r) {
			foreach (var o in getObjects()) {
				var pos = o.Position;
				double kp = r.PositionToKp(pos);
				double z = pos.Z;
				if (viewbox.containsx(kp) == false || viewbox.containsy(z) == false) {
					return false;
				}
			}
			return true;
		}

		private void onZoom(double w, double h) {
			var r = getRunline();
			if (r == null) {
				return;
			}
			// A 30 px margin is removed on each side before the strategy is asked, so its box
			// fills the inner area. The margin is added back afterwards in data units. For
			// example, a 800×300 panel gives 740×240 and an aspect of about 3.08.
			double borders_pix = 30;
			w -= borders_pix * 2;
			h -= borders_pix * 2;
			zoomboxes.Clear();
			var defaultinfo = new defaultinfo(r, this);
			var box = this.zoom.getViewBox(w / h, defaultinfo, zoomboxes);

			if (box == null) {
				return;
			}
			zoomboxes.Add(box.clone());
			box = fitToScreen(box, w / h);
			zoomboxes.Add(box.clone());
			// Example: a fitted width of 0.74 KP over 740 px is 0.001 KP per pixel, so the 30 px
			// border adds 0.03 KP on each side.
			double mperpix_x = box.width / w;
			double mperpix_y = box.height / h;
			box.xmin -= borders_pix * mperpix_x;
			box.xmax += borders_pix * mperpix_x;
			box.ymin -= borders_pix * mperpix_y;
			box.ymax += borders_pix * mperpix_y;
			vd.icenter = box.centerx;
			vd.jcenter = box.centery;
			vd.iwidth = box.width;
			vd.iheight = box.height;
			this.viewbox = box;
		}

		/// <summary>
		/// Compares the screen aspect with the box aspect, with KP scaled by 1000 against metres of
		/// depth. It widens whichever axis is short and never shrinks one. Example: a box of 2 KP
		/// by 500 m has a ratio of 4; at aspect 2 the height grows to 1000 m around the centre.
		/// </summary>
		private databox fitToScreen(databox boxq, double aspect) {
			var box = boxq.clone();
			double wh0km = (box.width * 1000) / (box.height);
			if (aspect > wh0km) {
				// scale x-axis
				double newwidth_km = (box.height * aspect) * 0.001;
				double cx = box.centerx;
				box.xmin = cx - newwidth_km * 0.5;
				box.xmax = cx + newwidth_km * 0.5;
			}
			else {
				//scale y-axis
				double newheight_m = (1000 * box.width) / (aspect);
				double cy = box.centery;
				box.ymin = cy - newheight_m * 0.5;
				box.ymax = cy + newheight_m * 0.5;
			}
			return box;
		}

		public override void OnPropertyChanged(ref int index) {
			base.OnPropertyChanged(ref index);
			invalidate();
		}

		public override bool OnTimer(int ticks) {
			base.OnTimer(ticks);
			bool repaint = false;
			// Counts the wheel hold down and asks for one repaint when it reaches 0, so the
			// strategy zoom comes back.
			if (waitzoomcnt > 0) {
				waitzoomcnt--;
				if (waitzoomcnt == 0) {
					repaint = true;
				}
			}

			var r = getRunline();
			bool dr = DirtyCheck.begin(this, "rfg").add(getRunlineHash(r)).isDirty();
			bool ds = DirtyCheck.begin(this, "jkl").add(surface.getDirtyCode()).isDirty();
			bool dz = DirtyCheck.begin(this, "vfd").add(zoom.gethash()).isDirty();
			bool du = DirtyCheck.begin(this, "erw").add(GlobalUnitScheme.GetKPUnit()).isDirty();
			bool dm = DirtyCheck.begin(this, "bhk").add(maxslope).isDirty();
			bool dobj = DirtyCheck.begin(this, "nky").add(getObjectsHash()).isDirty();
			// The seafloor is rebuilt only on a runline or surface change. The slope surface is
			// rebuilt after it, and also when maxslope changes, because it reads the new seafloor.
			if (dr || ds) {
				this.seafloor = createSeafloor(r, surface.getSurface());
			}
			if (dr || ds || dm) {
				this.slopedSurface = calculateSlopedSurface(this.seafloor, this.maxslope);
			}
			if (dr || ds || dz || du || dm || dobj) {
				repaint = true;
			}
			if (dz) {
				// A strategy change drops any held wheel zoom, so the next paint applies the new
				// strategy.
				this.waitzoomcnt = 0;
			}
			if (repaint) {
				invalidate();
			}
			return false;
		}

		private int getRunlineHash(NMRunline r) {
			if (r == null) {
				return 0;
			}
			Hash hash = new Hash();
			hash.add(r.getDirtyCode());
			return hash.val;
		}

		/// <summary>
		/// Colour is included so that recolouring an object also triggers a repaint.
		/// </summary>
		private int getObjectsHash() {
			Hash hash = new Hash();
			foreach (var o in getObjects()) {
				hash.add(o.Easting);
				hash.add(o.Northing);
				hash.add(o.Depth);
				hash.add(o.WPColor.ToArgb());
			}
			return hash.val;
		}

		/// <summary>
		/// Samples every 0.001 KP, starting at the rounded StartKP, and keeps one sample past
		/// EndKP. Example: StartKP 1.2 and EndKP 1.2035 give i = 1200..1204, five samples. Returns
		/// an empty array when the runline or surface is null.
		/// </summary>
		private static EVector2D[] createSeafloor(NMRunline r, ISurfaceQ surf) {
			List<EVector2D> kpz = new List<EVector2D>();
			if (r != null && surf != null) {
				var terrain_galph = new List<EVector3D>();
				double k0 = r.StartKP;
				double k1 = r.EndKP;
				int n0 = (int)Math.Round(k0 * 1000);
				for (int i = n0; ; i++) {
					EVector3D g;
					var terrain_survey = r.kpToPosition(i * 0.001, out g) * 100; //Unit setting can influence
					kpz.Add(new EVector2D(i * 0.001, 0));
					terrain_galph.Add(terrain_survey);
					if (i > k1 * 1000) {
						break;
					}
				}
				surf.getDTMZ(terrain_galph);
				for (int i = 0; i < terrain_galph.Count; i++) {
					// Samples whose z comes back as int.MinValue are removed from both lists
					// together so their indices stay aligned. The i-- rechecks the entry that
					// shifted into place.
					if (terrain_galph[i].z == int.MinValue) {
						terrain_galph.RemoveAt(i);
						kpz.RemoveAt(i);
						i--;
					}
					else {
						kpz[i].y = terrain_galph[i].z;
					}
				}
			}
			return kpz.ToArray();
		}

		public NMRunline getRunline() {
			return GlobalSingleton.DataModel.GetKpProvider(null);
		}

		public EVector2D[] getSeafloor() {
			return seafloor;
		}
	}
}
