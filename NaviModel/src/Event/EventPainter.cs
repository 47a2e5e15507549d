using Alvetro.Common.MGeometry;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Event
{
    /// <summary>
    /// class whith process to draw events
    /// </summary>
    public class EventPainter
    {
        /// <summary>
        /// Marks a grid cell without a terrain height; it equals int.MinValue, so it survives the
        /// truncation of z to int.
        /// </summary>
        private const double BAD_HEIGHT = -2147483648.0;

        /// <summary>
        /// draw polyline or geogon with the possibility of draping
        /// </summary>
        /// <param name="Glp">OpenGL parameters</param>
        /// <param name="Location_m">the location of the referenced space in ENZ in meters</param>
        /// <param name="v">set of points in centimeters relative to the target space</param>
        /// <param name="drape">whether or not to drapte the shape on the terrain</param>
        /// <returns>returns draped shape in referenced space</returns>
        public static EBoundingBox drawDrapedPolyline(GLParameters Glp, EVector3D Location_m, List<EVector3D> v, bool drape)
        {
            // Returns null rather than an empty box when there is no reference location or fewer
            // than two points, so callers must check.
            if ((object)Location_m == null) return null;
            if (v == null || v.Count < 2) return null;
            List<EVector3D> draped = EventPainter.getDrapedShape(Location_m, v, drape);
            Glp.DrawPolyline(draped, 1.0);
            EBoundingBox box = new EBoundingBox();
            box.Add(draped);
            return box;
        }

        /// <summary>
        /// Draw the polyline following the mouse
        /// </summary>
        /// <param name="Glp">OpenGL parameters</param>
        /// <param name="v">set of points in centimeters relative to the target space</param>
        /// <param name="closed">whether to close the polyline or not</param>
        /// <param name="drape">whether or not to drapte the shape on the terrain</param>
        public static void drawRubberbandPolylineToMouse(GLParameters Glp, IList<EVector3D> v, bool closed, bool drape)
        {
            // Works on a copy so adding the mouse point and closing point never changes the
            // caller's list.
            List<EVector3D> vt = v.ToList();
            EVector3D vrel = MouseTouchInfo.Position_cm;
            if ((object)vrel != null) vt.Add(vrel);
            // Closing only makes sense with at least three points, for example two clicks plus the
            // mouse.
            if (closed && vt.Count > 2) vt.Add(v[0]);
            // Points are already in cm in the camera space, so a zero location adds no offset.
            List<EVector3D> vd = EventPainter.getDrapedShape(new EVector3D(), vt, drape);
            EVector3D offset_cm = Glp.Camera.TargetENZ_cm;
            // Lifts the line by a thousandth of the camera distance along the up direction, e.g.
            // 5000 cm away gives 5 cm, so it stays above the terrain.
            double dz = Glp.Camera.CameraDistance_cm * 0.001 * Glp.Camera.GetUpDirection();
            eGl.BeginLineStrip();
            foreach (EVector3D p in vd)
                if (p.z > BAD_HEIGHT)
                    eGl.glVertex(p.x - offset_cm.x, p.y - offset_cm.y, (p.z - offset_cm.z + dz));
            eGl.End();
        }

        /// <summary>
        /// draping a polyline shape
        /// </summary>
        /// <param name="location_m">the location of the referenced space in ENZ in meters</param>
        /// <param name="vrel_cm">the coretes of the polyline in cm in the referenced space</param>
        /// <param name="drape">whether or not to drapte the shape on the terrain</param>
        /// <returns></returns>
        public static List<EVector3D> getDrapedShape(EVector3D location_m, List<EVector3D> vrel_cm, bool drape)
        {
            List<EVector3D> draped = new List<EVector3D>();
            if (vrel_cm == null) return draped;
            if (vrel_cm.Count < 2) return draped;      // polylines only.
          
            draped = new List<EVector3D>();
            // Location is in meters and points in cm, so e.g. x = 12.5 m adds 1250 cm.
            double offx = location_m.x * 100.0;
            double offy = location_m.y * 100.0;
            double offz = location_m.z * 100.0;
            foreach (EVector3D p in vrel_cm)
                draped.Add(new EVector3D(p.x + offx, p.y + offy, p.z + offz));     // relEZ in cm -> ENZ in cm in specified reference point

            if (drape)
            {
                BaseSurvey bs = GlobalSingleton.DataModel.GetSurvey();
                if ((object)bs != null)
                {
                    int gridsize_cm = bs.GetCellsize();
                    // A zero cell size would make interpolation by grid step impossible, so
                    // draping is skipped and the shifted shape returned.
                    if (gridsize_cm != 0)
                    {
                        List<List<EVector3D>> vloops = Alvetro.Common.MGeometry.Geometry.getLoops(draped);
                        // A single segment, or a shape with no loops found, is draped as one loop.
                        if (draped.Count == 2 || vloops.Count == 0)
                            vloops = new List<List<EVector3D>>() { draped };      // treat polyline as geogon
                        for (int i = 0; i < vloops.Count; i++)
                        {
                            // Inserts points at roughly one per grid cell so the outline follows
                            // the terrain between original vertices.
                            vloops[i] = Alvetro.Common.MGeometry.Geometry.interpolatePolylineKeepOriginalPoints(vloops[i], gridsize_cm, true);
                            
                            bs.GetDTMZ(vloops[i], gridsize_cm, null);
                            foreach (EVector3D v in vloops[i])
                                v.z = (int)v.z; // make it look as if we had read this height
                            // With no height at all, the loop is flattened to the reference height
                            // instead of interpolating from nothing.
                            if (allbad(vloops[i]))
                                for (int j = 0; j < vloops[i].Count; j++)
                                    vloops[i][j].z = location_m.z * 100.0; // hasn't had a bad one replaced. Therefore unknown or no data.
                            else
                                Alvetro.Common.MGeometry.Geometry.InterpolateInvalid_z(vloops[i], BAD_HEIGHT);
                        }
                        // Loops are concatenated back into one list, so separate loops end up
                        // joined in the result.
                        draped = new List<EVector3D>();
                        for (int i = 0; i < vloops.Count; i++)
                            draped.AddRange(vloops[i]);
                    }
                }
            }
            return draped;
        }

        /// <summary>
        /// True also for an empty list.
        /// </summary>
        private static bool allbad(List<EVector3D> v)
        {
            foreach (EVector3D q in v)
                if (q.z != BAD_HEIGHT) return false;
            return true;
        }
    }
}
