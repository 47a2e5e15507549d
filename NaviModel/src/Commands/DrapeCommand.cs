/*
 * Drapes polylines onto survey surfaces by setting each vertex's z from the surfaces. All vertices
 * are scaled to the resolution grid, marked with the nWaterDepth marker, and queried against every
 * surface. Points that stay unresolved are retried on DB surveys at coarser cell sizes. Each
 * polyline's missing z values are then interpolated, resolved points are lifted by
 * distance_above_cm along the camera's up direction, and all points are scaled back. allPoints
 * holds the same vertex objects as vPolylines, so these changes show in the returned polylines.
 */
using System.Linq;

namespace NaviModel.Commands
{
   using Alvetro.Common.MGeometry;
   using Alvetro.Utils;
   using System.Collections.Generic;

   using DTMHeight = Alvetro.Common.Utils.DTMHeight;

   public class DrapeCommand : Command
   {
      public double distance_above_cm;
      private List<Surface> surfaces;
      public List<List<EVector3D>> vPolylines;
      private double resolution_m = 1;

      public DrapeCommand(List<BaseSurvey> vSurveys, List<List<EVector3D>> vPolylines, double resolution_m,
         double distance_above_cm)
         : base("Drape to surface")
      {
         surfaces = vSurveys.Select(k => new Surface(k)).ToList();
         this.vPolylines = vPolylines;
         this.distance_above_cm = distance_above_cm;
         this.resolution_m = resolution_m;
      }

      private class Sorter : IComparer<EVector3D>
      {
         public int Compare(EVector3D x, EVector3D y)
         {
            return x.z.CompareTo(y.z);
         }
      }

      public override void Execute()
      {
         var allPoints = new List<EVector3D>();

         foreach (var polyline in vPolylines)
            allPoints.AddRange(polyline);

         foreach (var eVector3D in allPoints)
         {
            // Scale factor is 100 times resolution_m; for example, 0.5 m gives 50, undone later by
            // 1/50.
            eVector3D.Scale(100.0 * resolution_m);
            eVector3D.z = DTMHeight.nWaterDepth;
         }

         var nLast = allPoints.Count;
         // At most ten passes. Pass 0 queries every surface, later passes only DB surveys, so the
         // loop stops once no DB survey remains.
         for (var iscale = 0; iscale < 10; iscale++)
         {
            var SurfaceCount = 0;
            foreach (var surface in surfaces)
            {
               if (iscale == 0 || surface.isDBSurvey)
               {
                  var cellsize = surface.GetCellsize();
                  // Cell size grows by a factor of 4 per pass; for example, a base of 2 gives 2, 8
                  // and then 32.
                  for (var i = 0; i < iscale; i++)
                     cellsize *= 4;

                  var vPoints = new List<EVector3D>(nLast);

                  // Copies are queried so that resetting them to the marker does not erase z
                  // values found by an earlier surface. Only found values are copied back, so a
                  // later surface overrides an earlier one where both hit.
                  for (var i = 0; i < nLast; i++) vPoints.Add(new EVector3D(allPoints[i]));

                  for (var i = 0; i < vPoints.Count; i++) vPoints[i].z = DTMHeight.nWaterDepth;

                  surface.GetDTMZ(vPoints, 0, nLast - 1, cellsize, progress);

                  for (var i = 0; i < vPoints.Count; i++)
                     if (vPoints[i].z != DTMHeight.nWaterDepth)
                        allPoints[i].z = vPoints[i].z;

                  SurfaceCount++;
               }
            }

            if (SurfaceCount == 0)
               break;

            // Sorts only the points queried this pass, by z. The leading run still equal to the
            // marker becomes the set queried next pass, so this relies on the marker sorting
            // before every real z value.
            allPoints.Sort(0, nLast, new Sorter());
            nLast = 0;
            for (; nLast < allPoints.Count; nLast++)
               if (allPoints[nLast].z != DTMHeight.nWaterDepth)
                  break;

            // Zero means no point is left unresolved.
            if (nLast == 0)
               break;
         }

         foreach (var polyline in vPolylines)
         {
            // Gaps are filled along each polyline first. Only points no longer holding the marker
            // are lifted.
            Geometry.InterpolateInvalid_z(polyline, DTMHeight.nWaterDepth);
            foreach (var p in polyline)
               if (p.z != DTMHeight.nWaterDepth)
                  p.z += distance_above_cm * GlobalSingleton.glp.Camera.GetUpDirection();
         }

         var dScale = 1.0 / (100.0 * resolution_m);
         foreach (var eVector3D in allPoints)
         {
            // Points still holding the marker after interpolation get z 0 before being scaled
            // back.
            if (eVector3D.z == DTMHeight.nWaterDepth)
               eVector3D.z = 0.0;
            eVector3D.Scale(dScale);
         }

         OnCommandCompleted(vPolylines);
      }

      private void progress(double d)
      {
         OnProgressChanged(d, "Measuring Depth");
      }
   }
}
