/*
 * Measures how far each point of a second line lies from a reference line given as points v0 with
 * a value per point in vs, and returns one DistanceRecord per point that has a match.
 * DistanceToReference projects each point onto a CurvedAxis built from the reference.
 * FromAllToAllMethod matches both ways through ETouchTree nearest-segment searches. Both methods
 * refresh all views before returning their records.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using Alvetro.Utils;
using MGeod = Alvetro.MGeodesy;
using OpenTK.Graphics.OpenGL;


namespace NaviModel {
  class DistanceToReference : DistanceMethod {
    public override List<DistanceRecord> calc(List<EVector3D> v0, List<double> vs, List<EVector3D> v1) {
      List<DistanceRecord> x = new List<DistanceRecord>();
      EVector2D testPoint;
      // The axis carries vs, so the along value it returns is in the same units as vs.
      CurvedAxis ax = new CurvedAxis(v0, vs);

      foreach (EVector3D p in v1) {
        CurvedAxis.AlongPoint ap = ax.findNearestAlong(p, true);
        // Points with no usable nearest position on the axis are left out, so the result can be
        // shorter than v1.
        if (ap != null && ap.alongPoint != null && ap.planeNormal != null) {
          // The plane sits at the nearest axis point with the axis normal there, so the 2D x of p
          // is its sideways offset from the reference.
          EPlaneCoordinateSystem pcs = new EPlaneCoordinateSystem(ap.alongPoint, ap.planeNormal);
          testPoint = pcs.to2D(p);
          DistanceRecord dr = new DistanceRecord();
          dr.p0 = ap.alongPoint;
          dr.p1 = p;
          // X is the along-axis value, and Y is the sideways offset taken from the plane x
          // coordinate.
          dr.xy = new EVector2D(ap.s, testPoint.x);
          x.Add(dr);
        }
      }

      GlobalSingleton.updateAllViews();

      return x;
    }
  }

  class FromAllToAllMethod : DistanceMethod {

    public override List<DistanceRecord> calc(List<EVector3D> v0, List<double> vs, List<EVector3D> v1) {
      List<DistanceRecord> drs = new List<DistanceRecord>();
      int ii = 0;
      double t = 0;

      // First pass: each v1 point is matched to the nearest segment of v0.
      ETouchTree tt0 = new ETouchTree(v0, 1);
      //test from the other points
      foreach (var p in v1) {

        tt0.FindNearestAlong(p * 100, null, out ii, out t);
        // A t outside 0..1 means the nearest spot lies beyond the segment ends, so that point is
        // skipped.
        if (!(t < 0 || t > 1)) {
          EVector3D pnext = tt0.m_vPoints[ii];
          EVector3D pt = (tt0.m_vPoints[ii + 1] - pnext) * t + pnext;
          // vs is interpolated with the same t as the position. For example, vs 0 and 5 with t =
          // 0.4 gives s = 2.
          double s = (vs[ii + 1] - vs[ii]) * t + vs[ii];
          // This is a signed offset along the unit hatcw of the segment, measured from the v0
          // point pt toward the v1 point p.
          double dist = (tt0.m_vPoints[ii + 1] - pnext).hatcw().normalize().dot(p - pt);

          DistanceRecord dr = new DistanceRecord();
          dr.p0 = pt;
          dr.p1 = p;
          dr.xy = new EVector2D(s, dist);
          drs.Add(dr);
        }//eo cleaned results
      }

      // Second pass: each v0 point is matched to the nearest segment of v1, so records from both
      // directions end up in one list.
      ETouchTree tt1 = new ETouchTree(v1, 1);
      //test from the other points
      for (int i = 0; i < v0.Count; i++) {
        var p = v0[i];
        // Here s needs no interpolation, because p is itself a v0 record.
        double s = vs[i];

        tt1.FindNearestAlong(v0[i] * 100, null, out ii, out t);
        if (!(t < 0 || t > 1)) {
          EVector3D pnext = tt1.m_vPoints[ii];
          EVector3D pt = (tt1.m_vPoints[ii + 1] - pnext) * t + pnext;
          // pt - p points from v0 to v1, which keeps the sign convention of the first pass.
          double dist = (tt1.m_vPoints[ii + 1] - pnext).hatcw().normalize().dot(pt - p);
          DistanceRecord dr = new DistanceRecord();
          dr.p0 = p;
          dr.p1 = pt;
          dr.xy = new EVector2D(s, dist);
          drs.Add(dr);
        }//eo cleaned results
      }

      GlobalSingleton.updateAllViews();

      return drs;
    }
  }
}
