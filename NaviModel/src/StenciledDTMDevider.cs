/*
 * Runs an interactive stencil tool over survey points along a selected line. start registers the
 * object for drawing and timer ticks and shows a form. onTick copies the current settings into a
 * settings object whenever they change and queues wPrepareOverlay, which builds the previewdata
 * that DrawGL renders. The preview splits raw points near the camera target into those within half
 * of diameter plus noise from the line axis and those in a wider band outside that radius. On OK,
 * onok unregisters the tool, stores recent values, asks which files to leave out and calls the
 * survey's StartStencil; histogram bins squared axis distances inside the corridor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SelroNor;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;

namespace NaviModel
{
	public abstract partial class StenciledDTMDevider : SelroNor.AutoForm.Host, DataModel.DrawListener, DataModel.TimerTarget
	{
		public StenciledDTMDevider(){}

		/// <summary>
		/// Tracks the preview inputs between ticks; a change in any of them queues a new preview
		/// calculation.
		/// </summary>
		Alvetro.Common.Utils.DirtyCheck dc = new Alvetro.Common.Utils.DirtyCheck();
		/// <summary>
		/// Tracks only the camera target, so onTick can tell whether the view is still moving.
		/// </summary>
		Alvetro.Common.Utils.DirtyCheck animCheck = new Alvetro.Common.Utils.DirtyCheck();
		/// <summary>
		/// Holds the last drawn pd.rev; a new revision clears pointsPlayList so the points are
		/// drawn again from the new data.
		/// </summary>
		private Alvetro.Common.Utils.DirtyCheck pointsDirty = new Alvetro.Common.Utils.DirtyCheck();
		private CaltaTec.GLPlayList pointsPlayList = new CaltaTec.GLPlayList();
		private bool showPreviewOutlayers = true;
		private bool showPreviewStenciled = true;

		protected double _thickness_m = 0.1;

		private string _task;
		public ENMSelectable _line = null;

		public double _diameter_m;
		/// <summary>
		/// Counter for preview requests; each queued settings object gets the incremented value as
		/// its rev.
		/// </summary>
		private int pdrev = 0;

		protected System.Drawing.Color actionColor = System.Drawing.Color.Red;

		private class previewdata
		{
			public int rev;										// Used as timestamp. When a new is generated we increment a private variable and assign this. the data can be checked and disgarded if newer calculations is waiting
			public List<EVector3D > normals = null;
			public List<EVector3D> profilePoints = null;        // The points in the profile
			public List<EVector3D> outlayerPoints = null;
			public List<EVector3D> points_m = null;			// all points which should be plotted
			public EVector3D nearestPoint = null;
			public int inearest = 0;

			/// <summary>
			/// Only normals is checked here; DrawGL checks the other lists and nearestPoint
			/// separately before using them.
			/// </summary>
			public bool ok()
			{
				if (normals == null)
					return false;
				return true;
			}
		}
		private previewdata pd = new previewdata();

		/// <summary>
		/// Snapshot of the inputs taken on the tick and handed to the queued command, so the
		/// command does not read the survey, line points or target again.
		/// </summary>
		private class settings
		{
			public int rev;
			public DBSurvey sur;
			public List<EVector3D> points_m;
			public EVector3D target;
		}

		public void ExposeGui(SelroNor.AutoControl.Handler v)
		{
			v.StringButtonsReadOnly("Line", new string[] { "..." }, () => ObjectSelector.getLabel(_line), onSelectLine);
			// The validation message is chosen from the value as it was before this call, and it
			// appears only when the diameter is zero or negative.
			v.DoubleWithXYUnit("Stencil Diameter", ref _diameter_m, 1d, _diameter_m > 0 ? null : "Value must be greater than 0");
			v.DoubleWithXYUnit("Stencil Noise", ref _thickness_m, 1d);
			v.Check(messageRed, ref showPreviewStenciled);
			v.Check(messageBlue, ref showPreviewOutlayers);
		}

		void close()
		{
			GlobalSingleton.DataModel.removeDrawObject(this);
			GlobalSingleton.DataModel.removeTimerTarget(this);
		}

		public void createRecentSettings()
		{
			Alvetro.Utils.Recent.setDouble("_diameter_m", _diameter_m);
			Alvetro.Utils.Recent.setDouble("_thickness_m", _thickness_m);
		}

		protected void onCancel (SelroNor.AutoForm.Host h) 
		{
			close ();
		}
			
		/// <summary>
		/// The form's OK runs the stencil with accept set to false.
		/// </summary>
		protected virtual void onOK(SelroNor.AutoForm.Host h)
		{
			onok(false);
		}

		/// <summary>
		/// Returns the line densified at the DTM cell size, capped at 20 for cells larger than 50:
		/// cellSize 10 gives a step of 10, cellSize 80 gives 20. A result of exactly two points
		/// gets their midpoint inserted, so there are three. A null db yields an empty list.
		/// </summary>
		static List<EVector3D> FetchPointsOnLine(List<EVector3D> _v_m, Alvetro.Common.DTM.NaviModelBaseDB db)
		{
			var v = new List<EVector3D>();
			if (db != null)
			{
				int cz = 0;
				if (db.cellSize > 50)
					cz = 20;
				else
					cz = (int)db.cellSize;
				v = Geometry.interpolatePolyline(_v_m, cz, true, false);
				if (v.Count == 2)
				{
					var v3 = (v[0] + v[1]) * 0.5;
					v.Insert(1, v3);
				}
			}
			return v;
		}

		/// <summary>
		/// Lists every file of the survey, all checked, and returns the fileIDs left unchecked
		/// after the dialog. The result is null only when the dialog is not closed with OK and a
		/// line is set. Otherwise the list is built from the check flags, and it is empty when
		/// nothing was unchecked.
		/// </summary>
		protected List<int> getIgnoreList(DBSurvey _sur)
		{
			var allFiles = _sur.getSelectables<DBSurveyFile>();
			var label = new List<string>(allFiles.Count);
			var check = new List<bool>(allFiles.Count);
			foreach (var n in allFiles)
			{
				label.Add(n.GetLabel());
				check.Add(true);
			}
			var dlg = new Alvetro.Utils.CheckBoxWindow(label, check, "Files to include that will be stenciled?");
			if ((dlg.ShowDialog() != DialogResult.OK) && (_line != null))
				return null;

			var tmp = new List<int>();
			for (int i = 0; i < allFiles.Count; i++)
				if (check[i] == false)
					tmp.Add(allFiles[i].fileID);
			return tmp;
		}

		private void onSelectLine(int obj)
		{
			ObjectSelector.selectLine(ref _line);
		}

		/// <summary>
		/// Called on each timer tick. While animCheck reports a change in the camera target, it
		/// returns before queuing anything, so preview work waits until the target stays the same
		/// between ticks.
		/// </summary>
		public void onTick()
		{
			EVector3D NZ = GlobalSingleton.glp.Camera.TargetENZ_cm;
			animCheck.begin();
			animCheck.add(NZ.x);
			animCheck.add(NZ.y);
			animCheck.add(NZ.z);
			if (animCheck.isDirty())
				return;

			var points_m = getsourcepoints();
			DBSurvey sur = GlobalSingleton.DataModel.getDbSurvey(null);
			dc.begin();
			dc.add(_diameter_m);
			dc.add(_line);
			dc.add(points_m);
			dc.add(_thickness_m);
			dc.add(showPreviewOutlayers);
			dc.add(showPreviewStenciled);
			// The camera target is part of the key, so when the view settles on a new spot the
			// preview is queued again.
			dc.add(NZ);
			if (dc.isDirty())
			{
				pdrev++;
				settings s = new settings();
				s.sur = sur;
				s.points_m = points_m;
				s.target = NZ;
				s.rev = pdrev;
				// The calculation runs as a command with s as its argument; wPrepareOverlay
				// receives it back as the object parameter.
				GlobalSingleton.CmdManager.Add("",new Alvetro.Utils.simpleCommand(wPrepareOverlay),s,true);
			}
		}

		private List<EVector3D> getsourcepoints()
		{
			if (_line == null)
				return null;
			
			return _line.getPolylineCollectionLine(); 
		}

		/// <summary>
		/// close runs first, so the tool stops drawing and ticking even when a later check returns
		/// early. The settings are saved as recent values before the survey and line are checked.
		/// </summary>
		protected void onok(bool accept)
		{
			close ();
			createRecentSettings ();

			var sur = GlobalSingleton.DataModel.getDbSurvey(_task);
			if (sur == null)
				return;
			if (this._line == null)
			{
				Alvetro.Utils.EMessageBox.ShowError("No line selected", _task);
				return;
			}

			var points_m = _line.getPolylineCollectionLine();

			// A null list means the file dialog was cancelled, which ends the operation without
			// stenciling.
			var skip = getIgnoreList (sur);
			if (skip == null)
				return;

			var np = FetchPointsOnLine(points_m, sur?.tree?.db);
			
			sur.StartStencil (points_m, _diameter_m, _thickness_m, skip, np, accept);
		}

		protected abstract string messageRed { get; }
		protected abstract string messageBlue { get; }
		protected abstract string task { get; }

		/// <summary>
		/// Restores diameter and noise from recent values, which default to 1.0 and 0.1, picks a
		/// line, and registers for drawing and ticks before showing the form. onOK and onCancel
		/// both end in close, which undoes the registration.
		/// </summary>
		public void start()
		{
			_task = task;
			_diameter_m = Alvetro.Utils.Recent.getDouble("_diameter_m", 1.0);
			_thickness_m = Alvetro.Utils.Recent.getDouble("_thickness_m", 0.1);
			_line = getSuggestedLine();

			GlobalSingleton.DataModel.applyTransparency(true);
			GlobalSingleton.DataModel.addDrawObject(this);
			GlobalSingleton.DataModel.addTimerTarget(this);
			var af = new SelroNor.AutoForm(this, _task, 360, okDialog: false, skin: null, hostName: null, tabHeight: 600);
			af.Show(GlobalSingleton.MF, onOK, onCancel);
		}

		/// <summary>
		/// A line is suggested only when exactly one digitized line exists; otherwise the user must
		/// pick one.
		/// </summary>
		private ENMSelectable getSuggestedLine()
		{
			var lns = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
			if (lns.Count == 1)
				return lns.Last();
			return null;
		}

		#region DightGL

		/// <summary>
		/// Draws nothing until a complete preview exists. When both lists are wanted and both have
		/// points, they are drawn together; when only one list has points, only that list is drawn.
		/// </summary>
		public void DrawGL(CaltaTec.GLParameters glp)
		{
			if (pd == null)
				return;
			if (!pd.ok())
				return;
			if (pd.profilePoints == null)
				return;
			if (pd.outlayerPoints == null)
				return;
			if (pd.points_m == null)
				return;
			if (pd.nearestPoint == null)
				return;

			var v = pd.profilePoints;
			var e = pd.outlayerPoints;
			var points_m = pd.points_m;
			var nearestPoint = pd.nearestPoint;
			var inearest = pd.inearest;
			if (pointsDirty != null)
			{
				pointsDirty.begin();
				pointsDirty.add(pd.rev);
				if (pointsDirty.isDirty())
					pointsPlayList.clear();
			}

			if (showPreviewOutlayers && showPreviewStenciled)
			{
				if ((v.Count > 0) && (e.Count > 0))
				{
					glp?.DrawPointList(v, e, pointsPlayList, actionColor, System.Drawing.Color.Blue);
				}
				else if ((v.Count == 0) && (e.Count > 0))
				{
					glp?.DrawPointList(e, pointsPlayList, System.Drawing.Color.Blue, 3f);
				}
				else if ((v.Count > 0) && (e.Count == 0))
				{
					glp?.DrawPointList(v, pointsPlayList, actionColor, 3f);
				}
			}
			else if (showPreviewOutlayers)
			{
				glp?.DrawPointList(e, pointsPlayList, System.Drawing.Color.Blue, 3f);
			}
			else if (showPreviewStenciled)
			{
				glp?.DrawPointList(v, pointsPlayList, actionColor, 3f);
			}

			// The radius is half of diameter plus noise, converted to centimeters: 1 m diameter
			// and 0.1 m noise give 55.
			createcircle(nearestPoint, pd.normals[inearest], (_diameter_m + _thickness_m) * 0.5 * 100d);

			// Draws circles on up to 10 line points before inearest and 9 after it, clamped to the
			// list. With inearest 3 the range is 0 to 12; with inearest 45 of 50 points it is 35
			// to 49.
			int i2 = inearest - 10 < 0 ? 0 : inearest - 10;
			int e2 = inearest + 10 >= points_m.Count ? points_m.Count : inearest + 10;
			for (int i = i2; i < e2; i++)
				createcircle(points_m[i], pd.normals[i], (_diameter_m + _thickness_m) * 0.5 * 100d);
		}
		#endregion

		/// <summary>
		/// Runs as a queued command. A null result is replaced by an empty previewdata, which
		/// DrawGL rejects through ok(), so the preview is hidden. The views are then refreshed.
		/// </summary>
		private void wPrepareOverlay(object a, progressCallback cb)
		{
			var ss = a as settings;
			var npd = wCalculatePreviewData(ss);
			if (npd == null)
				npd = new previewdata();
			npd.rev = ss.rev;
			// pd is replaced only while its rev differs from the latest request counter.
			if (pd.rev != pdrev)
				pd = npd;
			GlobalSingleton.updateAllViews();
		}


		/// <summary>
		/// Returns null when the survey, points or target are missing, or when the target finds no
		/// segment along the line.
		/// </summary>
		private previewdata wCalculatePreviewData(settings ss)
		{
			var sur = ss.sur;
			var points_m = ss.points_m;
			var target = ss.target;

			if (sur == null)
				return null;
			if (points_m == null)
				return null;
			if (target == null)
				return null;

			var normals = Alvetro.Common.MGeometry.Geometry.CalculateNormalList(points_m);
			var etp = new ETouchTree(points_m, 0.01);
			// inearest indexes the line point nearest the camera target; it selects the normal
			// used for the preview rectangle and the centre of the circle range in DrawGL.
			int inearest = etp.FindNearestPoint(GlobalSingleton.glp.Camera.TargetENZ_cm);

			int ifirst;
			double a;
			etp.FindNearestAlong (target, null, out ifirst, out a);
			if (ifirst < 0)
				return null;
			// Interpolates within segment ifirst by the fraction a: with a 0.25 the point lies a
			// quarter of the way from points_m[ifirst] to points_m[ifirst + 1].
			var nearestPoint = (points_m[ifirst + 1] - points_m[ifirst]) * a + points_m[ifirst];

			List<EVector3D> pts, errPts;
			collectPreviewPoints(showPreviewStenciled, showPreviewOutlayers, _diameter_m, _thickness_m, sur, points_m, nearestPoint, normals[inearest],  out pts, out errPts);
			return new previewdata()
			{
				points_m = points_m,
				normals = normals,
				inearest = inearest,
				nearestPoint = nearestPoint,
				profilePoints = Geometry.scale(pts, 100),
				outlayerPoints = Geometry.scale(errPts, 100)
			};
		}

		/// <summary>
		/// Classifies the raw survey points in a rectangle around p_m. A point goes to pts when its
		/// cross-section distance from the curved axis is below half of rx and it lies inside the
		/// rx corridor. A point goes to errPts when that distance is at least half of rx and it
		/// lies inside a corridor 15 m wider. Raw coordinates are integer centimeters, and the
		/// output is in meters.
		/// </summary>
		private static void collectPreviewPoints(bool showPreviewStenciled, bool showPreviewOutlayers, double _diameter_m, double _thickness_m, DBSurvey _sur, List<EVector3D> points_m, EVector3D p_m, EVector3D N, out List<EVector3D> pts, out List<EVector3D> errPts)
		{
			int rw = 15;
			var pts2 = new List<EVector3D>();
			var outlayerpts2 = new List<EVector3D>();
			double rx = _diameter_m + _thickness_m;
			// Returns empty lists when diameter and noise are both near zero.
			if (Math.Abs(_diameter_m) < 0.001 && Math.Abs(_diameter_m - _thickness_m) < 0.0001)
			{
				pts = pts2;
				errPts = outlayerpts2;
				return;
			}

			var pm = Geometry.scale(points_m, 100);
			double r2 = rx * 100d * 0.5;

			var p2 = new EVector2D(0, 0);
			var point2list = new List<EVector3D>();

			var hmm = new EVector2D(N);
			var hmmhat = hmm.hat();
			var p1 = new EVector2D(p_m);
			var pol = new List<EVector2D>(4);
			// Half the corridor width plus 1 m along N: 1 m diameter and 0.1 m noise give 1.55 m
			// each side of p_m.
			double nnn = rx * 0.5 + 1;  //adding clean space                                 
			double nnn2 = 1;

			pol.Add(p1 + hmm * -nnn + hmmhat * -nnn2);
			pol.Add(p1 + hmm * nnn + hmmhat * -nnn2);
			pol.Add(p1 + hmm * nnn + hmmhat * nnn2);
			pol.Add(p1 + hmm * -nnn + hmmhat * nnn2);

			var square = new EPolygon2D(Geometry.scale(pol, 100));

			var poly2points = new ERect(square.getBoundingBox());
			// Only the bounding box of the rectangle is queried, which limits the preview to
			// points near the target rather than the whole line.
			var pointsInBoundary = _sur.GetRawPoints(poly2points);


			var poly2 = new EPolygon2D(Geometry.createCorridor(rx*100, pm));
			var polyerr = new EPolygon2D(Geometry.createCorridor(rx * 100 + rw * 100, pm));

			var curv = new CurvedAxis(pm);


			foreach (var point in pointsInBoundary)
			{
				var p = new EVector3D(point.E_cm_asInteger, point.N_cm_asInteger, point.Depth_cm_asInteger);
				var pp = curv.xyz2stz(new EVector3D(p.x, p.y, p.z));
				var pt = new EVector2D(pp.y, pp.z);
				// (pp.y, pp.z) is the point's position in the plane across the axis, so d is its
				// distance from the axis in centimeters.
				double d = p2.Distance(pt);
				if (d < r2 && poly2.pointInside(p.x, p.y))
				{
					if (showPreviewStenciled)
						point2list.Add(p);                    
				}
				else if (d >= r2 && polyerr.pointInside(p.x,p.y))
				{
					if (showPreviewOutlayers)
						outlayerpts2.Add(p);
				}
			}
			pts2 = Geometry.scale(point2list, 0.01);
			errPts = Geometry.scale(outlayerpts2, 0.01);
			// The lists are cleared again here so a disabled flag always gives an empty list.
			if (showPreviewStenciled == false)
				pts2.Clear();
			if (showPreviewOutlayers == false)
				errPts.Clear();
			pts = pts2;
		}

		/// <summary>
		/// Uses the line points of the current preview, so a preview must exist. For each
		/// non-rejected point inside the corridor, it adds the integer squared distance from the
		/// axis when that is under the squared radius. With 1 m and 0.1 m, r2 is 55 and the limit
		/// is 3025, and a point 30 cm off the axis adds 900.
		/// </summary>
		public void histogram(int pos)
		{
			var sur = GlobalSingleton.DataModel.getDbSurvey(_task);
			if (sur == null)
				return;
			var db = sur.tree.db as CaltaTec.NaviModelDB;

			var points_m = pd.points_m;
			var hst = new Alvetro.Common.MGeometry.Histogram();
			if (db == null)
				return;

			var points_m_scaled = Geometry.scale(points_m, 100);
			var ls2_cm = Geometry.createCorridor(_diameter_m*100 + _thickness_m*100, points_m_scaled);
			// The 20 cm wider corridor is used only to pick tiles, so points near the corridor
			// edge are not missed; each point is then tested against the exact corridor.
			var ls3_cm = Geometry.createCorridor(_diameter_m * 100 + _thickness_m * 100 + 20, points_m_scaled);
			var poly_cm = new EPolygon2D(ls2_cm);
			var poly2_cm = new EPolygon2D(ls3_cm);
			var curv_cm = new CurvedAxis(points_m_scaled);
	
			var tiles = db.getMapsInBoundary(poly2_cm, 32);
			var p2 = new EVector2D (0, 0); 
			var r2 = (_diameter_m * 100 + _thickness_m * 100) * 0.5;
			var r2_2 = r2*r2;
			for (int tile = 0; tile < tiles.Count; tile++)
			{
				var points = db.iteratePointsInTile(tiles[tile][0], tiles[tile][1]);

				foreach (var itr in points)
				{
					if (itr.IsRejected)
						continue;
					var p_cm = new EVector3D(itr.E_cm_asInteger, itr.N_cm_asInteger, itr.Depth_cm_asInteger);
					if (!poly_cm.pointInside(p_cm.x, p_cm.y))
						continue;

					var pp01 = curv_cm.xyz2stz(new EVector3D(itr.E_cm_asInteger, itr.N_cm_asInteger, itr.Depth_cm_asInteger));
					var pt01 = new EVector2D(pp01.y, pp01.z);
					double d = p2.SquaredDistance(pt01);

					if (d < r2_2)
						hst.add((int)d);
				}
			}

			var fm = new SelroNor.HistogramForm();
			fm.setup(hst, "Histogram", true);
			fm.Show (GlobalSingleton.MF);

		}
	}
}
