/*
 * Serves a terrain survey's surface selection, property-grid rows, height queries, point
 * iteration, cleaning sessions and context menus. Most members work on the survey's tree and its
 * point database and do nothing, or return an empty or sentinel result, when the tree is absent.
 * The active surface is held as a name in the view settings; getGeometryMapDisplayer turns that
 * name into a displayer for drawing, height sampling and the grid. Points inside a polygon flow
 * through iteratePointsInPolygon into a DBPointHandler, which can stop the walk early. A cleaning
 * session runs from openCleaningGui through onCleanOk, a queued commit and commitEnd, to
 * onCleanClose, with tree.m_Clean holding the active session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GDAL;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.DTM;
using NaviModel.FindGapsNS;
using NaviModel.FindGaps2;
using IxbeLia.Dto;

namespace NaviModel
{
  public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Alvetro.Utils.Importable, IAnimatable, IPaletteHost, IPointDBHost
  {
    public List<string> getSurfaces()
    {
      // Returns null rather than an empty list when there are no displayers, so callers must tell
      // "no list" apart from "no surfaces"; null entries are skipped.
      if (this.disps == null)
        return null;
      List<string> surfaces = new List<string>();
      foreach (Alvetro.Common.DTM.Maps.GeometryMapDisplayer disp in this.disps)
      {
        if (disp != null)
          surfaces.Add(disp.name());
      }
      return surfaces;
    }

    public List<string> getGeometryModesMapNames()
    {
      // Same null and skip rules as getSurfaces, but lists map file names instead of display
      // names, in the same order.
      if (this.disps == null)
        return null;
      List<string> mapNames = new List<string>();
      foreach (Alvetro.Common.DTM.Maps.GeometryMapDisplayer disp in this.disps)
      {
        if (disp != null)
          mapNames.Add(disp.GetMapFilename());
      }
      return mapNames;
    }

    public override string GetSurface()
    {
      try
      {
        // Reads the settings for the global view; if they are not survey view settings, or reading
        // them throws, the surface falls back to "Average".
        if (this.getViewSettings(GlobalSingleton.glp) is DBSurvey.ENMDBSurveyViewSettings settings)
          return settings.EModel.surface;
      }
      catch (Exception ex)
      {
      }
      return "Average";
    }

    public override void SetSurface(string gm)
    {
      if (gm == null) return;
      // Strips a trailing ".map", so "depth.map" is stored as "depth" and can match a displayer's
      // name in getGeometryMapDisplayer.
      if (gm.EndsWith(".map"))
        gm = gm.Substring(0, gm.Length - 4);
      this.m_vs.EModel.surface = gm;
    }

    public Alvetro.Common.DTM.Maps.GeometryMapDisplayer getGeometryMapDisplayer()
    {
      // First pass accepts only geometry maps whose name equals the stored surface, ignoring case,
      // so "DEPTH" matches "depth".
      foreach (Alvetro.Common.DTM.Maps.GeometryMapDisplayer disp in this.disps)
      {
        if (disp.isGeometryMap() && string.Equals(disp.name(), this.m_vs.EModel.surface, StringComparison.InvariantCultureIgnoreCase))
          return disp;
      }
      // Second pass looks for a displayer named "average" in any case, without the geometry-map
      // check of the first pass.
      for (int index = 0; index < this.disps.Count; ++index)
      {
        if (string.Equals(this.disps[index].name(), "average", StringComparison.InvariantCultureIgnoreCase))
          return this.disps[index];
      }
      // When neither pass matches, a placeholder displayer named "<NONE>" is built over the
      // database's map info, so callers never get null from this method.
      return (Alvetro.Common.DTM.Maps.GeometryMapDisplayer) new GeoMode_DBMapDisplayer(this.tree.db.m_mapInfo, "<NONE>");
    }

    /// <summary>
    /// Write-only property; the value goes to the survey returned by getInstance, and nothing
    /// happens when that is null.
    /// </summary>
    public string geometryMode_ROBOT
    {
      set
      {
        DBSurvey instance = this.getInstance();
        if (instance == null)
          return;
        instance.SetSurface(value);
      }
    }

    /// <summary>
    /// The getter resolves the stored name on every read; the setter stores the displayer's
    /// ToString text, trimmed of ".map" by SetSurface.
    /// </summary>
    public Alvetro.Common.DTM.Maps.GeometryMapDisplayer m_currentGeometryMode
    {
      get => this.getGeometryMapDisplayer();
      set => this.SetSurface(value.ToString());
    }

    public double m_dOpacity
    {
      get => this.m_vs.EModel.opacity;
      set => this.m_vs.EModel.opacity = value;
    }

    public IterateData GetIterateData(EPolygon2D poly)
    {
      // The counter sees every point the polygon walk yields, and its totals are read only after
      // the walk has finished.
      NaviModel.DBSurvey.BeamCounter beamCounter = new NaviModel.DBSurvey.BeamCounter(this.tree.db, poly);
      DBSurvey.iteratePointsInPolygon(this.tree.db, poly, (DBPointHandler) beamCounter, (geometryProgress) null);
      return beamCounter.GetData();
    }

    public override void onRobotReport()
    {
      base.onRobotReport();
      // Logs one line per view, as the view key, a colon and that view's colour mode, before the
      // bounding box.
      foreach (KeyValuePair<int, ENMSelectable.ENMSelectableViewSettings> viewSettings in this.viewSettingsMap)
      {
        int num = viewSettings.Key;
        DBSurvey.ENMDBSurveyViewSettings settings = viewSettings.Value as DBSurvey.ENMDBSurveyViewSettings;
        GlobalSingleton.LogMessage(num.ToString() + ":" + settings.EModel.colormode);
      }
      this.ReportBoundingBox();
    }

    private void ReportBoundingBox()
    {
      EBoundingBox boundingBox = this.GetBoundingBox();
      GlobalSingleton.LogMessage(string.Format("xmin:{0}", (object) boundingBox.xmin));
      GlobalSingleton.LogMessage(string.Format("ymin:{0}", (object) boundingBox.ymin));
      GlobalSingleton.LogMessage(string.Format("zmin:{0}", (object) boundingBox.zmin));
      GlobalSingleton.LogMessage(string.Format("xmax:{0}", (object) boundingBox.xmax));
      GlobalSingleton.LogMessage(string.Format("ymax:{0}", (object) boundingBox.ymax));
      GlobalSingleton.LogMessage(string.Format("zmax:{0}", (object) boundingBox.zmax));
    }

    public ulong GetBeams()
    {
      ulong beams = 0;
      // Sums nBeams over child survey files; the type check also skips any other child the lookup
      // returns.
      foreach (ENMSelectable file in this.wGetChildsOfType(typeof (DBSurveyFile)))
      {
        if (file is DBSurveyFile)
        {
          DBSurveyFile dbSurveyFile = (DBSurveyFile) file;
          beams += dbSurveyFile.nBeams;
        }
      }
      return beams;
    }

    public static void GetMultiProperties(dynamicGridContent dgc, ENMSelectable parent)
    {
      // selectables is null when parent is null or returns no list; each row is built across all
      // selected surveys.
      IEnumerable<NaviModel.DBSurvey> selectables = parent?.getSelectables<NaviModel.DBSurvey>()?.Cast<NaviModel.DBSurvey>();

      ///////////////////////////////////////////////////////
      //Survey Properties
      //
      MultiPropertyBuilder.add(dgc, "m_currentGeometryMode" , selectables);
      MultiPropertyBuilder.add(dgc, "m_colorMode"           , selectables);
      ///////////////////////////////////////////////////////
    }

    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
      base.GetDynamicGrid(dgc);
      // Without a tree only the base rows are shown.
      if (this.tree == null)
        return;

      ///////////////////////////////////////////////////////
      //Survey Properties
      //
      dgc.addBool("External Saving/Loading", EModel, "externalFile", "Yes if the terrain .db file is allowed to be outside the project path. No if you want the terrain .db saved with the project in the toppings folder.");
      ///////////////////////////////////////////////////////

      ///////////////////////////////////////////////////////
      //Source
      //
      dgc.addCategory("Source");
      dgc.addStringReadOnly("Type(s)", getSourcesString());
      dgc.addStringReadOnly("Number of points", EUtil.Format(GetBeams()))
        .setDescription("Total number of beams in dataset");
      ///////////////////////////////////////////////////////

      DBSurvey instance = this.getInstance();
      if (instance != null)
      {
        // Rows added by getProperties bind to the instance while currentClientObject points at it;
        // restoring it to this makes the rows added afterwards bind to this survey again.
        dgc.currentClientObject = (object) instance;
        instance.getProperties(dgc);
        dgc.currentClientObject = (object) this;
      }
      this.addProfileViewProperties(dgc);
      
      //Profile points
      dgc.addColor("Points Color", EModel, "m_ProfilePointsColor", "Color of the points in profile views.");
      // Slider runs from 1 to 10 pixels with a default of 1.
      dgc.addSlider("Points size", EModel, "profile_dot_size_px", "px", 1d, 1d, 10d, "Size of points in profile views.", false);

      this.AddAttributeToDynamicGrid(dgc);
    }

    private string getSourcesString()
    {
      try
      {
        List<string> source = new List<string>();
        // nebs is null when the data model has no NaviEditRoot child; then no file is listed and
        // the method returns an empty string.
        List<NEBlock> nebs = this.GetDataModel().getChild<NaviEditRoot>()?.getSelectables<NEBlock>().ToList();

        if (nebs != null)
        {
          //Go through this survey and all children beneath
          foreach (DBSurveyFile dbf in this.getSelectables<DBSurveyFile>())
          {
            String path = dbf.getExternalPath();
            if (path.StartsWith("naviedit://"))
            {
              //The file is a naviEdit, replace with source from naviedit
              NEBlock neb = nebs.FirstOrDefault(n => n.entry.getExternalPath() == path);
              path = neb?.getSource();
            }
            string extension = Path.GetExtension(path);
            // Only distinct extensions are kept, in first-seen order: files a.xyz, b.xyz and c.las
            // give ".xyz, .las".
            if (!source.Contains(extension))
              source.Add(extension);
          }

          return String.Join(", ", source);
        }
      }
      catch (Exception ex){}
      // Any exception while collecting also yields an empty string.
      return "";
    }

    private void getProperties(dynamicGridContent dgc)
    {
      dgc.addCategory("Geometry");

      // Only geometry maps are offered, through SelectSurfaceTypes; the chosen item is written to
      // m_currentGeometryMode.
      dgc.addList("Subtype",
        "m_currentGeometryMode",
        SelectSurfaceTypes(disps),
        "Select the z value to use when drawing the terrain model.");

      this.addSurfaceInfo(dgc);

      dgc.addCategory("Colour");
      dgc.addList("Type", "m_colorMode", getColorModesStringList(), "The color of the terrain represents the parameter selected here");
      // The active colour mode adds its own rows under the Colour category.
      dgc.addClass((dynamicGridContent.IPropertyHost) this.getColorMode());

      dgc.addCategory("Contours");
      dgc.addClass((dynamicGridContent.IPropertyHost)this.contourSettings);
    }
    
    private IEnumerable SelectSurfaceTypes(List<Alvetro.Common.DTM.Maps.GeometryMapDisplayer> geometryMapDisplayers)
    {
      return geometryMapDisplayers.Where((Alvetro.Common.DTM.Maps.GeometryMapDisplayer x) => x.isGeometryMap()).ToList();
    }

    protected override bool getOpaticy(out string name, out double frac)
    {
      // The opacity row binds to m_dOpacity, which reads and writes the view settings' opacity.
      name = "m_dOpacity";
      frac = this.m_dOpacity;
      return true;
    }

    public IEnumerable<string> getColorModesStringList()
    {
      // Labels come in the order of getColorModes, which is also the order getColorMode falls back
      // on.
      var list = getColorModes().Select(x => x.GetLabel());

      return list;
    }

    public NMColorMode getColorMode(string name)
    {
      // Exact, case-sensitive label match; null when nothing matches, unlike the parameterless
      // getColorMode.
      return getColorModes().FirstOrDefault(k => k.GetLabel() == name);
    }

    private void addSurfaceInfo(dynamicGridContent dgc)
    {
      try
      {
        NaviModelBaseDB db = this.tree?.db;
        if (db == null)
          return;

        //Abstract nr points
        int fileid = db.getFileID(this.m_currentGeometryMode.GetMapFilename(), false);
        int num = db.getNumCells(fileid);
        dgc.addStringReadOnly("Number of cells", EUtil.Format(num));

        //Cell size
        dgc.add<string>("Cell size", EUtil.FormatWithXYUnit(db.cellSize * 0.01, true))
          .setDescription("Cell size of this DTM model.")
          .setReadOnly(true);

        //Surface info
        string surfaceInfo = db.getSurfaceInfo(this.m_currentGeometryMode.GetMapFilename());
        if (surfaceInfo == null)
          return;

        // Surface info is a '|' separated list of "label=value" or "label=value=help" entries;
        // "Min=1.2|Max=5=deepest" gives two read-only rows, the second with "deepest" as its
        // description.
        foreach (string map in surfaceInfo.Split('|'))
        {
          string[] valueAndReadable = map.Split('=');
          // Entries without '=' are skipped, and any parts past the third are ignored.
          if (valueAndReadable.Length >= 2)
          {
            string help = valueAndReadable.Length > 2 ? valueAndReadable[2] : null;
            dgc.add<string>(valueAndReadable[0], valueAndReadable[1])
              .setDescription(help)
              .setReadOnly(true);
          }
        }
      }
      catch (Exception ex)
      {
      }
    }

    public NMColorMode getColorMode()
    {
      var colorModes = this.getColorModes();

      // Matches the stored name against each label ignoring case; with no match or no stored name
      // the first mode is used, and null only when the list is empty.
      if (this.m_colorMode != null)
      {
        foreach (NMColorMode nmColorMode in colorModes)
        {
          if (nmColorMode.GetLabel().ToLower() == this.m_colorMode.ToLower())
            return nmColorMode;
        }
      }

      if (colorModes.Count > 0)
        return colorModes[0];

      return null;
    }

    public override void OnPropertyChanged(ref int index)
    {
      base.OnPropertyChanged(ref index);

      this.Refresh((ESelectable) this);
      // The colour mode is taken from the instance, so a grid opened in another frame sees the
      // change through notifyChange.
      DBSurvey dbSurvey = this.getInstance();
      if (dbSurvey == null)
        return;

      //Update the object in case the grid is opened in another frame

      NMColorMode colorMode = dbSurvey.getColorMode();
      if (colorMode == null) return;

      colorMode.notifyChange();
    }

    public override void Notify(ENMSelectable.NotificationType nEvent, object o)
    {
      base.Notify(nEvent, o);

      //Kick off related surveys
      foreach (NaviModel.DBSurvey viewInstance in this.viewInstances)
        viewInstance.doNotify(nEvent, o);
    }

    private void doNotify(ENMSelectable.NotificationType nEvent, object o)
    {
      if (this.tree == null)
        return;

      // Acts only on colour-mode property changes that carry a ColorMapDisplayer.
      if (nEvent != ENMSelectable.NotificationType.OnColorModePropertyChanged ||
          !(o is ColorMapDisplayer))
      {
        return;
      }

      ColorMapDisplayer other = (ColorMapDisplayer) o;

      //Refresh if this object is being shown in an NMView
      if ((object) this.tree.m_currentColor != (object) other)
        return;

      // Palette and geometry map are refreshed before the reset, so the rebuilt tree draws with
      // the current settings.
      this.tree.m_DrawEnv.pal = this.getColorMode()?.getPalette();
      this.tree.m_currentGeometryMap = this.getGeometryMapDisplayer();
      this.tree.Reset(GlobalSingleton.glp, true);
    }

    public override void GetDTMZ(IntMap map, Transform t, EPolygon2D bounding, geometryProgress cb)
    {
      //We can't compute a profile for a DBSurvey without a tree.
      if (this.tree == null)
        return;

      // Samples the surface currently set on the tree, by its map file ID.
      DBTree.GetDTMZ(map, t, bounding, cb, this.tree.m_currentGeometryMap.getMapFileID(this.tree.db), this.tree.db);
    }

    public override void GetDTMZ(List<EVector3D> vEN, string geometryMode, int iBeg, int iEnd, int nSampleSize_cm,
      geometryProgress cb)
    {
      if (vEN == null)
        return;

      //We can't compute a DTMZ for a DBSurvey without a tree.
      if (this.tree == null)
        return;

      Alvetro.Common.DTM.Maps.GeometryMapDisplayer geoDispl = null;
      // Name match here is exact and case-sensitive, unlike getGeometryMapDisplayer; an unknown
      // name falls back to the current surface.
      foreach (var displayer in this.disps)
      {
        if (displayer.name() == geometryMode)
        {
          geoDispl = displayer;
          break;
        }
      }

      if (geoDispl == null)
        geoDispl = this.m_currentGeometryMode;

      this.tree.GetDTMZ(vEN, iBeg, iEnd, nSampleSize_cm, cb, geoDispl.GetMapFilename(), (pixelHandler) null);
    }

    public override double GetFastZ(double x, double y)
    {
      // int.MinValue, returned as a double, is the result when there is no tree or database.
      if (this.tree == null || this.tree.db == null)
        return int.MinValue;

      return this.tree.GetFastZ(x, y, false);
    }

    public override double GetFastZInterpolated(double x, double y)
    {
      if (this.tree == null || this.tree.db == null)
        return int.MinValue;

      // Same query as GetFastZ, with interpolation switched on.
      return this.tree.GetFastZ(x, y, true);
    }

    public void ChangeRawPoints(List<DatabaseRecord> pts)
    {  
      // Writes the changed records and resets the tree so views redraw from the database; a tree
      // is assumed.
      tree.db.modifyPoints(pts, null);
      tree.Reset(GlobalSingleton.glp,true);
    }

    public List<DatabaseRecord> GetRawPoints(ERect box)
    {
      List<DatabaseRecord> rawPoints = new List<DatabaseRecord>();
      // Without a tree the result is an empty list, never null.
      if (this.tree == null)
        return rawPoints;

      this.tree.collectRawPoints(rawPoints, box, false, GlobalSingleton.glp, false);
      return rawPoints;
    }

    public IEnumerable<DatabaseRecord> GetRawPoints(string blockName)
    {
      NaviModelBaseDB db = this.tree?.db;
      if (db == null) return new List<DatabaseRecord>();
      return db.getPointsInFile(blockName);
    }

    public override bool collectMinMaxZOnScreen(int currentFrame, ref int min, ref int max)
    {
      if (this.tree == null)
        return false;
      // Seeding with the extreme opposite values lets any visited cell replace them; if none is
      // visited they stay at the seeds while true is still returned.
      min = int.MaxValue;
      max = int.MinValue;
      this.tree.root.collectMinMaxZOnScreen(currentFrame, ref min, ref max);
      return true;
    }

    public override void GetRawPoints(EPolygon2D boundary, RawPointEater vOutput,
      geometryProgress progress = null)
    {
      if (this.tree == null)
        return;

      if (this.tree.db != null)
      {
        // Each point inside the boundary is passed through the exporter to vOutput.
        rawPointExporter ph = new rawPointExporter(this.tree.db, vOutput);
        DBSurvey.iteratePointsInPolygon(this.tree.db, boundary, (DBPointHandler) ph, progress);
      }
    }


      private static PointStats saveBinaryDbPointsFile(NaviModelBaseDB db, EPolygon2D polygon, string fn,
      bool includeDeleted, geometryProgress progress = null)
    {
      if (db == null)
        return (PointStats)null;

      // Returns null when there is no database or the writer cannot be created; otherwise the
      // statistics of the finished write.
      dbpointsWriter writer = dbpointsWriter.createBinaryWriter(fn, includeDeleted, false);
      if (writer == null)
        return (PointStats)null;

      DBSurvey.iteratePointsInPolygon(db, polygon, (DBPointHandler) writer, progress);
      // The writer is closed before the copy so the copy holds the complete file.
      writer.Close(db);
      string to = fn + ".original";
      // A copy is kept next to the output as fn + ".original", overwriting any earlier copy.
      System.IO.File.Copy(fn, to, true);

      return new PointStats()
      {
        totalPoints = writer.numPoints,
        numRejected = writer.numBad
      };
    }

    public static void iteratePointsInPolygon(NaviModelBaseDB db, EPolygon2D polygon, DBPointHandler ph,
      geometryProgress progress = null)
    {
      if (db == null)
        return;
      // A no-op progress delegate lets the adapter below call progress without null checks.
      if (progress == null)
        progress = (geometryProgress) (frac => { });
      foreach (List<DatabaseRecord> databaseRecordList in db.pointDB.iteratePointsInPolygon(polygon,
                 (progressCallback) ((double a, string b) =>
                 {
                   // Only the fraction is forwarded; the message string of the database callback
                   // is dropped.
                   progress(a);
                   return;
                 })))
      {
        foreach (DatabaseRecord p in databaseRecordList)
        {
          // A handler returning false stops the whole walk, including all remaining chunks, not
          // just the current one.
          if (!ph.handleRawPoint(p))
            return;
        }
      }
    }

    private void onChunkDoubleClick(EBoundingBox bb) => GlobalSingleton.glp.Camera.FlyTo(bb.Center, 50);

    /// <summary>
    /// Opens the cleaning window of a cleaning plugin's patch over area_cm (null: the whole patch):
    /// the score slider or the component check list. OK commits through onCleanOk; closing ends the
    /// session through onCleanClose.
    /// </summary>
    public void openCleaningGui(CleanColor.GUI gui, string patchfn, List<EVector3D> area_cm)
    {
      if (this.tree == null)
        return;
      ModelTmpData tmpdata;
      try
      {
        // The patch file is opened first; if that fails the user sees the error and no window
        // opens.
        tmpdata = new ModelTmpData(patchfn);
      }
      catch (Exception ex)
      {
        EMessageBox.Show("Failed to open patch file:\n" + patchfn + "\n(Error: " + ex.Message + ")");
        return;
      }
      CleanColor cleanColor;
      if (gui == CleanColor.GUI.Slider)
      {
        cleanColor = new CleanSlider(this.tree, GlobalSingleton.glp, tmpdata, patchfn, area_cm);
      }
      else
      {
        var chunks = new CleanChunks(this.tree, GlobalSingleton.glp, tmpdata, patchfn, area_cm);
        // Only the chunk list gets a double-click handler, which flies the camera to the chunk.
        chunks.chunkDoubleClick = this.onChunkDoubleClick;
        cleanColor = chunks;
      }
      // Both callbacks are set before the window is shown, so OK and close are handled from the
      // start.
      cleanColor.onCleanOk = this.onCleanOk;
      cleanColor.onCleanClose = this.onCleanClose;
      this.ShowRawPoint(true);
      // Setting m_Clean routes raw-point clicks to this session through onRawPointClicked.
      this.tree.m_Clean = cleanColor;
      MainForm.showFormCentered(cleanColor.getGui());
    }

    private void onCleanOk()
    {
      if (this.tree == null || this.tree.m_Clean == null)
        return;
      // The commit runs as a queued command; commitEnd then gets the same session object as its
      // argument.
      GlobalSingleton.addCommand("Writing points", new Alvetro.Utils.simpleCommand(this.tree.m_Clean.commit), new GlobalSingleton.simpleDel(this.commitEnd), (object) this.tree.m_Clean);
    }

    private void onCleanClose()
    {
      if (this.tree == null)
        return;
      // Clearing m_Clean ends the session, so later point clicks are ignored.
      this.tree.m_Clean = (CleanColor) null;
      this.ShowRawPoint(false);
    }

    private void commitEnd(object args)
    {
      CleanColor cleanColor = (CleanColor) args;
      // Adds the session's cleaned line to the project tree once the commit has finished.
      this.addCleanedRegionToProjectTree(cleanColor.line);
    }

    public void ShowRawPoint(bool bShow)
    {
      // Runs on the main form thread and toggles only when the current raw-point state is the
      // opposite of bShow, so repeated calls do not flip it back.
      GlobalSingleton.MF_Invoke((Delegate) new DBSurvey.vdel(() =>
      {
        if (GlobalSingleton.glp.StaticPar.m_bDrawRawPoints == !bShow)
          GlobalSingleton.DataModel.onTogglePoints();
      }));
    }

    public void onRawPointClicked(DatabaseRecord p)
    {
      CleanColor tmClean = this.tree.m_Clean;
      if (tmClean == null)
        return;
      tmClean.onRawPointClicked(p);
    }

    private void wUndeleteRegion(object obj, progressCallback progress)
    {
      NaviModelBaseDB db = this.tree.db;
      DataPolyline dataPolyline = (DataPolyline) obj;
      EPolygon2D boundary = new EPolygon2D(dataPolyline.points);
      // Collects points inside the line's outline, marks each as not deleted and writes them back
      // in one call.
      List<DatabaseRecord> pointsInBoundary = db.getPointsInBoundary(boundary, false, true, false);
      foreach (DatabaseRecord dr in pointsInBoundary)
        dr.deleted = false;
      db.modifyPoints(pointsInBoundary, (commitMapData) null, false);
      this.tree.Reset(GlobalSingleton.glp, true);
    }

    public void undeleteRegion(DataPolyline line)
    {
      NaviModelBaseDB db = this.tree.db;
      // The polyline is removed from the database and the region list updated before the queued
      // undelete runs; the command still gets the line and its points.
      db.removePolyline(line);
      db.updateRegionList();
      GlobalSingleton.CmdManager.Add("Accept ", (Alvetro.Utils.simpleCommand) ((b, c) => this.wUndeleteRegion(b, c)), (object) line);
    }

    public void onBlockStatistics()
    {
      NaviModelBaseDB db = this.tree.db;
      // The database is captured when the command is queued.
      GlobalSingleton.CmdManager.Add("Collecting Statistics", (Alvetro.Utils.simpleCommand) ((obj, cb) => this.wBlockStats(cb, db)));
    }

    public override void GetContextMenuItems(ToolStripItemCollection items)
    {
      base.GetContextMenuItems(items);
      ActionEater m = new ContextWrap(this, items);
      // Base items are always added; the survey's own items only when it is valid.
      if (!this.IsValid())
        return;

      m.addSeparator();

      m.add("Database", getDatabaseMenu);
      m.add("Statistics", getBeamCountMenu);
      m.addSeparator();
      m.add("Modify points", getModifyPointsMenu);
      m.add("Surfaces", getCalculateSurface);
      m.addSeparator();
      // The colour mode of the instance adds its own items, if there is an instance and a mode.
      this.getInstance()?.getColorMode()?.GetContextMenu(m);
      m.addSeparator();

      m.add("Fill area tool...", onFillAreaTool);
      m.addSeparator();

      m.add("Create subset...", onCreateSubset);
      m.add("Create point cloud...", onCreatePointCloud);
      m.add("Create charts...", onCreateCharts);
      m.add("Create outline...", onCreateOutline);
      m.add("Create volume report...", onCreateVolumeReport);
      m.add("Create convexhull...", onCreateConvexhull);
      m.add("Identify min/max z...", delegate()
      {
        FindDeepestAndShallowestPointTool.start(this);
      });
      m.add(FindGaps.task + "...", delegate ()
      {
        FindGaps.onFindGaps(null, this);
      });
      m.add(FindRocksUI.task + "...", delegate ()
      {
        FindRocksUI.onFindRocks(null, this);
      });
      m.add(FindGapsCirclesTool.task + "...", delegate ()
      {
        FindGapsCirclesTool.start(this);
      });
      m.addSeparator();
      
      m.add("Show difference", (ActionEater ae) => getOtherSurveyActions(ae, onShowDifference));
      m.add("Fit colors to view", onFitPaletteToView, true, false, "SPACE");
      m.addSeparator();

      m.add("Intensity waterfall", onRunIntensityWaterfall);

      m.add("Calculate Volume", (ActionEater ae) => getOtherSurveyActions(ae, onCalculateVolume));
      m.add("TPU", getTPUMenu);
    
      m.add("GeoCoder", getGeoCoderMenu);
      m.addSeparator();
      m.add("Export", getExportMenu);  
      m.add("Opacity...", onOpacity, true);
      // Diagnostics appear only in test versions or while a robot test is playing.
      if(DataModel.IsTestVersion() || TestRobotForm.playing)
      {
        m.addSeparator();
        m.add("DIAGNOSTICS", getDiagnosticsMenu);
      }
    }

    private void onFillAreaTool()
    {
      var tool  = new FillAreaTool(this);
      // The fill tool takes mouse input until another listener replaces it.
      GlobalSingleton.DataModel.SetInputListener(tool, tool, @"AddFix.cur");
    }

    private void onShowDifference(BaseSurvey sel)
    {
      // The survey is made visible even when no other survey is chosen.
      this.m_bVisible = true;
      if (sel == null)
        return;
      NMColorMode_difference difmode = this.getdifmode();
      // An existing difference mode is reused; only the first one found is ever updated.
      if (difmode == null)
      {
        difmode = new NMColorMode_difference();
        this.AddColor((NMColorMode) difmode);
      }
      difmode.survey.Target = sel;
      // The settingsCode increment marks the displayer's settings as changed after the target is
      // switched.
      ++difmode.getDisplayer().settingsCode;
      // Selecting the mode by label makes it the active colour mode.
      this.m_colorMode = difmode.GetLabel();
    }

    internal NMColorMode_difference getdifmode()
    {
      List<NMColorMode> colorModes = this.getColorModes();
      for (int index = 0; index < colorModes.Count; ++index)
      {
        if (colorModes[index] is NMColorMode_difference nmColorModeDifference)
          return nmColorModeDifference;
      }
      return (NMColorMode_difference) null;
    }

    private static ShapeFile createShape(IEnumerable<IVec3D> convexHull)
    {
      // The hull becomes one polygon part in one shape item; Z values are kept.
      ShapeFile.PolygonType polygonType = new ShapeFile.PolygonType(5);
      List<EVector3D> eVector3DList = new List<EVector3D>();
      foreach (IVec3D iVec3D in convexHull)
        eVector3DList.Add(new EVector3D(iVec3D.X, iVec3D.Y, iVec3D.Z));

      polygonType.parts.Add(eVector3DList);
      
      return new ShapeFile() {
        m_vItems = {
          (ShapeFile.ShapeItem) polygonType
        }
      };
    }

    private void onCreateConvexhull()
    {
      // The hull is built from the whole point database, and the shape is named after the
      // database.
      ShapeFile shape = DBSurvey.createShape(GetConvexHull(this.tree.db.pointDB, null));
      NMShapeFile nmShapeFile = new NMShapeFile()
      {
        EModel = {
          Name = this.tree.db.getDbName()
        },
        color = Color.FromArgb(237, 255, 24)
      };
      nmShapeFile.setShape(shape);
      nmShapeFile.addToProject();
    }

    private void getDatabaseMenu(ActionEater ae)
    {
      ae.add("Report...", onShowReport);
      ae.add("Add Report Message...", onAddReportMessage);
      // Opens the connection renaming for this tree's database.
      ae.add("Connections...", () => new RenameExternalPath(this.tree.db).execute());
      ae.add("Optimize...", onCleanupDatabase);
    }

    private void getCalculateSurface(ActionEater ae)
    {
      ae.add("New surface(s)...", onAddSurfaces);
      ae.add("Remove surface(s)...", onRemoveSurfaces);

      ae.addSeparator();
      
      ae.add("Add Interpolated Along Line...", onCreateAnisotropicAlongLineMap);
      // Both surface builders get the database through a null-conditional, so they receive null
      // when there is no tree.
      ae.add("Add Smooth...",   () => onCreateMapSmooth(this.tree?.db));
      ae.add("Add Interpolated...", () => onCreateMapInterpolated(this.tree?.db));
      ae.add("Add From Other Surfaces...", onCreateSurfaceFromOtherSurfaces);
      ae.add("Add Interpolated Values Under Line", onCreateAnisotropicUnderLineMap);
      ae.add("Add CHRT (CUBE2)", onCreateSurfaceWithCHRT);
      
      ae.addSeparator();

      ae.add("Merge intensity", onMergeIntensity);
      
      ae.addSeparator();

      // Cell-size changes go through ChangeCellSize with this survey.
      ae.add("Change Cell Size...", () => ChangeCellSize.onChangeCellSize(this));
      ae.add("Recalculate Surfaces...", onRecalculateMaps);
      ae.add("Reload From Disc", onReloadFromDisk);
    }

    private void getModifyPointsMenu(ActionEater ae)
    {
      // Each item opens its own dialog or tool for changing point values.
      ae.add("Scale z...", onScaleTerrain);
      ae.add("Offset z...", onOffsetTerrain);
      ae.add("Offset xyz...", onOffsetXYZ);
      ae.add("Match up...", onMatchUp);
      ae.add("Rectify...", onRectify);
      ae.add("Level out...", onLevelOut);
      ae.add("Level out along line...", onLevelOutAlongLine);
      ae.add("Accept Everything...", onAcceptEverything);
      ae.add("Prioritize blocks...", onProiritizeBlocks);
    }


    private void getBeamCountMenu(ActionEater ae)
    {
      // Passing null counts beams across the entire model instead of a polygon.
      ae.add("Beam count entire model", () => onBeamCountStatistics(null));
      ae.add("Beam count in polygon", onBeamCountStatisticsInPolygon);
      ae.add("Block Statistics", onBlockStatistics);
      ae.add("Cell Stdev Statistics", onCellStdevStatistics);
      ae.add("Level check", onLevelCheck);
      ae.add("Vertical uncertainty analysis...", onCreatePerformanceTest);
      ae.add("Surface histogram...", onSurfaceHistogram);
    }
  }
}
