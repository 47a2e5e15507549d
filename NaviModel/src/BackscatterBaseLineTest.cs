/*
 * Builds one check set per leaf folder of a tree for backscatter data: a fresh database file, an
 * info image and two rendered backscatter maps. The caller picks a target folder, then a
 * background task walks the leaf folders one at a time. For each folder, makeImage imports the
 * folder's blocks into a new database and waits for the global command queue to settle. It then
 * derives a display range from the backscatter histogram and renders the raw and equalized maps
 * through saveImage, which writes a crossed placeholder image whenever rendering gives up.
 */
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroNor;

namespace NaviModel
{
  internal class BackscatterBaseLineTest
  {
    /// <summary>
    /// Returns without doing anything when GetUserFolder yields null. Otherwise it hands every leaf
    /// folder under root, and root itself if it has no subfolders, to a background task.
    /// </summary>
    public static void onMakeBackscatterImages(NEFolder root)
    {
      string folder =
        Alvetro.Utils.EUtil.GetUserFolder("Select target folder", "Make backscatter images", "BsFolder", "c:\\temp");
      if (folder == null) return;
      startMakeImages(collectLeafFolders(root), folder);
    }

    private static List<NEFolder> collectLeafFolders(NEFolder root)
    {
      List<NEFolder> list = new List<NEFolder>();
      collectFolders(root, list);
      return list;
    }

    /// <summary>
    /// Depth-first walk that appends, in child order, each folder with no NEFolder children, so
    /// only folders at the bottom of the tree get images.
    /// </summary>
    private static void collectFolders(NEFolder f, List<NEFolder> leafs)
    {
      List<NEFolder> children = f.GetChildren<NEFolder>();
      if (!children.Any())
      {
        leafs.Add(f);
      }
      else
      {
        foreach (var folder in children)
        {
          collectFolders(folder, leafs);
        }
      }
    }

    private static void startMakeImages(List<NEFolder> v, string targetdir)
    {
      // The task is started and not awaited, so this returns at once; any failure only shows up in
      // the log.
      Task.Run((Action) (() => { makeimages_task(v, targetdir); }));
    }

    /// <summary>
    /// Catches exceptions from the whole batch and logs them with code E7812 so nothing escapes the
    /// background task.
    /// </summary>
    private static void makeimages_task(List<NEFolder> v, string targetdir)
    {
      try
      {
        makeimages_risky(v, targetdir);
      }
      catch (Exception ex)
      {
        GlobalSingleton.LogError("E7812:" + ex.Message);
      }
    }

    private static void makeimages_risky(List<NEFolder> v, string targetdir)
    {
      // Folders are processed one after another on the same task; makeImage catches its own
      // errors, so one bad folder does not stop the rest.
      foreach (NEFolder b in v)
      {
        makeImage(targetdir, b);
      }
    }

    /// <summary>
    /// Writes four files named after the folder label into targetfolder: label.db, label_3.png
    /// (info), label_1_bs.png (raw map) and label_2_eq.png (equalized map). Any exception is logged
    /// as E5139 and the folder is skipped.
    /// </summary>
    private static void makeImage(string targetfolder, NEFolder f)
    {
      try
      {
        string fileLabel = f.GetLabel();
        List<NEBlock> list = f.getSelectables<NEBlock>().ToList();
        // make db
        string tmpdbfn = System.IO.Path.Combine(targetfolder,fileLabel + ".db");
        // Removes any database left from an earlier run so each run starts from an empty file.
        System.IO.File.Delete(tmpdbfn);
        NaviModelDB db = new NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), tmpdbfn);
        // Called before import so both map files the renderer reads later already have ids in the
        // new database.
        db.getFileID(Alvetro.Common.DTM.Maps.Indexers.BackscatterIndexer.s_MapFileName());
        db.getFileID(Alvetro.Common.DTM.Maps.Indexers.BackscatterEqualizedIndexer.s_MapFileName());

        // import to db
        Alvetro.DBIO.ImportOptions options = new Alvetro.DBIO.ImportOptions();
        options.needIntensity = false;
        options.applyScore = false;
        var sg = new Alvetro.MGeodesy.SimpleGeodesy(Alvetro.MGeodesy.Definitions.ReferenceSystem.WGS84_UTM32N);
        var si = new Alvetro.DBIO.DBSurveyImporter(db, sg, options, null, null);
        var lst = list.Select((NEBlock b) => b.getPath().asString()).ToList();
        // Each selectable block in the folder is imported by its path string.
        si.AddFiles(lst, null);
        // The import runs through the global command queue, so this must block until it drains
        // before points are read back.
        waitJobs(si);

        // determine color ranges
        Alvetro.Common.MGeometry.minmax beamMinMax = new Alvetro.Common.MGeometry.minmax();
        Alvetro.Common.MGeometry.Histogram h0 = new Alvetro.Common.MGeometry.Histogram();
        Alvetro.Common.MGeometry.Histogram h0_beam0 = new Alvetro.Common.MGeometry.Histogram();
        // A single pass over all imported points records the beam index range and two histograms
        // of backscatter rounded to whole numbers, one for all beams and one for beam 0 only.
        foreach (var plist in db.pointDB.iteratePoints(null))
        {
          foreach (var p in plist)
          {
            beamMinMax.add(p.beamIndex);
            h0.add((int)Math.Round(p.backscatter));
            if (p.beamIndex == 0)
            {
              h0_beam0.add((int)Math.Round(p.backscatter));
            }
          }
        }


        // make info image
        {
          Font font = Alvetro.Utils.AlvetroFonts.getFont("Roboto", 14);
          Bitmap b = new Bitmap(300, 300);
          Graphics g = Graphics.FromImage(b);
          int y = 0;
          // Row spacing is 1.5 times the font's cap height, truncated to whole pixels.
          int dy = (int)(Alvetro.Utils.FontMetricsCache.getFontMetrics(font, g).caph * 1.5);
          int mv = h0.getMedian(0.5);
          int mv_b0 = h0_beam0.getMedian(0.5);
          int numNonZero = h0.numUniqueValues();
          // Beam count is taken as the highest beam index plus one.
          g.DrawString("beams:" + (beamMinMax.max + 1).ToString(), font, Brushes.Green, 0, y);
          y += dy;
          // Green when the median is above zero, red otherwise (see bsmediangood).
          g.DrawString("bs median:" + mv.ToString(), font, bsmediangood(mv) ? Brushes.Green : Brushes.Red, 0, y);
          y += dy;
          g.DrawString("beam 0 median:" + mv_b0.ToString(), font, bsmediangood(mv_b0) ? Brushes.Green : Brushes.Red,
            0, y);
          y += dy;
          // Red when the histogram holds at most one distinct value, which flags data with no
          // backscatter variation.
          g.DrawString("Values in histogram:" + numNonZero.ToString(), font, numNonZero > 1 ? Brushes.Green : Brushes.Red, 0, y);
          y += dy;

          
          b.Save(targetfolder + "\\" + fileLabel + "_3" + ".png");
          b.Dispose();
          g.Dispose();
        }

        // The values for 0.1 and 0.9 set the palette range. It is centred on their midpoint and
        // widened to 1.5 times their spread. Example: bs10 = -40, bs90 = -20 gives mid = -30 and
        // brange = 10, so from = -45 and to = -15.
        double bs10 = h0.getMedian(0.1);
        double bs90 = h0.getMedian(0.9);
        double mid = (bs10 + bs90) * 0.5;
        double brange = (bs90 - bs10) * 0.5;
        int from = (int)(mid - brange * 1.5);
        int to = (int)(mid + brange * 1.5);

        // render Backscatter map
        {
          // Both maps use the same from/to range, so the raw and equalized images are comparable.
          saveImage(db, "Backscatter.map", from, to, 1000, targetfolder + "\\" + fileLabel + "_1_bs" + ".png");
        }

        // render BackscatterEqualized map
        {
          saveImage(db, "BackscatterEqualized.map", from, to, 1000, targetfolder + "\\" + fileLabel + "_2_eq" + ".png");
        }

        // clean up
        db.disposeSQLite();
      }
      catch (Exception ex)
      {
        GlobalSingleton.LogError("E5139:" + ex.Message);
      }
    }

    /// <summary>
    /// Sixteen grey steps from white at index 0 to black at index 15, with each channel lowered by
    /// 0x11 per step.
    /// </summary>
    private class WhiteToBlack : FixedPalette
    {
      public WhiteToBlack()
      {
        int i = 0;
        colors = new int[16];
        colors[i++] = 0xFFFFFF;
        colors[i++] = 0xEEEEEE;
        colors[i++] = 0xDDDDDD;
        colors[i++] = 0xCCCCCC;
        colors[i++] = 0xBBBBBB;
        colors[i++] = 0xAAAAAA;
        colors[i++] = 0x999999;
        colors[i++] = 0x888888;
        colors[i++] = 0x777777;
        colors[i++] = 0x666666;
        colors[i++] = 0x555555;
        colors[i++] = 0x444444;
        colors[i++] = 0x333333;
        colors[i++] = 0x222222;
        colors[i++] = 0x111111;
        colors[i++] = 0x000000;
      }
    }

    /// <summary>
    /// Base for palettes whose colors are a fixed array. Subclasses must fill colors in their
    /// constructor, since it stays null until then.
    /// </summary>
    private abstract class FixedPalette : IPalette
    {
      public int[] getColors()
      {
        return colors;
      }

      public int getNumColors()
      {
        return getColors().Length;
      }
      protected int[] colors = null;
    }


    /// <summary>
    /// Used only for colouring the info image: a median of zero or below is shown in red.
    /// </summary>
    static bool bsmediangood(int bsmedian)
    {
      return bsmedian > 0;
    }

    private static void saveImage(NaviModelDB db, string mapfn, int palettemin, int palettemax, int mapscale,
      string targetfn)
    {
      // When rendering fails or finds no map tiles, a 64x64 image with a red X is saved in its
      // place, so every expected output file still exists.
      if (!saveImage2(db, mapfn, palettemin, palettemax, mapscale, targetfn))
      {
        //make dummy image
        Bitmap b = new Bitmap(64, 64);
        Graphics g = Graphics.FromImage(b);
        g.DrawLine(Pens.Red, 0, 0, 63, 63);
        g.DrawLine(Pens.Red, 0, 63, 63, 0);

        b.Save(targetfn);
        b.Dispose();
        g.Dispose();
      }
    }

    /// <summary>
    /// Returns false instead of throwing, both when the map has no tiles and on any exception, so
    /// saveImage can substitute a placeholder.
    /// </summary>
    private static bool saveImage2(NaviModelDB db, string mapfn, int palettemin, int palettemax, int mapscale,
      string targetfn)
    {
      try
      {
        // set color mode
        Alvetro.Common.Model.ColorModes.ColorModeBackscatter cmbs = new Alvetro.Common.Model.ColorModes.ColorModeBackscatter();
        cmbs.palette_from = palettemin;
        cmbs.palette_to = palettemax;
        cmbs.mapName = mapfn;
        cmbs.mapScale = mapscale;
        CaltaTec.GLParameters glp = GlobalSingleton.glp;
        CaltaTec.DBTree dba = new CaltaTec.DBTree(db, null);
        // The grey palette and the from/to range decide how backscatter values map to shades in
        // each rendered node.
        dba.m_DrawEnv.pal = new WhiteToBlack();
        dba.m_currentColor = new Alvetro.Common.DTM.Maps.ColorModes.ColMode_Backscatter(cmbs);
        dba.m_currentGeometryMap = new Alvetro.Common.DTM.Maps.GeoMode_AverageDisplayer(db.m_mapInfo);
        dba.m_DrawEnv.glp = glp;
        dba.m_DrawEnv.lightSettings = glp.StaticPar.lightSettings;
        dba.m_DrawEnv.needRawBeams = false;
        dba.m_DrawEnv.contourSettings = null;

        // find block ids for map
        List<int[]> vmaps = db.getMapsByLookup(db.getFileID(mapfn, false), 32);
        // No tiles for this map file means there is nothing to draw.
        if (vmaps.Count == 0) return false;

        // find extents in pixel coordinates
        Alvetro.Common.MGeometry.EBoundingBox bounds = new Alvetro.Common.MGeometry.EBoundingBox();
        int minx = Int32.MaxValue;
        int miny = Int32.MaxValue;
        // Each entry's first two values are tile coordinates, and each tile covers 64x64 pixels.
        // The loop keeps the smallest tile x and y and grows the bounds by each tile's corners.
        foreach (int[] mid in vmaps)
        {
          if (mid[0] < minx) minx = mid[0];
          if (mid[1] < miny) miny = mid[1];
          int x1 = mid[0] * 64;
          int x2 = (mid[0] + 1) * 64;
          int y1 = mid[1] * 64;
          int y2 = (mid[1] + 1) * 64;
          bounds.Add(x1, y1, 0);
          bounds.Add(x2, y2, 0);
        }

        // render in bitmap
        var maxx = (int)bounds.dx;
        var maxy = (int)bounds.dy;
        Bitmap b = new Bitmap(maxx, maxy);
        Graphics g = Graphics.FromImage(b);
        foreach (var mid in vmaps)
        {
          int x = (mid[0] - minx) * 64;
          int y = (mid[1] - miny) * 64;
          // Flips the vertical axis so higher tile y ends up nearer the top. Example: tiles (5,7)
          // and (5,8) with two rows (maxy = 128) put (5,8) at y = 128 - 64 - 64 = 0 and (5,7) at y
          // = 64.
          y = maxy - 64 - y;


          // Each node bitmap is drawn at its tile offset and disposed right away.
          Bitmap b2 = dba.createNodeBitmap(mid);
          g.DrawImage(b2, x, y);
          b2.Dispose();
        }

        b.Save(targetfn);
        b.Dispose();
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }


    /// <summary>
    /// Polls every 500 ms. While the queue has work and the importer's progress value changes, it
    /// logs the progress and resets the counter.
    /// </summary>
    private static void waitJobs(Alvetro.DBIO.DBSurveyImporter si)
    {
      double lastProgress = -1;
      int n = 0;
      while (true)
      {
        // The counter is reset only by a progress change, so the loop ends after ten empty-queue
        // polls since the last change, at least about five seconds.
        if (Alvetro.Utils.ECmdManager.GlobalManager.queueSize() == 0)
        {
          n++;
          if (n == 10)
          {
            break;
          }
        }
        else
        {
          double d = si.getProgress();
          if (d != lastProgress)
          {
            GlobalSingleton.LogMessage("progress:" + d.ToString(CultureInfo.InvariantCulture));
            n = 0;
            lastProgress = d;
          }
        }

        Thread.Sleep(500);
      }

      // Logs final progress 1 once the wait ends, whatever the last polled value was.
      Alvetro.Utils.Log.message("progress:" + 1.ToString());
    }
  }
}
