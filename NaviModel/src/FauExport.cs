/*
 * Builds a thinned export: accepted points from one or more point databases are binned into square
 * cells of a given size, each cell keeps its lowest-Z point, and the survivors are written to a
 * file as fixed-size binary records. A Stats object carries the cell and visited-point counts to
 * onMegaFauDone, which reports the covered area and the share of points kept.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
   public class FauExport
   {
      public class Stats
      {
         /// <summary>
         /// Number of distinct cells that received at least one point, which equals the number of
         /// records written.
         /// </summary>
         public int numcells;
         public int totalpointsvisited;
         public double cellsize_m;
      }

      private class MF
      {
         public double e, n;
         /// <summary>
         /// Starts far above any real Z so the first point placed in a cell always replaces it.
         /// </summary>
         public double z = 1e300;
      }

      /// <summary>
      /// exports a grid of "cellsize_m" cells, selecting the shallowest point from each cell.
      /// The points are not guaranteed to belong to the same file
      /// </summary>
      public static Stats exportMegaFau(NaviModelBaseDB db, double cellsize_m, String fn, progressCallback cb)
      {
         // Convenience overload that treats a single database as a one-item list.
         return exportMegaFau(new List<NaviModelBaseDB>() { db }, cellsize_m, fn, cb);
      }
      public static Stats exportMegaFau(List<NaviModelBaseDB> vdb, double cellsize_m, String fn, progressCallback cb)
      {
         SplitProgress split = new SplitProgress("Mega fau", cb);
         int numpixels = 0;
         int totalpointsvisited = 0;
         // Cells are shared across all databases, so a cell hit by two databases still yields one
         // record, holding the lowest Z from either.
         QuadMap<MF> mf = new QuadMap<MF>(null);
         for (int i = 0; i < vdb.Count; i++)
         {
            var db = vdb[i];
            // Each database gets its own progress stage, passed the cumulative fraction (i + 1) /
            // count; with four databases the second passes 0.5.
            split.startStage((1 + i) / (double)vdb.Count);
            foreach (var vp in db.pointDB.iteratePoints(split.cb))
            {
               foreach (DatabaseRecord p in vp)
               {
                  // Rejected points are skipped before counting, so totalpointsvisited counts
                  // accepted points only.
                  if (!p.IsAccepted)
                     continue;
                  totalpointsvisited++;
                  int tx, ty;
                  Geometry.calculateMapCell_(p.X, p.Y, cellsize_m, out tx, out ty);
                  var prev = mf.getPixel(tx, ty);
                  // A cell is created on its first point and counted once, so numpixels tracks
                  // distinct cells rather than points.
                  if (prev == null)
                  {
                     prev = new MF();
                     mf.setPixel(tx, ty, prev);
                     numpixels++;
                  }
                  // Strict comparison keeps the first point seen when two points in a cell share
                  // the same lowest Z.
                  if (p.Z < prev.z)
                  {
                     prev.e = p.X;
                     prev.n = p.Y;
                     prev.z = p.Z;
                  }
               }
            }
         }

         BinaryWriter bw = new BinaryWriter(new FileStream(fn, FileMode.Create));
         var fw = new FauWriter(bw);
         // Every occupied cell is passed to the writer once, in whatever order the QuadMap
         // iterates.
         mf.iterateValues(fw.write);
         bw.Close();
         return new Stats()
         {
            numcells = numpixels,
            totalpointsvisited = totalpointsvisited,
            cellsize_m = cellsize_m,
         };
      }

      private class FauWriter
      {
         private BinaryWriter bw;
         public FauWriter(BinaryWriter bw)
         {
            this.bw = bw;
         }
         /// <summary>
         /// Each record is 24 bytes: three 4-byte ints holding coordinates and depth floored to
         /// hundredths, a zero 4-byte beam id, a zero 2-byte intensity and six zero single-byte
         /// fields. Flooring rounds towards negative infinity, so a depth of -1.234 becomes -124.
         /// </summary>
         internal void write(int x, int y, MF c)
         {
            int north_cm = (int)Math.Floor(c.e * 100);
            int east_cm = (int)Math.Floor(c.n * 100);
            int depth_cm = (int)Math.Floor(c.z * 100);
            int beamid = 0;
            short intensity = 0;
            sbyte qualityCode = 0;
            sbyte propCode = 0;
            byte backscatter = 0;
            sbyte ne_pointQuality = 0;
            sbyte ne_sessionStatus = 0;
            byte ne_backscatter = 0;

            bw.Write(east_cm);
            bw.Write(north_cm);
            bw.Write(depth_cm);
            bw.Write(beamid);
            bw.Write(intensity);
            bw.Write(qualityCode);
            bw.Write(propCode);
            bw.Write(backscatter);
            bw.Write(ne_pointQuality);
            bw.Write(ne_sessionStatus);
            bw.Write(ne_backscatter);
         }
      }
      /// <summary>
      /// Dialog model for the export, holding the output file name and a cell size defaulting to
      /// 100.
      /// </summary>
      public class MegaFauSettings : Host
      {
         public ExportFileName fn = new ExportFileName();
         public double cellsize_m = 100;
         public void ExposeGui(Handler v)
         {
            // The error text is computed from the value when the GUI is built, flagging zero or
            // negative cell sizes.
            v.DoubleWithXYUnit("Cell size", ref cellsize_m, 1, cellsize_m <= 0 ? "Value must be positive" : null);
            fn.ExposeGui(v);
         }

      }
      public static void onMegaFauDone(string fn, Stats stats)
      {
         // Area assumes every cell is fully covered: 50 cells of 100 give 50 × 100 × 100 = 500000
         // square units.
         string areastat = EUtil.FormatWithAreaUnit(stats.numcells * stats.cellsize_m * stats.cellsize_m);
         var pct = getpct(stats);
         EUtil.showFileReadyMessage(fn, "Mega fau export", false, false, stats.numcells + " points exported (" + pct + "%), covering " + areastat, MessageIcon.Information);
      }

      private static string getpct(Stats stats)
      {
         // Percentage of visited accepted points that became records, to three significant digits;
         // with zero visited points the double division yields NaN rather than throwing.
         return Geometry.formatSignificantDigits(100d * stats.numcells / stats.totalpointsvisited, 3);
      }
   }
}
