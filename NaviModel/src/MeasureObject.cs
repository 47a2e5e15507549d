/*
 * Implements an interactive measuring line. While digitizing, each click adds a point in
 * centimetres, and a timer publishes live range and bearing to the parent measures folder. Escape,
 * a double click or single-line mode ends the tool. Finishing keeps the measure as a drawable
 * polyline in metres, or removes it when it has fewer than two points. String properties derive
 * lengths, deltas, climb, slope and headings from the points for the property grid, and
 * DrawDataString labels each vertex with distance and bearing. Points are saved and loaded as the
 * "Path" list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GeneralObject;
using CaltaTec;
using Alvetro.Utils;

namespace NaviModel
{
	public class MeasureObject : EDigitizer
	{
		/// <summary>
		/// Cached parent folder; stays null until the parent turns out to be a MeasuresManager.
		/// </summary>
		ProjectTree.MeasuresManager m_measureFolder = null;
		/// <summary>
		/// Resolves the parent lazily; when the parent is not a MeasuresManager it returns null and
		/// checks again on the next call, so OnTimer then publishes nothing.
		/// </summary>
		protected ProjectTree.MeasuresManager MeasuresFolder
		{
			get
			{
				if (m_measureFolder == null)
				{
					ProjectTree.MeasuresManager mm = m_Parent as ProjectTree.MeasuresManager;
					if(mm!=null)
					{
						m_measureFolder = mm;
					}
				}
				return m_measureFolder;
			}
		}

		/// <summary>
		/// Hides the base static type name; the instance override below returns the same string so
		/// both lookups agree.
		/// </summary>
		public new static string s_GetTypeName()
		{
			return "MeasurePath";
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		/// <summary>
		/// Alias of the inherited point list; all coordinates are in centimetres, so every metre
		/// value below multiplies by 0.01.
		/// </summary>
		private List<EVector3D> m_vPath { get { return m_vPointList_cm; } set { m_vPointList_cm = value; } } // in cm

		/// <summary>
		/// Shows getSlope as a percentage, e.g. 0.2 gives "20.00 %"; an infinite slope reads
		/// Vertical and NaN (fewer than two points) reads N/A.
		/// </summary>
		public string s_Climb_pct
		{
			get
			{
				double val = getSlope();
				if (Double.IsInfinity(val))
				{
					return "Vertical";
				}
				else if (Double.IsNaN(val))
				{
					return "N/A";
				}
				else
				{
					return (100 * val).ToString("N2") + " %";
				}
			}
		}

		/// <summary>
		/// Same cases as the climb, but turns the ratio into an angle with atan: 0.2 becomes about
		/// 11.31 deg.
		/// </summary>
		public string s_Slope_deg
		{
			get
			{
				double val = getSlope();
				if (Double.IsInfinity(val))
				{
					return "Vertical";
				}
				else if (Double.IsNaN(val))
				{
					return "N/A";
				}
				else
				{
					return (Math.Atan(val) * 180 / Math.PI).ToString("N2") + " deg";
				}
			}
		}

		/// <summary>
		/// Calculate slope and return value in
		/// meters climbed per meters traveled.
		/// Climbing 1 meter for every 
		/// 100 meters traveled = "1 / 100".
		/// Climbing negative number = descending.
		/// 
		/// +----% grade*---.
		/// | /        /    |
		/// |/        /     |
		/// rise    /      100% grade
		/// |      /       |
		/// |     /        |
		/// |    /         |
		///  ---run         '
		/// </summary>
		public double getSlope()
		{
			// Only the first and last points count; intermediate vertices do not change the slope.
			if(m_vPath.Count<2)
			{
				return double.NaN;
			}

			var firstPoint = m_vPath[0];
			var lastPoint = m_vPath[m_vPath.Count-1];
			var horzDistance = firstPoint.horizontalDistance(lastPoint);
			// z is treated as depth, so the negation makes a shallower end a positive climb: first
			// z 500 cm, last z 300 cm over 1000 cm horizontal gives 200 / 1000 = 0.2, and the
			// units cancel because both are in cm.
			var climb = -(lastPoint.z - firstPoint.z);

			// A zero horizontal run returns positive infinity even when the climb is zero or
			// negative, which the string properties show as Vertical.
			if (horzDistance == 0)
			{
				return double.PositiveInfinity;
			}

			return climb / horzDistance;
		}
		
		/// <summary>
		/// Easting difference, last minus first, converted from cm to m before formatting; N/A with
		/// fewer than two points, as for the other deltas.
		/// </summary>
		string s_DeltaX {
			get
			{
				if (m_vPath.Count < 2) {
					return "N/A";
				} else {
					int last = m_vPath.Count - 1;
					return Alvetro.Utils.EUtil.FormatWithXYUnit((m_vPath[last].x - m_vPath[0].x)*0.01, true);
				}
			}
		}
		string s_DeltaY {
			get
			{
				if (m_vPath.Count < 2) {
					return "N/A";
				} else {
					// Difference between northing
					int last = m_vPath.Count - 1;
					return Alvetro.Utils.EUtil.FormatWithXYUnit((m_vPath[last].y - m_vPath[0].y)*0.01, true);
				}
			}
		}
		string s_DeltaZ {
			get
			{
				if (m_vPath.Count < 2) {
					return "N/A";
				} else {
					// Difference between depth/height
					int last = m_vPath.Count - 1;
					return Alvetro.Utils.EUtil.FormatWithZUnit((m_vPath[last].z - m_vPath[0].z)*0.01);
				}
			}
		}
		string s_3DLength {
			get
			{
				if (m_vPath.Count < 2) {
					return "N/A";
				} else {
					return Alvetro.Utils.EUtil.FormatWithXYUnit(Length3D_m, true);
				}
			}
		}
		string s_2DLength {
			get
			{
				if (m_vPath.Count < 2) {
					return "N/A";
				} else {
					return Alvetro.Utils.EUtil.FormatWithXYUnit(Length2D_m, true);
				}
			}
		}

		/// <summary>
		/// The boolean picks the horizontal length here and the 3D length in Length3D_m; the cm
		/// result is scaled to metres.
		/// </summary>
		double Length2D_m {
			get { return Geometry.calculateLength(m_vPath, true) * 0.01; } // in m, 2D
		}

		double Length3D_m {
			get { return Geometry.calculateLength(m_vPath, false) * 0.01; } // in m, 3D
		}
		/// <summary>
		/// Unlike the other properties this tolerates a null list and returns "0".
		/// </summary>
		string s_NumPoints {
			get
			{
				if (m_vPath == null) {
					return "0";
				} else {
					return m_vPath.Count.ToString();
				}
			}
		}
		/// <summary>
		/// Grid heading corrected by meridian convergence; NaN whenever GridHeading is NaN.
		/// </summary>
		double TrueHeading {
			get {
				return GetTrueHeading(GridHeading);
			}
		}

		string s_TrueHeading {
			get
			{
				if (!double.IsNaN(TrueHeading)) {
					return Alvetro.Utils.EUtil.FormatWithAngleUnit(TrueHeading, true);
				} else {
					return "N/A";
				}
			}
		}

		/// <summary>
		/// Defined only for a measure with exactly two points; any other count gives NaN, shown as
		/// N/A.
		/// </summary>
		double GridHeading {
			get
			{
				if (m_vPath == null ||
				    m_vPath.Count != 2) {
					return Double.NaN;
				}
				return (m_vPath[1]-m_vPath[0]).heading();
			}
		}
		string s_Heading {
			get
			{
				var gh = GridHeading;
				if (!double.IsNaN(gh)) {
					return Alvetro.Utils.EUtil.FormatWithAngleUnit(gh, true);
				} else {
					return "N/A";
				}
			}
		}

		/// <summary>
		/// The box is built from the raw points, so it is in centimetres.
		/// </summary>
		public override EBoundingBox GetBoundingBox()
		{
			var _bb = new EBoundingBox();
			_bb.Add(m_vPath);
			return _bb;
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			// Each second argument below names one of the private string properties above.
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Measures");
			dgc.addString("Length 2D", "s_2DLength", "Total distance of line in the horizontal plane.");
			dgc.addString("Length 3D", "s_3DLength", "Total distance of line as measured in 3D.");
			dgc.addString("Delta X", "s_DeltaX", "Last Easting - First Easting.");
			dgc.addString("Delta Y", "s_DeltaY", "Last Northing - First Northing.");
			dgc.addString("Delta Z", "s_DeltaZ", "Last Depth - First Depth.");
			dgc.addString("Climb", "s_Climb_pct", "Climb from first to last point.");
			dgc.addString("Slope", "s_Slope_deg", "Slope from first to last point.");
			dgc.addString("Nodes", "s_NumPoints", "Number of points in the measure.");
			dgc.addString("Heading (Grid)", "s_Heading", "Grid Heading of this measure, in case there's two points");
			dgc.addString("Heading (True)", "s_TrueHeading", "True Heading of this measure, in case there's two points");
		}

		public override List<ENMSelectable.SortingMethod> GetSortingMethods()
		{
			List<ENMSelectable.SortingMethod> lst = base.GetSortingMethods();
			lst.AddRange(new List<ENMSelectable.SortingMethod> {
				new ENMSelectable.SortingMethod( "2D length", () => { return Length2D_m; } ),
				new ENMSelectable.SortingMethod( "3D length", () => { return Length3D_m; } ),
			});
			return lst;
		}

		/// <summary>
		/// Adds the meridian convergence at the first point, scaled to metres for the geodesy call,
		/// then wraps with % 360, so 359 + 2 gives 1. With no points the convergence stays 0. A
		/// negative sum stays negative because C# % keeps the sign.
		/// </summary>
		double GetTrueHeading(double gridHeading)
		{
			double meridianConvergence = 0;
			if (m_vPointList_cm != null && m_vPointList_cm.Any()) {
				meridianConvergence = GlobalSingleton.DataModel.GetGeodesy().MeridianConvergenceEN_deg(m_vPointList_cm.First()*0.01);
			}
			var heading = (gridHeading + meridianConvergence) % 360;
			return heading;
		}

		public bool IsDigitizing;

		public void Measure()
		{
			StartDigitizing();
		}

		/// <summary>
		/// Turns on live output for OnTimer, enters adding mode and registers this object as the
		/// input listener with a cross cursor until StopDigitizing releases it.
		/// </summary>
		public override bool StartDigitizing()
		{
			m_OutputLiveData = true;

			IsDigitizing = true;

			m_eMouseMode = mousemode.adding;
			GlobalSingleton.DataModel.SetInputListener(this, null, "SquareCross.cur");

			return true;
		}

		public override bool OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyData == Keys.Escape) {
				return ExitTool();
			}

			return base.OnKeyDown(e);
		}

		/// <summary>
		/// Stops live output and input first. A measure with fewer than two points is then removed
		/// from its parent and emptied; otherwise the blue display polyline is built from the
		/// points scaled to metres. Returns true either way.
		/// </summary>
		private bool ExitTool()
		{
			m_OutputLiveData = false;

			StopDigitizing();

			if (m_vPath.Count < 2)
			{
				getParent<ENMSelectable>()?.RemoveChild(this, ESelectable.RemoveEvents.NotSerializing);
				m_vPath.Clear();
				return true;
			}

			var polyline = new EPolyline3D()
			{
				lineColor = AlvetroWebColors.BgBlueLight,
			};
			polyline.SetPoints(m_vPointList_cm, 0.01);
			m_Polyline = polyline;

			Refresh(this);
			return true;
		}

		/// <summary>
		/// Rebuilds the display polyline after the base handling so the drawn line follows the
		/// moved point.
		/// </summary>
		protected override void OnPointMoved()
		{
			base.OnPointMoved();

			var polyline = new EPolyline3D()
			{
				lineColor = AlvetroWebColors.BgBlueLight,
			};
			polyline.SetPoints(m_vPointList_cm, 0.01);
			m_Polyline = polyline;
		}

		public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
		{
			// The base runs first so the clicked point is already counted. In single-line mode the
			// second point ends this measure and asks the folder to start the next one, chaining
			// two-point measures.
			var res = base.OnMouseUp(Glp, e);
			var gs = GlobalSingleton.NaviModelOptions.GetGeneralSettings();

			if (gs._singleLine &&
				m_vPointList_cm.Count == 2 &&
				m_eMouseMode == mousemode.adding)
			{
				ExitTool();
				GlobalSingleton.DataModel.GetMeasuresFolder(false)?.onStartNewMeasure();
				return true;
			}

			return res;
		}

		/// <summary>
		/// With double-click exit enabled this finishes the measure; otherwise, while digitizing,
		/// it drops all points and keeps the tool active. The event is always reported handled.
		/// </summary>
		public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
		{
			if(GlobalSingleton.NaviModelOptions.GetGeneralSettings()._useDoubleClickToExit)
			{
				ExitTool();
				return true;
			}

			if (IsDigitizing) {
				Clear();
			}
			return true;
		}

		void Clear()
		{
			m_vPointList_cm.Clear();
			m_nInsertionIndex = 0;
			m_Parent.Refresh();
		}

		/// <summary>
		/// Earliest time of the next live publish; MinValue lets the first tick publish at once.
		/// </summary>
		DateTime _nextUpdate = DateTime.MinValue;
		/// <summary>
		/// Range in metres and bearing of the segment ending at the insertion point; DrawDataString
		/// writes them and OnTimer reads them.
		/// </summary>
		double m_LastRange, m_LastBearing;
		bool m_OutputLiveData;

		public override bool OnTimer(int ticks)
		{
			// Throttles publishing to at most once per 100 ms whatever the tick rate; lastPoint
			// stays null when there are no points.
			if(m_OutputLiveData && DateTime.UtcNow > _nextUpdate)
			{
				EVector3D lastPoint = null;
				if (m_vPointList_cm != null && m_vPointList_cm.Any()) {
					// The last point of the path is sent, together with range and bearing of the
					// segment ending at the insertion point.
					lastPoint = m_vPointList_cm.Last();
				}
				MeasuresFolder?.OnPublishLiveData(lastPoint, m_LastRange, m_LastBearing);

				_nextUpdate = DateTime.UtcNow.AddMilliseconds(100);
			}
			return false;
		}

		/// <summary>
		/// d_m carries the running distance in metres from one vertex call to the next. Segments
		/// use horizontal length in 2D view and 3D length otherwise. At the insertion point d_m
		/// becomes that segment alone, so with 3 m before and a 4 m segment the moving point shows
		/// 4 m, not 7 m.
		/// </summary>
		protected override void DrawDataString(GLParameters glp, int i0, EVector3D p, EVector3D prev, ref double d_m)
		{
			// With annotation off nothing is drawn and d_m is not advanced.
			if (!getParent<ProjectTree.MeasuresManager>().Annotation) {
				return;
			}
			double this_d = d_m;
			if (glp.Camera.Display2D) {
				if (prev != null) {
					this_d = prev.horizontalDistance(p) * 0.01;
				}
			} else {
				if (prev != null) {
					this_d = prev.Distance(p) * 0.01;
				}
			}
			if (p == m_InsertionPoint) {
				d_m = this_d;
			} else {
				d_m = d_m + this_d;
			}
			var sb = new StringBuilder();
			sb.Append(Alvetro.Utils.EUtil.FormatWithXYUnit(d_m,true));

			if (prev != null) {
				double b = prev.bearingTo(p);
				// Only the insertion point's segment updates the values OnTimer publishes.
				if (p.Equals(m_InsertionPoint)) {
					m_LastRange = this_d;
					m_LastBearing = b;
				}
				string suffix = "G";
				// In true-heading projects the bearing is corrected and tagged T; if the
				// correction gives NaN, the grid value and G stay.
				if (GlobalSingleton.DataModel.projectSettings.generalSettings.Heading == ProjectSettings.GeneralSettings.HeadingType.True) {
					var tbearing = GetTrueHeading(b);
					if(!double.IsNaN(tbearing))
					{
						b = tbearing;
						suffix = "T";
					}
				}
				string sh = double.IsNaN(b) ? "N/A" : Alvetro.Utils.EUtil.Format(b, "°", 1, 2);
				sb.Append(" @ " + sh + suffix);
				sb.Append(glp.Camera.Display2D ? " (2D) " : " (3D) ");

			}
			// The insertion point's label always goes through DrawStringPost; other vertices use
			// the clustered call only when the folder's Cluster flag is off.
			if (!getParent<ProjectTree.MeasuresManager>().Cluster && !(p.Equals(m_InsertionPoint))) {
				glp.DrawStringClustered(p, () => {
					return sb.ToString();
				}, null, null, 2);
			} else {
				glp.DrawStringPost(sb.ToString(), 1, 2);
			}
		}


		/// <summary>
		/// Draws a 101-vertex line loop of the given radius around (x, y) in the horizontal plane
		/// at height z.
		/// </summary>
		void DrawCircle(double x, double y, double z, double radius, float width, System.Drawing.Color colcor)
		{
			int i;
			int NumSegments = 100;
			double fullCircle = 2 * 3.14f;
			eGl.glColor(colcor);
			eGl.LineWidth(width);
			eGl.BeginLineLoop();
			for (i = 0;i <= NumSegments;i++) { // last vertex same as first vertex
				double x0 = (x + radius * Math.Cos(i * fullCircle / NumSegments));
				double y0 = (y + radius * Math.Sin(i * fullCircle / NumSegments));
				eGl.glVertex(x0, y0, z);
			}
			eGl.End();
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeList(this,"Path");
			// On load the display polyline is rebuilt from the points just read, as ExitTool does
			// when digitizing ends.
			if (ser.IsLoading()) {
				var polyline = new EPolyline3D()
				{
					lineColor = AlvetroWebColors.BgBlueLight,
				};
				polyline.SetPoints(m_vPointList_cm, 0.01);
				m_Polyline = polyline;
			}
		}

		public override void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
		{
			base.SerializeList(sListName, v, bSaving);

			if (sListName == "Path") {
				// The list goes by ref with the same 0.01 cm-to-m factor used for the polyline.
				GetDataModel().SerializePoints(ref this.m_vPointList_cm, v, bSaving, 0.01);
			}
		}

		/// <summary>
		/// Releases the input listener and leaves adding mode; the points and live output are left
		/// as they are.
		/// </summary>
		public void StopDigitizing()
		{
			GetDataModel().SetInputListenerToNothing();
			m_eMouseMode = mousemode.nothing;
			IsDigitizing = false;
		}

		public void ExitToolAndClear()
		{
			// Clearing first makes ExitTool see fewer than two points, so it takes its discard
			// path before the explicit removal below.
			Clear();
			ExitTool();
			getParent<ENMSelectable>()?.RemoveChild(this, ESelectable.RemoveEvents.NotSerializing);
		}

		/// <summary>
		/// Reports itself as a single boundary line and, on request, hands out its points scaled to
		/// metres under its label; any other task returns false.
		/// </summary>
		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities) {
				pcp.isBoundary = true;
				pcp.isSingleLine = true;
				return true;
			}
			if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines) {
				pcp.addLine(this, Geometry.scale(m_vPointList_cm, 0.01), GetLabel());
				return true;
			}
			return false;
		}
	}
}
