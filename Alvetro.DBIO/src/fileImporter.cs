/*
 * Imports one survey file into a model database as multibeam points plus per-head side-scan
 * rasters. The constructor invalidates the maps that cover the file's old raw points and then
 * deletes those points. Execute opens the indexer wr before base.Execute, and addScan and
 * hubAddSideScan write to it, so they only work between that point and wr.done(). Each multibeam
 * ping becomes attributed DatabaseRecords, feeds a TVG accumulator for its head and passes through
 * the scan filters. Side-scan samples become integer arrays that are averaged into intensity,
 * angle and range grids for each head. After reading, Execute locks the database and stores scan
 * infos, side-scan images, TVG maps and NaviEdit block times; the buffer classes at the end supply
 * reusable conversion arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using SelroNor;

using Alvetro.MGeodesy;

using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;

using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Utils;

using Alvetro.Common.DTM.Maps.Indexers;
using Alvetro.DBIO.Filtering;
using static Alvetro.DBIO.ModelImporterSettings;
using CaltaTec;
using Alvetro.Common.AlertCenter;

namespace Alvetro.DBIO
{
  public class fileImporter : BaseFileImporter, ISurveyReader
  {
    /// <summary>
    /// Holds every message added through AddExecuteMessage, joined by single spaces.
    /// </summary>
    public string ExecuteMessage { get { return executeMessage; } }
    /// <summary>
    /// Becomes true once any message is added as an error and is never reset.
    /// </summary>
    public bool HasErrorMessage { get { return hasErrorMessage; } }

    #region Data structures
    /// <summary>
    /// Exists only while Execute runs: it is created before base.Execute and set to null after
    /// done().
    /// </summary>
    private dbRawPointIndexer wr;
    private commitMapData cmd;
    /// <summary>
    /// Model cell size in centimetres; bestCellSize_m divides the same unit by 100.
    /// </summary>
    private int cellSize;
    private int fileID;
    /// <summary>
    /// Attribute schema of this file; addScan adds attributes to it on demand.
    /// </summary>
    private AttributesInfo header;
    private NaviModelBaseDB db;

    List<List<DatabaseRecord>> dbPoints = new List<List<DatabaseRecord>>();

    /// <summary>
    /// Keyed by head id, with Item1 for intensity, Item2 for angle and Item3 for range; entries are
    /// created lazily in hubAddSideScan and started in Execute.
    /// </summary>
    Dictionary<int, Tuple<sideScanImageImporter, sideScanImageImporter, sideScanImageImporter>> sideScanDicImporter = new Dictionary<int, Tuple<sideScanImageImporter, sideScanImageImporter, sideScanImageImporter>>();

    /// <summary>
    /// hubAddSideScan applies these three stages to every side-scan ping in a fixed order:
    /// normalize, nadir cutoff, normalize again.
    /// </summary>
    private readonly INormalizeFilter _normalizeScanFilter = new NormalizeNullFilter();
    private readonly INadirCutoffFilter _nadirCutoffFilter = new NadirCutoffNullFilter();
	  private readonly INormalizeFilter _nadirNormalizeFilter = new NormalizeNullFilter();

    private string executeMessage = string.Empty;
    private bool hasErrorMessage = false;
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public fileImporter(NaviModelBaseDB db, string fn, int fileID, SimpleGeodesy geo, List<ScanFilterBase> filter, bool needIntensity, SourceTransform transform)
      : base(fn, geo, filter)
    {
      this.db = db;
      cellSize = db.cellSize;

      cmd = new commitMapData(db);
      // Maps are invalidated while the old points still exist, because invalidation iterates them;
      // only then are they deleted.
      foreach (var chunk in db.pointDB.iteratePoints(new int[] { fileID }, null))
      {
        cmd.invalidateMaps(chunk);
      }
      db.pointDB.deleteRawPoints(fileID);

      this.fileID = fileID;
      // Read after the deletion, so addScan extends the schema that belongs to this fileID.
      header = db.pointDB.GetAttributesInfo(fileID);
      // Laser input is not wanted, which matches the empty addLaser.
      needLaser = false;
      needMultibeam = true;
      this.needIntensity = needIntensity;
      // -1 means there is no separate intensity cell size, so the ratio is 1. With cellSize 100
      // and cellSizeIntensity 25 it is 4.0, which gives side-scan pixels of 25 cm.
      this.IntensityResolution = db.cellSizeIntensity == -1 ? 1 : 1.0 * cellSize / db.cellSizeIntensity;
      this.transform = transform;

      // One TVG map for each head 0 to 3; addScan skips heads of 4 or more.
      for (int k = 0; k < tvgmap.Length; k++)
      {
        tvgmap[k] = new TvgMap();
      }
    }


    public commitMapData GetCommitMapData()
    {
      return cmd;
    }

    public List<List<DatabaseRecord>> GetDbPoints()
    {
      return dbPoints;
    }

    /// <summary>
    /// Scan index, time and head of one ping; addScan collects these and Execute writes them while
    /// the database is locked.
    /// </summary>
    struct scanInfo
    {
      public scanInfo(int index, uint time, uint head)
      {
        this.index = index;
        this.time = time;
        this.head = head;
      }
      public int index;
      public uint time;
      public uint head;
    }
    List<scanInfo> scanInfos = new List<scanInfo>();

    public override void Execute()
    {
      // Created before reading, because the scan and side-scan callbacks write into it.
      wr = NaviModelBaseDB.createIndexer(db, fileID);
      try
      {
        base.Execute();
        RobotDiagnostics.log("NK431", fn + " (1)");
      }
      catch (Exception e)
      {
        // A read failure is recorded as an error, raised as an alert and logged. The early return
        // skips wr.done() and every database write below.
        String message = "Error reading file, exception message: " + e.Message;
        AddExecuteMessage(message, true);
        AlertAbout.Error("59547134", e.Message, null);
        ECrashLog.sLogMessage(message);
        return;
      }

      wr.done();
      wr = null;

      RobotDiagnostics.log("NK431", fn + " (2)");

      // The finally block releases this lock even if one of the writes throws.
      db.MonitorLockDB();
      RobotDiagnostics.log("NK431", fn + " (3)");
      try
      {
        db.setExternalPath(fileID, fn);

        // A failure to read the NaviEdit block is recorded as an error, but the scan info,
        // side-scan and TVG writes still run.
        if (fn.StartsWith("naviedit://"))
        {
          try
          {
            NaviEditBlock b = NEDBAccess.openBlock(fn, false);
            DateTime s = b.StartTime;
            DateTime e = b.EndTime;
            // Times are stored as text with millisecond precision.
            db.setNEBlockStartTime(fileID, s.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            db.setNEBlockEndTime(fileID, e.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            db.setNEReportSize(fileID, b.getReport().numLines.ToString());
          }
          catch (Exception e)
          {
            String message = "Unable to connect to NaviEdit Database " + fn + ". NaviEdit block start and end time cannot be set in the NaviModel database. Error: " + e.Message;
            AddExecuteMessage(message, true);
            ECrashLog.sLogMessage(message);
          }
        }

        foreach (scanInfo scanInfo in scanInfos)
        {
          db.setScanInfo(fileID, scanInfo.index, scanInfo.time, scanInfo.head);
        }

        foreach (var si in sideScanDicImporter)
        {
          // Each head's three images are imported into the model at db.FileName, and each is named
          // after the source file.
          si.Value.Item1.Start(db.FileName, fn);
          si.Value.Item2.Start(db.FileName, fn);
          si.Value.Item3.Start(db.FileName, fn);
        }

        for (int k = 0; k < tvgmap.Length; k++)
        {
          // Only heads whose map received at least one sample are stored.
          if (tvgmap[k].hasdata)
          {
            db.setBackscatterTvgMap(fileID, k, tvgmap[k].asString());
          }
        }
      }
      finally
      {
        db.MonitorUnLockDB();
      }

      RobotDiagnostics.log("NK431", fn + " (4)");
    }

    TvgMap[] tvgmap = new TvgMap[4];
    /// <summary>
    /// Reused for every scan and cleared at the start of addScan.
    /// </summary>
    List<DatabaseRecord> v = new List<DatabaseRecord>();


    #region Scan import and filtering
    /// <summary>
    /// Advanced only when filters run, so filters see scans numbered from 1.
    /// </summary>
    private uint _scanCount = 0;
	  /// <summary>
	  /// Advanced only when a scan reaches the indexer. A scan that a filter drops leaves it
	  /// unchanged, so the next scan gets the same index.
	  /// </summary>
	  private int scanIndex = 0;
    /// <summary>
    /// Head of the most recent multibeam scan; hubAddSideScan also uses it to choose the image set.
    /// </summary>
    uint head;
	  /// <summary>
	  /// Appends with a space separator: adding "A" and then "B" gives "A B". The error flag stays
	  /// set once it is raised.
	  /// </summary>
	  private void AddExecuteMessage(string message, bool isError)
	  {
		  if (executeMessage.Length > 0)
			  executeMessage = executeMessage + " ";
		  executeMessage = executeMessage + message;

		  if (isError)
			  hasErrorMessage = true;
	  }

    public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
    {
      // Converts amplitude to decibels in the caller's array, for example 100 becomes 40 dB. A
      // value of 0 gives negative infinity, and negative values give NaN.
      if (hacks.convert_backscatter_to_db && backscatter != null)
      {
        for (int i = 0; i < backscatter.Length; i++)
        {
          double ext_BS = backscatter[i];
          double ext_BSdB = 20 * Math.Log10(ext_BS);
          backscatter[i] = (float)ext_BSdB;
        }
      }
      this.head = headid;

      // A scan info is skipped only when both time and head equal uint.MaxValue.
      if (time != uint.MaxValue || head != uint.MaxValue)
      {
        scanInfos.Add(new scanInfo(scanIndex, time, head));
      }

      EAttribute backscatterA = null;
      EAttribute qualityA = null;
      EAttribute rangesecA = null;
      EAttribute angledegA = null;

      // Scan and beam index attributes are always created. The others are created only when their
      // array is given, and once created they stay in the header.
      EAttribute scanIndexA = header.GetOrCreateAttributeInt(AttributesInfo.scanIndex);
      EAttribute beamIndexA = header.GetOrCreateAttributeInt(AttributesInfo.beamIndex);

      if (backscatter != null)
      {
        backscatterA = header.GetOrCreateAttributeFloat(AttributesInfo.backscatter);
      }

      if (quality != null)
      {
        qualityA = header.GetOrCreateAttributeFloat(AttributesInfo.quality);
      }
      if (range_sec != null)
      {
        rangesecA = header.GetOrCreateAttributeFloat(AttributesInfo.range_sec);
      }
      if (angle_deg != null)
      {
        angledegA = header.GetOrCreateAttributeFloat(AttributesInfo.angle_deg);
      }

      v.Clear();
      // One buffer sized for nbeams is shared by the scan's records, and each record uses slot bi.
      AttributesBuffer buffer = new AttributesBuffer(nbeams, header);

      for (int bi = 0; bi < nbeams; bi++)
      {
        // Converts centimetres to metres, so 12345 cm becomes 123.45 m.
        DatabaseRecord newDBP = new DatabaseRecord(x_cm[bi] * 0.01, y_cm[bi] * 0.01, z_cm[bi] * 0.01, buffer, bi);

        newDBP.SetIntValue(scanIndexA, scanIndex);
        newDBP.SetIntValue(beamIndexA, bi);

        if (backscatterA != null)
        {
          newDBP.SetFloatValue(backscatterA, backscatter[bi]);
        }
        if (qualityA != null)
        {
          newDBP.SetFloatValue(qualityA, quality[bi]);
        }
        if (rangesecA != null)
        {
          newDBP.SetFloatValue(rangesecA, range_sec[bi]);
        }
        if (angledegA != null)
        {
          newDBP.SetFloatValue(angledegA, angle_deg[bi]);

        }

        if (deleted != null)
        {
          newDBP.deleted = deleted[bi];
        }
        if (filtered != null)
        {
          newDBP.ne_filtered = filtered[bi];
        }

        v.Add(newDBP);
      }

      // Because head is unsigned, this tests head below 4. Only beams that are neither deleted nor
      // filtered feed the TVG map, and only when backscatter, range and angle are all present.
      if (head >= 0 && head < tvgmap.Length && backscatter != null && range_sec != null && angle_deg != null)
      {
        TvgMap map = tvgmap[head];
        for (int bi = 0; bi < nbeams; bi++)
        {
          bool del = deleted != null && deleted[bi];
          bool filt = filtered != null && filtered[bi];
          if (del || filt) continue;
          map.add(angle_deg[bi], range_sec[bi], backscatter[bi]);
        }
      }

      // Each filter receives the previous filter's output. A null result drops the whole scan: no
      // points are written, no maps are invalidated and scanIndex does not advance.
      if (_filters != null && _filters.Count > 0)
      {
        ScanToFilter scan = new ScanToFilter(v, ++_scanCount);
        foreach (var filt in _filters)
        {
          scan = filt.DoFilter(scan);
          if (scan == null)
          {
            return;
          }
        }
        v = scan.DbRawPoints;
      }

      // Surviving points go to the indexer, and the maps they touch are marked for recomputation.
      wr.addPoints(v);
      db.InvalidateMaps(cmd, v);

      scanIndex++;
    }

    #endregion

    public override void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
    {
    }

    #region Wrapper function for generic sidescan extraction code

    /// <summary>
    /// One reusable buffer per column. Each returned array is overwritten by the next addSideScan
    /// call.
    /// </summary>
    ibuffer h0 = new ibuffer();
    ibuffer h1 = new ibuffer();
    ibuffer h2 = new ibuffer();
    ibuffer h3 = new ibuffer();
    ibuffer h4 = new ibuffer();

    /// <summary>
    /// Positions and intensity are truncated to integers. Range in seconds times 1e6 gives
    /// microseconds, so 0.0125 becomes 12500. Angle times 1e6 gives microdegrees, so 45.5 becomes
    /// 45500000. Null inputs stay null.
    /// </summary>
    public override void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg)
    {
      int[] x = h0.toArrayInt(x_cm, nPoints, 0, 1);
      int[] y = h1.toArrayInt(y_cm, nPoints, 0, 1);
      int[] i = h2.toArrayInt(intensity, nPoints, 0, 1);
      int[] rsec = h3.toArrayInt(range_sec, nPoints, 0, 1000000);
      int[] a = h4.toArrayInt(angle_deg, nPoints, 0, 1000000);
      this.hubAddSideScan(nPoints, x, y, i, rsec, a);
    }

    #endregion


    /// <summary>
    /// Accumulates the side-scan intensity, angle and range samples of one ping
    /// into the raster importers of the current head.
    /// </summary>
    void hubAddSideScan(int nPoints, int[] x_cm, int[] y_cm, int[] intensity, int[] range_usec, int[] angle_udeg)
    {
      intensity = _normalizeScanFilter.NormalizeIntensity(nPoints, x_cm, y_cm, intensity, range_usec, angle_udeg);
      
	    // The cutoff stage can replace the arrays and change nPoints by reference, so the second
	    // normalization works on its output.
	    _nadirCutoffFilter.NadirCutoffFilter(ref nPoints, ref x_cm, ref y_cm, ref intensity, ref range_usec, ref angle_udeg);
	    intensity = _nadirNormalizeFilter.NormalizeIntensity(nPoints, x_cm, y_cm, intensity, range_usec, angle_udeg);

      Tuple<sideScanImageImporter, sideScanImageImporter, sideScanImageImporter> ssI;
      // The set is created on the first ping of a head. Its pixel size is cellSize divided by
      // IntensityResolution and truncated, so 100 / 4 gives 25 cm.
      if (!sideScanDicImporter.TryGetValue((int)head, out ssI))
      {
        sideScanImageImporter ssII = new sideScanImageImporter((int)(cellSize / IntensityResolution), ".sidescanI" + head, false);
        sideScanImageImporter ssAA = new sideScanImageImporter((int)(cellSize / IntensityResolution), ".sidescanA" + head, false);
        sideScanImageImporter ssRR = new sideScanImageImporter((int)(cellSize / IntensityResolution), ".sidescanR" + head, false);
        
        ssI = new Tuple<sideScanImageImporter, sideScanImageImporter, sideScanImageImporter>(ssII, ssAA, ssRR);
        sideScanDicImporter.Add((int)head, ssI);
      }

      for (int i = 0; i < nPoints; i++)
      {
        int X = x_cm[i];
        int Y = y_cm[i];

        // Samples with int.MinValue or at exactly (0,0) are ignored.
        if (X != int.MinValue && Y != int.MinValue && (X != 0 || Y != 0))
        {
          // Each present value adds to the running mean of the pixel it falls in.
          if (intensity != null)
            ssI.Item1.getPixel(X, Y).addVal(intensity[i]);

          if (angle_udeg != null)
            ssI.Item2.getPixel(X, Y).addVal(angle_udeg[i]);

          if (range_usec != null)
            ssI.Item3.getPixel(X, Y).addVal(range_usec[i]);

          wr.expandBoundingBox(X, Y); //so we can display the side scan in the 3d view
        }
      }
    }

    /// <summary>
    /// Running mean of the values that fall in one pixel. Adding 10 and 11 gives V 21 and N 2, so
    /// getVal returns 10 after truncation.
    /// </summary>
    public class ssPoint
    {
      public double V = 0;

      public int N = 0;

      /// <summary>
      /// Tilføj en værdi, idet V opdateres med sig selv, samt den 
      /// porterede værdi, mens der herefter tælles et på N.
      /// </summary>
      /// <param name="i">Værdi der skal følges V</param>
      public void addVal(int i)
      {
        V += i;
        N += 1;
      }

      public int getVal()
      {
        // int.MinValue marks an empty pixel, the same marker that createTile and downscale use.
        if (N == 0) return int.MinValue;
        return (int)(V / N);
      }
    }

    /// <summary>
    /// Klassen sideScanImporter, som kun bruges lokalt til lagring.
    /// </summary>
    public class sideScanImporter : GeoImporter
    {
      /// <summary>
      /// Pixel size in centimetres; a pixel index is a centimetre coordinate divided by this.
      /// </summary>
      public int cellSize;

      /// <summary>
      /// Averaging cells keyed by pixel index, filled through sideScanImageImporter.setPixel.
      /// </summary>
      public QuadMap<ssPoint> pts = new QuadMap<ssPoint>(null);

      /// <summary>
      /// Extent in metres; setPixel only ever enlarges it.
      /// </summary>
      public EBoundingBox bb = new EBoundingBox();

      public override EBoundingBox getBoundingBox_m()
      {
        return this.bb;
      }

      /// <summary>
      /// Hvis noget i den indgående bounding box (bb_cm) berører det nuværende, returneres
      /// true, ellers false.
      /// </summary>
      /// <param name="bb_cm">Den nye bounding box, som skal checkes</param>
      /// <returns>True, hvis den nye overlapper, ellers false</returns>
      public override bool Touch2D(EBoundingBox bb_cm)
      {
        // Floors centimetre bounds to pixel indices and passes the maxima plus one. With cellSize
        // 25, a bound from 60 to 99 becomes 2 to 4.
        long x0 = (long)(Math.Floor(bb_cm.xmin / cellSize));
        long y0 = (long)(Math.Floor(bb_cm.ymin / cellSize));
        long x1 = (long)(Math.Floor(bb_cm.xmax / cellSize));
        long y1 = (long)(Math.Floor(bb_cm.ymax / cellSize));
        return pts.touch2d(x0, y0, x1 + 1, y1 + 1);
      }

      /// <summary>
      /// The tile origin becomes pixel indices and the tile is filled row by row, with int.MinValue
      /// where there is no cell. The result is null when no cell exists anywhere in the tile.
      /// </summary>
      public override int[] createTile(double E_cm, double N_cm, long pixelSize_cm, int nPixels)
      {
        int[] values = new int[nPixels * nPixels];
        int x0 = (int)(E_cm / pixelSize_cm);
        int y0 = (int)(N_cm / pixelSize_cm);
        int i = 0;
        bool atLeastOneValidPixel = false;
        for (int yy = 0; yy < nPixels; yy++)
        {
          for (int xx = 0; xx < nPixels; xx++)
          {
            ssPoint point = pts.getPixel(x0 + xx, y0 + yy);
            int val = int.MinValue;
            if (point != null)
            {
              val = point.getVal();
              atLeastOneValidPixel = true;
            }
            values[i] = val;
            i++;
          }
        }
        if (!atLeastOneValidPixel)
          return null;
        return values;
      }

      public override double bestCellSize_m()
      {
        // Centimetres to metres, so 25 becomes 0.25.
        return (double)cellSize / 100;
      }

      public override int bestRasterTileSize()
      {
        return 64;
      }

      /// <summary>
      /// Each destination pixel is the integer mean of the values in a 2x2 source block that are
      /// not int.MinValue. For 10, 20, missing and 31 the result is 61 / 3 = 20. A block with
      /// nothing, or a null src, gives int.MinValue. Rows keep stride width, and writes start at
      /// offset.
      /// </summary>
      protected override void downscale(int[] src, int[] dst, int offset, int width)
      {
        for (int yy = 0; yy < width / 2; yy++)
        {
          for (int xx = 0; xx < width / 2; xx++)
          {
            int count = 0;
            int sum = 0;
            // p starts at the top-left of the block, steps right, moves down one row to the left
            // cell, then steps right again.
            int p = xx * 2 + yy * 2 * width;
            if (src != null)
            {
              if (src[p] != int.MinValue) { sum += src[p]; count += 1; }
              p += 1;
              if (src[p] != int.MinValue) { sum += src[p]; count += 1; }
              p += width - 1;
              if (src[p] != int.MinValue) { sum += src[p]; count += 1; }
              p += 1;
              if (src[p] != int.MinValue) { sum += src[p]; count += 1; }
            }
            if (count == 0)
              dst[xx + yy * width + offset] = int.MinValue;
            else
            {
              sum /= count;
              dst[xx + yy * width + offset] = sum;
            }
          }
        }
      }
    }

    /// <summary>
    /// private class sideScanImageImporter
    /// </summary>
    private class sideScanImageImporter : GridImageImporter
    {
      private bool _applyNormalization;

      /// <summary>
      /// Stores one ping; beamData clones the arrays so later changes to the caller's arrays do not
      /// alter it.
      /// </summary>
      public void AddScan(int np, uint head, int[] x, int[] y, int[] val)
      {
        scanList.Add(new beamData(np, head, x, y, val));
      }

      private class beamData
      {
        public int nPoints;
        public uint nHead;
        public int[] x_cm;
        public int[] y_cm;
        public int[] i;

        public beamData(int np, uint head, int[] x, int[] y, int[] val)
        {
          this.nPoints = np;
          this.nHead = head;
          this.x_cm = (int[])x.Clone();
          this.y_cm = (int[])y.Clone();
          this.i = (int[])val.Clone();
        }
      }

      /// <summary>
      /// For one head, keeps a sum and a count for each sample index across scans. A longer scan
      /// extends both lists with zeros.
      /// </summary>
      private class intensitynormalizationTempData
      {
        private List<double> summationValue = new List<double>();
        private List<int> indexCount = new List<int>();
        private int scanCount = 0;
        public uint headNr;

        public void addScan(int[] intensityArray)
        {
          scanCount++;
          if (intensityArray.Length > summationValue.Count)
          {
            for (int i = summationValue.Count; i < intensityArray.Length; i++)
            {
              summationValue.Add(0);
              indexCount.Add(0);
            }
          }
          for (int i = 0; i < intensityArray.Length; i++)
          {
            indexCount[i]++;
            summationValue[i] += intensityArray[i];
          }
        }

        public double getTotalAverage()
        {
          // Mean over every sample of every scan of the head. With no samples this is 0/0, which
          // is NaN.
          return summationValue.Sum() / indexCount.Sum();
        }

        public double getCorrectedIntensity(int index)
        {
          // Mean at one sample index across scans, or 0 beyond the longest scan.
          if (summationValue.Count > index)
            return summationValue[index] / indexCount[index];
          else
            return 0;
        }
      }

      /// <summary>
      /// The first pass accumulates per-head statistics. The second pass shifts each sample by the
      /// head's overall mean minus the mean at its index: overall 50 and index mean 40 add 10. The
      /// result is truncated to an integer.
      /// </summary>
      private void normalizeIntensity()
      {
        List<intensitynormalizationTempData> temp = new List<intensitynormalizationTempData>();
        foreach (beamData scan in scanList)
        {
          intensitynormalizationTempData tmpScan = temp.FirstOrDefault(item => item.headNr == scan.nHead);
          if (tmpScan == null)
          {
            tmpScan = new intensitynormalizationTempData();
            tmpScan.headNr = scan.nHead;
            tmpScan.addScan(scan.i);
            temp.Add(tmpScan);
          }
          else
          {
            tmpScan.addScan(scan.i);
          }
        }

        foreach (beamData scan in scanList)
        {
          intensitynormalizationTempData tmpScan = temp.FirstOrDefault(item => item.headNr == scan.nHead);
          if (tmpScan != null)
          {
            double scanAverage = tmpScan.getTotalAverage();
            for (int i = 0; i < scan.nPoints; i++)
            {
              double newVal = scanAverage - tmpScan.getCorrectedIntensity(i);
              scan.i[i] = (int)(scan.i[i] + newVal);
            }
          }
        }
      }

      /// <summary>
      /// The one GeoImporter handed to the base class; it owns the pixel grid that getPixel fills.
      /// </summary>
      private sideScanImporter ssi = new sideScanImporter();
      private List<beamData> scanList = new List<beamData>();
      string fileName;
      /// <summary>
      /// cellSize is in centimetres, and fn is the suffix appended to the source file name.
      /// </summary>
      public sideScanImageImporter(int cellSize, string fn, bool applyNormalization = false)
        : base(null, null)
      {
        fileName = fn;
        ssi.cellSize = cellSize;
        _applyNormalization = applyNormalization;
      }

      public void Start(string DBFile, string file)
      {
        // Both values must be set before base.Start, because openModelDB reads them.
        this.DBFile = DBFile;
        this.importFile = file;
        base.Start();
      }

      /// <summary>
      /// Opens the model at DBFile and gets a file id named after the last backslash-separated part
      /// of the source path plus the suffix. For example, C:\data\a.all with .sidescanI0 gives
      /// a.all.sidescanI0. Any exception yields null.
      /// </summary>
      protected override Alvetro.Common.DTM.NaviModelBaseDB openModelDB(GeoImporter imp, string fn, ref int fileID)
      {
        try
        {
          NaviModelDB modelDB = new NaviModelDB(new BlobPackerFactory(), DBFile);
          var ss = importFile.Split('\\');
          fileID = modelDB.getFileID(ss[ss.Length - 1] + fileName, true);
          return modelDB;
        }
        catch (Exception)
        { }
        return null;
      }

      protected override GeoImporter createImporter(string fileName, progressCallback cb)
      {
        return ssi;
      }
      /// <summary>
      /// Pixel indices use integer division, so 260 cm at cellSize 25 gives 10. A missing cell is
      /// created and registered, so callers can always call addVal.
      /// </summary>
      public ssPoint getPixel(int E, int N)
      {
        int x0 = E / ssi.cellSize;
        int y0 = N / ssi.cellSize;
        ssPoint point = ssi.pts.getPixel(x0, y0);
        if (point == null)
        {
          point = new ssPoint();
          setPixel(E, N, point);
        }
        return point;
      }

      public void setPixel(int E, int N, ssPoint p)
      {
        // Grows the extent in metres from the centimetre position before it is reduced to a pixel
        // index.
        ssi.bb.Add(E * 0.01, N * 0.01, 0);
        E = E / ssi.cellSize;
        N = N / ssi.cellSize;
        ssi.pts.setPixel(E, N, p);
      }
    }

    /// <summary>
    /// This reader has no settings: the caption is "N.A.", the settings object is null, AddSettings
    /// and AddTransform do nothing, and MF is null.
    /// </summary>
    public bool HasReaderSettings()
    {
      return false;
    }

    public ModelImporterSettings.IModelImporterSettings CreateSettings(out string settingsCaption)
    {
      settingsCaption = "N.A.";
      return null;
    }

    public void AddSettings(ModelImporterSettings.IModelImporterSettings settings)
    {
    }


    public System.Windows.Forms.Form MF { get { return null; } }

    public void AddTransform(SourceTransform transform)
    {

    }
  }


  /// <summary>
  /// class dbuffer
  /// </summary>
  public class dbuffer
  {
    /// <summary>
    /// Starts at 400 entries and is replaced by a larger array when len exceeds it. Callers get
    /// this array itself, which may be longer than len and is overwritten by the next call on the
    /// same instance.
    /// </summary>
    double[] k = new double[400];

    public unsafe double[] copy(double* a, int len, int offset, double scale)
    {
      // A null pointer yields null and leaves the buffer unchanged.
      if ((IntPtr)a == IntPtr.Zero) return null;
      if (len > k.Length) k = new double[len];
      for (int i = 0; i < len; i++)
      {
        // Applies offset before scale: 2.5 with offset 1 and scale 10 gives 35.
        k[i] = (a[i] + offset) * scale;
      }
      return k;
    }
    public double[] copy(double[] a, int len, int offset, double scale)
    {
      if (a == null) return null;
      if (len > k.Length) k = new double[len];
      for (int i = 0; i < len; i++)
      {
        k[i] = (a[i] + offset) * scale;
      }
      return k;
    }

    public double[] copy(float[] a, int len, int offset, double scale)
    {
      if (a == null) return null;
      if (len > k.Length) k = new double[len];
      for (int i = 0; i < len; i++)
      {
        k[i] = (a[i] + offset) * scale;
      }
      return k;
    }

    public unsafe double[] copy(int* a, int len, int offset, double scale)
    {
      if ((IntPtr)a == IntPtr.Zero) return null; if (len > k.Length) k = new double[len];
      for (int i = 0; i < len; i++)
      {
        k[i] = (a[i] + offset) * scale;
      }
      return k;
    }
  }

  /// <summary>
  /// public class fbuffer
  /// </summary>
  public class fbuffer
  {
    /// <summary>
    /// Growable reusable output shared by every copy and bits call on the instance.
    /// </summary>
    float[] k = new float[400];

    public unsafe float[] copy(float* a, int len)
    {
      if ((IntPtr)a == IntPtr.Zero) return null;
      if (len > k.Length) k = new float[len];
      for (int i = 0; i < len; i++)
      {
        k[i] = a[i];
      }
      return k;
    }
    public unsafe float[] copy(ushort* a, int len)
    {
      if ((IntPtr)a == IntPtr.Zero) return null;
      if (len > k.Length) k = new float[len];
      for (int i = 0; i < len; i++)
      {
        k[i] = a[i];
      }
      return k;
    }

    /// <summary>
    /// Extracts numbits bits starting at bit startbit, counted from the least significant bit, and
    /// needs startbit plus numbits to be at most 8. With 0xBC, startbit 2 and numbits 3, the shifts
    /// give 0xE0 and then 7.
    /// </summary>
    public unsafe float[] bits(byte* a, int len, int startbit, int numbits)
    {
      if ((IntPtr)a == IntPtr.Zero) return null;
      if (len > k.Length) k = new float[len];
      int shiftBackRight = 8 - numbits - startbit;   // ensure that we don't get more bits out than requested. 
      int shiftLeft = (8 - numbits);
      for (int i = 0; i < len; i++)
      {
        byte val = a[i];
        // Byte compound shifts truncate to 8 bits; that truncation is what discards the higher
        // bits.
        val <<= shiftBackRight;                   // shift back right to drop leftover bits at beginning; now we have at most numBits
        val >>= shiftLeft;                      // shift right to make it the number we asked for
        k[i] = val;
      }
      return k;
    }
  }

  /// <summary>
  /// Same reuse rules as dbuffer. Results are truncated toward zero after (value + offset) * scale,
  /// so 0.0125 with scale 1000000 gives 12500.
  /// </summary>
  public class ibuffer
  {
    int[] k = new int[400];

    public unsafe int[] toArrayInt(double* a, int len, int offset, int scale)
    {
      if ((IntPtr)a == IntPtr.Zero) return null;
      if (len > k.Length) k = new int[len];
      for (int i = 0; i < len; i++)
      {
        k[i] = (int)((a[i] + offset) * scale);
      }
      return k;
    }
    public int[] toArrayInt(double[] a, int len, int offset, int scale)
    {
      if (a == null) return null;
      if (len > k.Length) k = new int[len];
      for (int i = 0; i < len; i++)
      {
        k[i] = (int)((a[i] + offset) * scale);
      }
      return k;
    }
    public int[] toArrayInt(float[] a, int len, int offset, int scale)
    {
      if (a == null) return null;
      if (len > k.Length) k = new int[len];
      for (int i = 0; i < len; i++)
        k[i] = (int)((a[i] + offset) * scale);
      return k;
    }

    public unsafe int[] toArrayInt(float* a, int len, int offset, int scale)
    {
      if ((IntPtr)a == IntPtr.Zero) return null;
      if (len > k.Length) k = new int[len];
      for (int i = 0; i < len; i++)
        k[i] = (int)((a[i] + offset) * scale);
      return k;
    }

    public unsafe int[] toArrayInt(int* a, int len, int offset, int scale)
    {
      if ((IntPtr)a == IntPtr.Zero) return null;
      if (len > k.Length) k = new int[len];
      for (int i = 0; i < len; i++)
        k[i] = (a[i] + offset) * scale;
      return k;
    }

    public unsafe int[] toArrayInt(ushort* a, int len, int offset, int scale)
    {
      if ((IntPtr)a == IntPtr.Zero) return null;
      if (len > k.Length) k = new int[len];
      for (int i = 0; i < len; i++)
        k[i] = (a[i] + offset) * scale;
      return k;
    }
  }

  /// <summary>
  /// Returns the internal array, grown to at least len; earlier contents are not cleared.
  /// </summary>
  public class ubuffer
  {
    uint[] k = new uint[400];

    public uint[] getBuffer(int len)
    {
      if (len > k.Length) k = new uint[len];
      return k;
    }
  }

  public class bbuffer
  {
    bool[] k = new bool[400];

    /// <summary>
    /// Tests bit n of each flag byte: n = 3 gives mask 8, so 0x0C yields true and 0x04 yields
    /// false.
    /// </summary>
    public unsafe bool[] bit(byte* flags, int n, int len)
    {
      if ((IntPtr)flags == IntPtr.Zero) return null;
      if (len > k.Length) k = new bool[len];
      byte bit = (byte)(1 << n);
      for (int i = 0; i < len; i++)
      {
        k[i] = ((flags[i] & bit) != 0);
      }
      return k;
    }
  }
}
