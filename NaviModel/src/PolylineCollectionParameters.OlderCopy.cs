using System.Collections.Generic;
using System.Linq;

using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
	/// <summary>
	/// A class for interactively modifying polylines in eg. project tree
	/// </summary>
	public class PolylineCollectionParameters
	{
		/// <summary>
		/// The task decides which fields an ENMSelectable fills in when it is passed to
		/// getPolylineCollection; locatedAt is only read by getPolylineHash.
		/// </summary>
		public PolylineCollectionParameters(polylineTask t, ENMSelectable _locatedat) {
			this.t = t;
			locatedAt = _locatedat;
		}

		public ENMSelectable locatedAt;

		/// <summary>
		/// The object that the collected line belongs to.
		/// </summary>
		public object p;

		EPolyline3D polyline = null;

		/// <summary>
		/// Get all polylines that are editable, and thus should belong to this folder.
		/// </summary>
		public static List<PolylineCollectionParameters> GetAllEditablePolylines() {
			List<PolylineCollectionParameters> li = new List<PolylineCollectionParameters>();

			foreach (ENMSelectable sel in GlobalSingleton.DataModel.getSelectables<ENMSelectable>()) {
				PolylineCollectionParameters p = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, null);
				sel.getPolylineCollection(p);
				if(p.canApplyChanges)
					li.Add(p);
			}
			return li;
		}
		/// <summary>
		/// Despite the name, only selectables that set isBoundary during a getPolylines request are
		/// returned.
		/// </summary>
		public static List<PolylineCollectionParameters> getAllPolylines() {
			List<PolylineCollectionParameters> li = new List<PolylineCollectionParameters>();

			foreach (ENMSelectable sel in GlobalSingleton.DataModel.getSelectables<ENMSelectable>()) {
				PolylineCollectionParameters p = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.getPolylines, null);
				sel.getPolylineCollection(p);
				if(p.isBoundary)
					li.Add(p);
			}
			return li;
		}
		/// <summary>
		/// Makes a fresh getPolylines request per selectable and matches by reference on p, so it
		/// only works if the selectable stores itself or the same object in p.
		/// </summary>
		public static PolylineCollectionParameters getFromRuntimeObject(object o)
		{
			foreach (ENMSelectable gse in GlobalSingleton.DataModel.getSelectables<ENMSelectable>()) {
				PolylineCollectionParameters p = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.getPolylines, null);
				gse.getPolylineCollection(p);

				// Reference comparison: an equal but separate object does not match.
				if (p.p == o) {
					return p;
				}
			}

			return null;
		}

		/// <summary>
		/// Runs a single getPolylines request on one selectable and returns the filled parameters
		/// even if it added nothing.
		/// </summary>
		public static PolylineCollectionParameters getPointLineParameters(ENMSelectable o) {
			PolylineCollectionParameters p = new PolylineCollectionParameters(polylineTask.getPolylines, null);
			o.getPolylineCollection(p);
			return p;
		}

		/// <summary>
		/// Is this polyline part of this object?
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		public bool isPartOf(PolylineCollectionParameters line) {
			// A parameter that never received points is part of nothing.
			if (polyline == null)
				return false;

			return polyline.isPartOf(line.polyline);
		}

		/// <summary>
		/// The purpose of this call is to tell a PolylineManager what the position of its points are.
		/// </summary>
		/// <param name="v"></param>
		public void setPoints(List<EVector3D> v) {
			// The backing polyline is created lazily, so a null list still leaves a non-null,
			// empty polyline behind.
			if (polyline == null)
				polyline = new EPolyline3D();

			// Null input clears the points instead of throwing; the list held in p is left
			// untouched in this case.
			if (v == null) {
				polyline.m_vPointList.Clear();
				return;
			}


			// The second argument is a scale factor; callers here pass points in metres
			// (EDigitizedLine scales by 0.01 before addLine).
			polyline.SetPoints(v, 100);

			// When p is a point list, it is kept equal in content to the new points so both stay
			// in step.
			if (p is List<EVector3D>)
			{
				List<EVector3D> vlocal = (List<EVector3D>)p;
				vlocal.Clear();
				vlocal.AddRange(v);
			}
		}

		/// <summary>
		/// Returns how many points the polyline contains currently
		/// </summary>
		/// <returns></returns>
		public int getPointCount() {
			if (polyline == null)
				return 0;
			return polyline.m_vPointList.Count;
		}
		/// <summary>
		/// Changes the position of a point
		/// </summary>
		/// <param name="i"></param>
		/// <param name="p"></param>
		public void setPoint(int i, EVector3D p) {
			// Creating an empty polyline does not make index i valid; indexing an empty polyline
			// will still fail.
			if (polyline == null) { polyline = new EPolyline3D(); }
			polyline[i] = p;
		}

		/// <summary>
		/// Returns a point
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public EVector3D getPoint(int i) {
			if (polyline == null) { polyline = new EPolyline3D(); }
			return polyline[i];
		}

		/// <summary>
		/// Returns a copy of the points in this object
		/// </summary>
		/// <returns></returns>
		public List<EVector3D> getPoints() {
			if (polyline == null)
				return new List<EVector3D>();
			// A new list is returned, but the EVector3D elements are shared, so changing an
			// element changes the stored point.
			return new List<EVector3D>(polyline.m_vPointList);
		}

		/// <summary>
		/// Change the location of this polyline.
		/// </summary>
		/// <param name="d"></param>
		public void movePointsBy(EVector3D d) {
			// Throws if no points were ever set, since polyline is not created here.
			foreach (EVector3D v in polyline.m_vPointList) {
				if (v == null) continue;

				// The offset is multiplied by 100 in x and y only, so z never moves; d.x = 0.5
				// moves a point 50 units in x.
				v.x += d.x * 100;
				v.y += d.y * 100;
			}

			polyline.Refresh();
		}

		/// <summary>
		/// Adds the polyline
		/// </summary>
		/// <param name="newDigitzedLine_cm"></param>
		public void AddMore(IEnumerable<EVector3D> newDigitzedLine_cm) {
			// Throws if polyline is still null; addLine calls setPoints first for that reason.
			polyline.m_vPointList.AddRange(newDigitzedLine_cm);
			polyline.Refresh();
		}

		public enum polylineTask {
			/// <summary>
			/// When requested, as object should return if it has lines that are modifiable.
			/// The expected answer includes giving an EPolyline3D object containing the dummy-polyline containing all points
			/// </summary>
			collectCapabilities,

			/// <summary>
			/// Returns all polylines associated with the object.
			/// </summary>
			getPolylines,

			/// <summary>
			/// Saves the polyline that has been changed by the used in the project tree.
			/// </summary>
			applyChanges,
		}

		/// <summary>
		/// Selected task; read by the selectable to decide what to fill in.
		/// </summary>
		public polylineTask t;

		/// <summary>
		/// Only relevant when task == collectCapabilities
		/// </summary>
		public bool canApplyChanges;

		/// <summary>
		/// Do the points form a closed boundary?
		/// </summary>
		public bool isBoundary;

		/// <summary>
		/// Only relevant when task == collectCapabilities
		/// </summary>
		public bool isSingleLine;

		/// <summary>
		/// Only relevant when task == collectCapabilities
		/// happens to be the same as canApplyChanges, since apply will change the number of points.
		/// </summary>
		public bool canChangeNumberOfPoints;

		/// <summary>
		/// Records one named line as a child parameter, merges its points into this object's
		/// combined polyline, and also stores them as a raw array for GetLines.
		/// </summary>
		public void addLine(object p, List<EVector3D> arEVector3D, string v) {
			PolylineCollectionParameters newline = new PolylineCollectionParameters(polylineTask.collectCapabilities, null);
			newline.p = p;
			newline.setPoints(arEVector3D);
			newline.LineName = v;
			// The child keeps its own copy of the points, separate from the combined polyline
			// built below.
			this.AddPolylineParameter(newline);
			// The first line starts the combined polyline; later lines are appended after it, so
			// the combined polyline joins separate lines end to end.
			if (polyline == null)
				setPoints(arEVector3D);
			else {
				EPolyline3D scaled = new EPolyline3D();
				scaled.SetPoints(arEVector3D, 100);
				AddMore(scaled.m_vPointList);
			}
			// An array snapshot of the points taken at this moment.
			AddLine(arEVector3D.ToArray());
		}

	
		/// <summary>
		/// Only relevant when task == fetchPolylines && ss.waithForReply = true
		/// Add the polyline that has been modified
		/// </summary>
		/// <param name="newpolyline"></param>
		public void AddPolylineParameter(PolylineCollectionParameters newpolyline) {
			// Duplicates are not checked, so the same parameter can be added twice.
			plc.Add(newpolyline);
		}

		List<PolylineCollectionParameters> plc = new List<PolylineCollectionParameters>();

		/// <summary>
		/// Only relevant when task == fetchPolylines && ss.waithForReply = true
		/// </summary>
		public List<PolylineCollectionParameters> GetPolylines { get { return plc; } }

		/// <summary>
		/// gets fixed hash for caching
		/// </summary>
		public int getPolylineHash()
		{
            // Uses the hash of the first selectable whose sync root refers to locatedAt; 0 means
            // none matched, and also results when locatedAt is null unless SyncRootRefersTo
            // accepts null.
            foreach (ENMSelectable sel in GlobalSingleton.DataModel.getSelectables<ENMSelectable>()) {
				if (sel.SyncRootRefersTo(locatedAt)) {
					return sel.getPolylineCollectionHash();
				}
			}
			return 0;
		}

		/// <summary>
		/// Name of the line
		/// </summary>
		public string LineName;

		public delegate void LogStringHandler(string message);
		/// <summary>
		/// Logs a string in the status bar.
		/// </summary>
		public LogStringHandler logNotification;

		/// <summary>
		///Apply the changes after modification in project tree
		/// </summary>
		/// <param name="Points"></param>
		public void AddLine(EVector3D[] Points) {
			// The array is stored as given, not copied.
			m_newPointLines.Add(Points);
		}
		/// <summary>
		/// Apply the changes after modification in project tree
		/// </summary>
		/// <returns></returns>
		public List<EVector3D[]> GetLines() {
			// The internal list is returned, so callers can change it.
			return m_newPointLines;
		}
		/// <summary>
		/// Apply the changes after modification in project tree
		/// </summary>
		/// <param name="name"></param>
		public void AddLineName(string name)
		{
			LineName = name;
		}

		private readonly List<EVector3D[]> m_newPointLines = new List<EVector3D[]>();

		/// <summary>
		/// Optional extras a line source can provide per point, such as attribute and diameter
		/// arrays.
		/// </summary>
		public interface IModifyPolylineExtras
		{
			double[] GetAttributeArray(PolylineCollectionParameters o);
			double[] GetDiameterArray(PolylineCollectionParameters o);
		}
	}
}
