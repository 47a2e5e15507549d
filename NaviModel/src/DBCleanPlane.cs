/*
 * Fits a reference surface to a boundary outline and marks database points whose depth falls
 * outside a chosen band around it. create runs the private constructor, which either fits a
 * least-squares plane or, in triangle mode, builds a TinSurvey from a resampled copy of the
 * outline; planeZ then reads heights from whichever surface exists. The constructor gathers the
 * points inside the outline and caches their distances to the surface, along with centred xyz and
 * green rgb arrays. reClean flips per-point flags and colours against a min/max band, and
 * getModifiedPoints writes those flags back to the records and returns the changed ones.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel
{
	public class DBCleanPlane : ENMSelectable
	{
		private List<DatabaseRecord> points;

		/// <summary>
		/// Pending deleted flag for each entry of points, by the same index; getModifiedPoints
		/// compares it with each record's own flag.
		/// </summary>
		private bool[] deleted;

		/// <summary>
		/// Depth minus surface height for each point, in cm. It is computed once in the
		/// constructor, so reClean only has to compare numbers.
		/// </summary>
		private double[] planeDistance_cm;

		/// <summary>
		/// Three floats per point (E, N, depth), taken relative to pointsCenter_cm so that large
		/// coordinates keep their precision after the cast to float.
		/// </summary>
		private float[] xyz;

		private byte[] rgb;

		private EVector3D pointsCenter_cm;

		private byte[] color_good = new byte[3]
		{
			0,
			255,
			0
		};

		private byte[] color_bad = new byte[3]
		{
			(byte)255,
			(byte)0,
			(byte)0
		};

		/// <summary>
		/// Number of entries with deleted set. reClean keeps it in step by adding or subtracting
		/// one for each flip.
		/// </summary>
		private int _numBad;

		public List<EVector3D> regionLine;

		public double minz_cm;

		public double maxz_cm;

		/// <summary>
		/// Four bounding-box corners lifted onto the surface. It stays null after a failed fit or
		/// an out-of-memory abort, and create checks for that.
		/// </summary>
		private List<EVector3D> displayPlane;

		/// <summary>
		/// Plane origin: x and y come from the first outline point, and z is the fitted height
		/// there.
		/// </summary>
		private EVector3D Pc;

		/// <summary>
		/// Va.z and Vb.z hold the plane's slopes along E and N.
		/// </summary>
		private EVector3D Va;

		private EVector3D Vb;

		/// <summary>
		/// Set only in triangle mode; while it is non-null, planeZ uses it instead of the plane.
		/// </summary>
		private TinSurvey ts;

		public int numGood => points.Count - _numBad;

		public int numBad => _numBad;

		/// <summary>
		/// Fits z = c0 + c1*dx + c2*dy, with dx and dy measured from the first point, by summing
		/// the normal-equation matrix and right-hand side and multiplying by the inverse. It
		/// returns false for fewer than three points or when no inverse exists. Example: (0,0,10),
		/// (100,0,20), (0,100,10) give slopes 0.1 and 0 and Pc.z 10. In triangle mode the outline
		/// becomes a single TIN contour instead, and no plane is fitted.
		/// </summary>
		private bool calcPlane(List<EVector3D> points_cm, bool triangleMode)
		{
			if (points_cm.Count < 3)
			{
				return false;
			}
			if (triangleMode)
			{
				ts = new TinSurvey();
				List<List<EVector3D>> list = new List<List<EVector3D>>();
				list.Add(points_cm);
				ts.LoadContours(list, null);
			}
			else
			{
				EMatrix3D eMatrix3D = new EMatrix3D();
				EVector3D rhs = new EVector3D();
				Pc = new EVector3D(points_cm[0]);
				for (int i = 0; i < points_cm.Count; i++)
				{
					double weight = 1.0;
					double dx = points_cm[i].x - Pc.x;
					double dy = points_cm[i].y - Pc.y;
					eMatrix3D[0, 0] += weight * weight;
					eMatrix3D[0, 1] += weight * dx;
					eMatrix3D[0, 2] += weight * dy;
					eMatrix3D[1, 1] += dx * dx;
					eMatrix3D[1, 2] += dx * dy;
					eMatrix3D[2, 2] += dy * dy;
					rhs.x += weight * points_cm[i].z;
					rhs.y += dx * points_cm[i].z;
					rhs.z += dy * points_cm[i].z;
				}
				// Only the upper triangle was accumulated; mirroring it completes the symmetric
				// matrix.
				eMatrix3D[1, 0] = eMatrix3D[0, 1];
				eMatrix3D[2, 0] = eMatrix3D[0, 2];
				eMatrix3D[2, 1] = eMatrix3D[1, 2];
				eMatrix3D = eMatrix3D.Inverse();
				if (eMatrix3D == null)
				{
					return false;
				}
				// coefficients.x is the height at Pc, while .y and .z are the slopes along E and
				// N.
				EVector3D coefficients = eMatrix3D * rhs;
				Va = new EVector3D(1.0, 0.0, coefficients.y);
				Vb = new EVector3D(0.0, 1.0, coefficients.z);
				Pc.z = coefficients.x;
			}
			return true;
		}

		/// <summary>
		/// Height of the surface at (e,n). With Pc=(0,0,10), Va.z=0.1 and Vb.z=0, the point (50,30)
		/// gives 15.
		/// </summary>
		private double planeZ(double e, double n)
		{
			if (ts != null)
			{
				return ts.GetDTMZ(e, n);
			}
			return (e - Pc.x) * Va.z + (n - Pc.y) * Vb.z + Pc.z;
		}

		/// <summary>
		/// Returns the instance only if a surface was built (displayPlane or ts is non-null);
		/// otherwise it returns null.
		/// </summary>
		public static DBCleanPlane create(List<EVector3D> points_cm, DBSurvey sur, bool triangleMode)
		{
			DBCleanPlane dBCleanPlane = new DBCleanPlane(points_cm, sur, triangleMode);
			if (dBCleanPlane.displayPlane != null)
			{
				return dBCleanPlane;
			}
			if (dBCleanPlane.ts != null)
			{
				return dBCleanPlane;
			}
			return null;
		}

		private DBCleanPlane(List<EVector3D> points_cm, DBSurvey sur, bool triangleMode)
			: base("CleanPlane")
		{
			if (triangleMode)
			{
				// Repeats the first point to close the ring, which also adds it to the caller's
				// list.
				points_cm.Add(points_cm[0]);
				// The outline is resampled at cell spacing, draped on the survey's Minimum
				// surface, gap-filled, smoothed and thinned to a tenth of a cell before it becomes
				// the TIN contour.
				points_cm = Geometry.interpolatePolyline(points_cm, sur.tree.db.cellSize, keepOriginalPoints: false, horizontal: true);
				sur.GetDTMZ(points_cm, "Minimum", 0, points_cm.Count - 1, sur.tree.db.cellSize, null);
				Geometry.InterpolateInvalid_z(points_cm);
				points_cm = Geometry.Smooth(points_cm, 4, 2);
				points_cm = Geometry.SimplifyPolyline(points_cm, (double)sur.tree.db.cellSize * 0.1);
			}
			if (!calcPlane(points_cm, triangleMode))
			{
				displayPlane = null;
				return;
			}
			regionLine = Geometry.scale(points_cm, 1.0);
			displayPlane = buildDisplayPlane(points_cm);
			EPolygon2D poly = new EPolygon2D(points_cm);
			try
			{
				// Deleted points are loaded along with accepted ones, so reClean can restore
				// points as well as remove them; filtered points are left out.
				points = sur.tree.db.getPointsInBoundary(poly, includeAccepted: true, includeDeleted: true, includeFiltered: false);
				deleted = new bool[points.Count];
				planeDistance_cm = new double[points.Count];
				xyz = new float[points.Count * 3];
				rgb = new byte[points.Count * 3];
				EBoundingBox eBoundingBox = new EBoundingBox();
				for (int i = 0; i < points.Count; i++)
				{
					DatabaseRecord rec = points[i];
					planeDistance_cm[i] = rec.depth_cm - planeZ(rec.E_cm_asInteger, rec.N_cm_asInteger);
					eBoundingBox.Add(rec.ToEVector3D_m());
				}
				// The box is built in metres, so its centre is multiplied by 100 to return to cm.
				pointsCenter_cm = eBoundingBox.Center * 100.0;
				for (int j = 0; j < points.Count; j++)
				{
					DatabaseRecord databaseRecord = points[j];
					xyz[j * 3] = (float)((double)databaseRecord.E_cm - pointsCenter_cm.x);
					xyz[j * 3 + 1] = (float)((double)databaseRecord.N_cm - pointsCenter_cm.y);
					xyz[j * 3 + 2] = (float)((double)databaseRecord.depth_cm - pointsCenter_cm.z);
					rgb[j * 3] = color_good[0];
					rgb[j * 3 + 1] = color_good[1];
					rgb[j * 3 + 2] = color_good[2];
				}
				// Every point starts good, to match the all-false deleted array, even if its
				// record is already deleted.
				_numBad = 0;
			}
			catch (OutOfMemoryException)
			{
				EMessageBox.Show("This cleaning operation is about to run out of memory.\nOperation Aborted...");
				// Clearing both surfaces makes create return null.
				displayPlane = null;
				ts = null;
				return;
			}
			GlobalSingleton.LogMessage("Cleaning " + points.Count + " points..");
		}

		/// <summary>
		/// Corner order is (xmin,ymin), (xmax,ymin), (xmin,ymax), (xmax,ymax).
		/// </summary>
		private List<EVector3D> buildDisplayPlane(List<EVector3D> v)
		{
			EBoundingBox eBoundingBox = new EBoundingBox();
			eBoundingBox.Add(v);
			return new List<EVector3D>
			{
				new EVector3D(eBoundingBox.xmin, eBoundingBox.ymin, planeZ(eBoundingBox.xmin, eBoundingBox.ymin)),
				new EVector3D(eBoundingBox.xmax, eBoundingBox.ymin, planeZ(eBoundingBox.xmax, eBoundingBox.ymin)),
				new EVector3D(eBoundingBox.xmin, eBoundingBox.ymax, planeZ(eBoundingBox.xmin, eBoundingBox.ymax)),
				new EVector3D(eBoundingBox.xmax, eBoundingBox.ymax, planeZ(eBoundingBox.xmax, eBoundingBox.ymax))
			};
		}

		/// <summary>
		/// Histogram of depth-minus-surface distances rounded to whole cm; for example, depth 1234
		/// over a surface at 1230.6 adds 3. Returns null when there are no points.
		/// </summary>
		public Histogram calcHistogram()
		{
			if (points == null)
			{
				return null;
			}
			if (points.Count == 0)
			{
				return null;
			}
			Histogram histogram = new Histogram();
			foreach (DatabaseRecord point in points)
			{
				int data = (int)Math.Round((double)point.Depth_cm_asInteger - planeZ(point.E_cm_asInteger, point.N_cm_asInteger));
				histogram.add(data);
			}
			return histogram;
		}

		/// <summary>
		/// A point is bad when its distance lies outside [min_cm, max_cm], so the bounds themselves
		/// count as good. Only points that change state are recoloured and counted. For example,
		/// with the band -20..20, a distance of 25 becomes bad and -20 stays good.
		/// </summary>
		public void reClean(double min_cm, double max_cm)
		{
			for (int i = 0; i < points.Count; i++)
			{
				double distance = planeDistance_cm[i];
				bool isBad = distance < min_cm || max_cm < distance;
				if (isBad != deleted[i])
				{
					deleted[i] = isBad;
					byte[] pointColor = (isBad ? color_bad : color_good);
					rgb[i * 3] = pointColor[0];
					rgb[i * 3 + 1] = pointColor[1];
					rgb[i * 3 + 2] = pointColor[2];
					_numBad += (isBad ? 1 : (-1));
				}
			}
			minz_cm = min_cm;
			maxz_cm = max_cm;
		}

		public override string GetTypeName()
		{
			return "DBCleanPlane";
		}

		/// <summary>
		/// Copies the pending flags into the records and returns only the records that differed.
		/// Calling it again without a reClean in between returns an empty list.
		/// </summary>
		internal List<DatabaseRecord> getModifiedPoints()
		{
			List<DatabaseRecord> list = new List<DatabaseRecord>(points.Count);
			for (int i = 0; i < points.Count; i++)
			{
				if (points[i].deleted != deleted[i])
				{
					points[i].deleted = deleted[i];
					list.Add(points[i]);
				}
			}
			return list;
		}
	}
}
