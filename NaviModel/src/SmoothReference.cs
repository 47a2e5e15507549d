/*
 * Measures offsets between a reference track v0 and a second line v1 against a smoothed copy of
 * the reference. calc smooths v0 and uses a CurvedAxis of the result only for plane normals and
 * range checks. The actual offsets are found by cutting the unsmoothed polylines with planes
 * normal to that axis. calc stores the smoothed points, and DrawGL draws them afterwards, so
 * nothing is drawn before the first calc.
 */
using System.Windows.Forms;
using SelroNor;
using CaltaTec;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using OpenTK.Graphics.OpenGL;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;

namespace NaviModel {
  class SmoothReference : DistanceMethod {
    /// <summary>
    /// Passed to Geometry.smooth as the strength. The grid entry for it has 1 as a limit argument.
    /// </summary>
    private int smooth_strength = 2;
    /// <summary>
    /// Set by each calc and read only by DrawGL.
    /// </summary>
    List<EVector3D> smoothed;
    /// <summary>
    /// When true, calc also measures from every reference record, not only from the v1 points.
    /// </summary>
    bool measureReferenceRecords = false;

    override public void GetDynamicGrid(dynamicGridContent dgc) {
      // The second argument of each entry matches the field name, so renaming a field needs the
      // matching grid string changed too.
      dgc.addInt("Smooth", "smooth_strength", "", 1, "");
      dgc.addBool("Measure at reference records", "measureReferenceRecords", "");
    }
    override public void Serialize(ESerializer ser) {
      // The saved keys are "Smooth" and "MeasureAtReferenceRecords"; the defaults 3 and false
      // apply when a key is missing.
      ser.SerializeInt(ref smooth_strength, "Smooth", 3);
      ser.SerializeBool(ref measureReferenceRecords, "MeasureAtReferenceRecords", false);
    }
    override public bool isDirty() {
      // Both settings are passed to DirtyCheck, so they are the values that decide whether the
      // method reports a change.
      return DirtyCheck.begin(this, "k").
        add(smooth_strength).
        add(measureReferenceRecords).
        isDirty();
    }
    
    override public List<DistanceRecord> calc(List<EVector3D> v0, List<double> vs, List<EVector3D> v1) {
      List<DistanceRecord> drs = new List<DistanceRecord>();

      //Smoothing
      smoothed = Geometry.smooth(v0, smooth_strength);
      // The axis is built without vs, so its along values do not carry the record values. Those
      // are taken from vs by index below.
      CurvedAxis ax = new CurvedAxis(smoothed);

      //Create secant polyline and start measuring at each rec
      if (measureReferenceRecords) {
        EPolyline3D evaluatedPath = new EPolyline3D(v1);
        int nrCrossing = 0;
        double fracCrossing = 0;
        for (int i = 0; i < v0.Count; i++) {
          EVector3D p = v0[i];
          CurvedAxis.AlongPoint ap = ax.findNearestAlong(p);
          if (ap != null && ap.alongPoint != null && ap.planeNormal != null) {
            // frac outside 0..1 means the record lies beyond the ends of the smoothed axis, so no
            // record is made for it.
            if (ap.frac >= 0 && ap.frac <= 1) {//main path is in the range of the secant path
              // The plane passes through the record, scaled by 100 as in the other calls here,
              // with the smoothed axis normal there. Cutting v1 with it gives the matching point.
              EPlaneCoordinateSystem pcs = new EPlaneCoordinateSystem(p * 100, ap.planeNormal);
              EVector3D testPoint = evaluatedPath.planeIntersection2D(pcs, out nrCrossing, out fracCrossing);
              if (testPoint != null) {
                //Push back results
                double dist = ap.planeNormal.hatcw().dot(testPoint - p);
                DistanceRecord dr = new DistanceRecord();
                dr.p0 = p;
                dr.p1 = testPoint;
                dr.xy = new EVector2D(vs[i], dist);
                drs.Add(dr);
              }
            }//not in range, may be error or part of a cross.
          }
        }
      }

      
      EPolyline3D strippedPath = new EPolyline3D(v0);
      int nrCrossingStripped = 0;
      double fracCrossingStripped = 0;
      //Run through secant polyline and measure at each point
      foreach (EVector3D p in v1) {
        CurvedAxis.AlongPoint ap = ax.findNearestAlong(p);
        if (ap != null && ap.alongPoint != null && ap.planeNormal != null) {
          if (ap.frac >= 0 && ap.frac <= 1) {//intersecting point normal in the range of the secant path
            //plane coord is normal to the curve
            EPlaneCoordinateSystem pcs = new EPlaneCoordinateSystem(p * 100, ap.planeNormal);

            //the itersection of the secant curve and the stripped curve using the plane coord
            EVector3D testPoint = strippedPath.planeIntersection2D(pcs, out nrCrossingStripped, out fracCrossingStripped);

            if (testPoint != null) {

              // p - testPoint again points from v0 toward v1, so both passes share one sign
              // convention.
              double dist = ap.planeNormal.hatcw().dot(p - testPoint);
              // For example, vs values 10 and 12 at the crossed segment with a fraction of 0.25
              // give a time of 10.5.
              double time = (vs[nrCrossingStripped + 1] - vs[nrCrossingStripped]) * fracCrossingStripped + vs[nrCrossingStripped];
              DistanceRecord dr = new DistanceRecord();
              dr.p0 = testPoint;
              dr.p1 = p;
              dr.xy = new EVector2D(time, dist);
              drs.Add(dr);

            }

          }
        }
      }

      return drs;
    }

    override public void DrawGL(GLParameters glp) {
      if (smoothed != null) {
        // The current colour is saved first so that the yellow set here does not carry over into
        // later drawing.
        GL.PushAttrib(AttribMask.CurrentBit);
        GL.Color3(0.8, 0.8, 0);
        GL.Begin(PrimitiveType.LineStrip);
        foreach (EVector3D p in smoothed) {
          // Points are scaled by 100 and shifted by the camera target, matching the coordinates
          // the view draws in.
          eGl.glVertex(p* 100 - glp.Camera.TargetENZ_cm);
        }
        GL.End();
        eGl.PopAttributes();
      }
    }
  }

  
}
