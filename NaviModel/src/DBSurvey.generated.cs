/*
 * Wraps a DTM point database as a survey node in the project tree. A database gets in by opening a
 * file, where older revisions may first be upgraded on a backup copy, or by passing one to SetDB.
 * SetDB builds the shared tree field, and later calls read tree.db. The node's children are
 * rebuilt from the database: one node per source file, plus regions from cleaned polygons and
 * patch files. Other methods export points, run external cleaning plugins through a temporary
 * points file and re-import their patches, and build difference or additive models from two
 * surfaces on a grid.
 */
using SelroNor;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
namespace NaviModel
{
  [Serializable]
  public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Alvetro.Utils.Importable, Alvetro.Common.MGeometry.IAnimatable, CaltaTec.IPaletteHost, IPointDBHost
  {
    /// <summary>
    /// The object initializer runs before the EModel setter, so base.EModel still holds the model
    /// created by the base class; its id, name, revision and profile settings are copied into the
    /// derived model, which then replaces it.
    /// </summary>
    public DBSurvey()
    {
      EModel = new Alvetro.Common.Model.Survey.DBSurvey()
      {
        Id = base.EModel.Id,
        Name = base.EModel.Name,
        RevisionNumber = base.EModel.RevisionNumber,
        
        m_ProfileDTMColor = base.EModel.m_ProfileDTMColor,
        m_dProfilePenWidth = base.EModel.m_dProfilePenWidth,
        profileDrawMode = base.EModel.profileDrawMode,
        dbpath = "",
        externalFile = false,
        m_ProfilePointsColor = System.Drawing.Color.Green,
        profile_dot_size_px = 2,
        
      };
    }
    /// <summary>
    /// Casts the base model, so it throws InvalidCastException if base.EModel was ever set to a
    /// model of another type.
    /// </summary>
    public new Alvetro.Common.Model.Survey.DBSurvey EModel { get => (Alvetro.Common.Model.Survey.DBSurvey)base.EModel; set => base.EModel = value; }
    /// <summary>
    /// True as soon as viewSettingsMap holds any entry.
    /// </summary>
    public bool isPrimary { get => (viewSettingsMap.Count > 0); }
    /// <summary>
    /// Null while no database is open; addChildren, updateRegions, Reinit and GetLiveDTMBuilder
    /// read tree.db directly and need it set.
    /// </summary>
    public CaltaTec.DBTree tree;
    private bool m_bCurrentGeneratingMap = false;
    private DBSurveyRegionCollection regions;
    public List<Alvetro.Common.DTM.Maps.GeometryMapDisplayer> _disps;
    private PreCleanSettings preCleanSettings;
    private bool alive = true;
    private ENMDBSurveyViewSettings m_vs = new ENMDBSurveyViewSettings();
    /// <summary>
    /// Builds a survey around a new SphereDB and adds it under the surveys manager.
    /// </summary>
    public static void s_onSphereDB(ENMSelectable.logWindowParams p)
    {
      DBSurvey s = new DBSurvey();
      s.SetDB(new SphereDB());
      GlobalSingleton.DataModel.GetManager<NaviModel.ProjectTree.SurveysManager>(true).AddChild(s);
    }
    /// <summary>
    /// Returns null when the file is missing, its revision is newer than this build can read, the
    /// upgrade fails, write access is denied or the database constructor throws; on success sFile
    /// holds the path that was actually opened.
    /// </summary>
    private static Alvetro.Common.DTM.NaviModelBaseDB opendb(ref string sFile)
    {
      if (System.IO.File.Exists(sFile) == true)
      {
        int dbrev = CaltaTec.DBUpdate.DBupdate.getDatabaseRevision(sFile);
        string newfile = sFile;
        if (dbrev > CaltaTec.DBUpdate.DBupdate.LatestRevision())
        {
          Alvetro.Utils.EMessageBox.Show("Unable to open DB survey. The file is a rev " + dbrev + " Hoverever this NaviModel is only able to read rev " +
            CaltaTec.DBUpdate.DBupdate.LatestRevision() + ". Please update NaviModelto a more recent version!");
          return null;
        }

        // Only revisions below 6 offer an upgrade; if the user answers No, the old file is opened
        // as it is.
        if (((dbrev < 6) &&
          (Alvetro.Utils.EMessageBox.Show("You are opening a DTM model created with ealier versions of NaviModel. Do you want to update the DB file?", "Update DTM?", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)))
        {
          if (DirectoryHasPermission(System.IO.Path.GetDirectoryName(sFile), System.Security.AccessControl.FileSystemRights.Write) == true)
          {
            // Backup name is the path without its extension, an underscore, the latest revision
            // and the DB extension, e.g. "site" with latest revision 9 gives "site_9" plus the
            // extension, made unique so no existing file is overwritten.
            string backup = Alvetro.Utils.EUtil.removeExtension(sFile) + "_" + CaltaTec.DBUpdate.DBupdate.LatestRevision() + CaltaTec.NaviModelDB.DBExtension();
            backup = Alvetro.Utils.EUtil.getUniqueFilename(backup);
            // Waits for the copy command to finish, then points newfile at the copy, so the
            // upgrade below works on the copy and the source file stays as it was.
            GlobalSingleton.CmdManager.Add("Backup Old DB file", tryBackupOldDB, new object[] { sFile, backup }).WaitForFinished(false);
            newfile = backup;
            if (string.IsNullOrEmpty(newfile) == true)
            {
              Alvetro.Utils.EMessageBox.Show("Failed to upgrade DB file");
              return null;
            }

            UpdatingDBWindow win = new UpdatingDBWindow();
            // The updater reports (progress, text) and the lambda passes them to the window in the
            // order (text, progress).
            bool tryUpdate = CaltaTec.DBUpdate.DBupdate.tryUpdate(ref newfile, (double d, string s) => { win.OnProgress(s, d); });
            win.Close();
            win.Dispose();
            if (tryUpdate == false)
            {
              Alvetro.Utils.EMessageBox.Show("Failed to upgrade DB file");
              return null;
            }
          }
          else
          {
            Alvetro.Utils.EMessageBox.Show("Failed to upgrade DB file, Write access to project folder denied");
            return null;
          }
        }

        // Any exception from the database constructor is swallowed and the method falls through to
        // return null.
        try
        {
          // Written back through ref so the caller learns the upgraded copy's path.
          sFile = newfile;
          return new CaltaTec.NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), sFile);
        }
        catch (Exception)
        { }
      }
      return null;
    }
    /// <summary>
    /// Returns false when the DB failed to open. In that case tree is left null.
    /// </summary>
    private bool Load(string sFile)
    {
      // sFile is a local here, so the upgraded path is not passed on; InitExisting reads
      // m_sRepositoryPath, which SetDB takes from db.FileName.
      var db = opendb(ref sFile);
      SetDB(db);

      return tree != null;
    }
    /// <summary>
    /// A null database just clears tree. Otherwise the order matters: the tree must exist before
    /// children, displayers and color mode are built, because each reads tree.db.
    /// </summary>
    public void SetDB(Alvetro.Common.DTM.NaviModelBaseDB db)
    {
      if (db == null)
      {
        tree = null;
        return;
      }
      var surface = NaviModelOptions.getDefaultSurface();
      tree = new CaltaTec.DBTree(db, surface);

      WriteSurfacesSettings();

      m_sRepositoryPath = db.FileName;
      EModel.Name = db.getDbName();

      addChildren();
      disps = Alvetro.Common.DTM.Maps.GeometryMapDisplayer.getDisplayers(tree.db);
      SetSurface(surface);
      initColorMode();
    }
    /// <summary>
    /// Returns null if the file could not be opened; on success the path actually opened goes to
    /// the recent list and a thumbnail starts on a background thread.
    /// </summary>
    public static DBSurvey InitExisting(string sFile)
    {
      DBSurvey s = new DBSurvey();
      if (s.Load(sFile) == true)
      {
        s.addToRecent(s.m_sRepositoryPath);
        return s;
      }
      return null;
    }
    public void addToRecent(string sFile)
    {
      RecentMenu.AddRecent(RecentMenu.RecentMenuTypes.RecentTerrains, sFile, false);
      startGenerateModelThumbnail();
    }
    /// <summary>
    /// Cached builder, handed out again while it is still running.
    /// </summary>
    LiveDTMBuilder _liveDTMBuilder;
    /// <summary>
    /// Reuses the running builder; otherwise starts a new one named "Live_" plus a timestamp and
    /// rebuilds the children so the tree shows what it adds.
    /// </summary>
    public LiveDTMBuilder GetLiveDTMBuilder()
    {
      if (_liveDTMBuilder != null && _liveDTMBuilder.Running == true)
      {
        return _liveDTMBuilder;
      }

      _liveDTMBuilder = new LiveDTMBuilder(new DtmBridge(this), tree.db, "Live_" + DateTime.Now.ToStringKK());
      _liveDTMBuilder.startThread();
      RefreshSurveyTree();

      return _liveDTMBuilder;
    }
    public override string GetTypeName()
    {
      return s_GetTypeName();
    }
    public static string s_GetTypeName() { return "DBSurvey"; }
    public static CaltaTec.DBTree getTree(DBSurvey sur)
    {
      if (sur == null) return null;
      return sur.tree;
    }
    public Alvetro.Common.BasicStructure.IPointDB getPointDB()
    {
      // Yields null when no database is loaded rather than throwing.
      return tree?.db?.pointDB;
    }
    private void onCreateOutline()
    {
      // Button indices follow the order of the labels: 0 is the DTM, 1 is each source file, 2 is
      // Cancel; any other result does nothing.
      int selected = Alvetro.Utils.EMessageBox.Show("Select what to create outline for", "Create outline", "For the DTM|For each source file|Cancel");

      if (selected == 2)
      {
        return;
      }

      if (selected == 1)
      {
        onCreateOutlineOfFiles();
      }

      if (selected == 0)
      {
        onCreateOutlineOfDTM();
      }
    }

    public void onCreateOutlineOfFiles()
    {
      // Stops when no simple geodesy is available.
      if (!Helper.TryGetSimpleGeodesy(true, out var simpleGeodesy))
      {
        return;
      }

      PluginActions.onCreateOutlineOfFiles(tree?.db, simpleGeodesy);
    }

    public void onCreateOutlineOfDTM()
    {
      PluginActions.onCreateOutline(this);
    }

    public void onExportPointsInInterval()
    {
      ExportIntervalSettings settings = new ExportIntervalSettings();
      AutoForm af = new AutoForm(settings, "Export Intervals", 300, true);


      if (af.ShowDialog(GlobalSingleton.MF) == true)
      {
        // Each min/max pair from the settings becomes one depth interval for the writer.
        IEnumerable<PointWriter.DepthInterval> intervals = settings.GetFileMinMaxValues()
          .Select(x => new PointWriter.DepthInterval(x.Item1, x.Item2));
        onExportPoints(new PointWriter(intervals, Alvetro.Utils.GlobalUnitScheme.instance));
      }
    }
    public void onExportPoints()
    {
      onExportPoints(null);
    }

    public void onExportPoints(PointWriter depthIntervalsWriter)
    {
      // A null result means the user cancelled the export dialog.
      PointExport.Settings pointExportSettings = PointExport.getPointsExportSettingsFromUser();

      if (pointExportSettings == null)
      {
        return;
      }

      System.Collections.Generic.List<DBSurveyFile> sffs = getSelectables<DBSurveyFile>();
      if (depthIntervalsWriter != null)
      {
        depthIntervalsWriter.SetFolder(pointExportSettings.pointsExportFolder);
        depthIntervalsWriter.SetUserCount(sffs.Count);
        depthIntervalsWriter.setDecimalPlaces(pointExportSettings.decimalPlaces);
      }
      // Stays null and is passed as null to both touch and startPointsExport.
      Alvetro.Common.MGeometry.EPolygon2D clippingPolygon = null;
      foreach (DBSurveyFile sff in sffs)
      {
        if (sff.touch(clippingPolygon) == true)
        {
          PointExport.startPointsExport(tree?.db, sff.fileID, pointExportSettings, clippingPolygon, depthIntervalsWriter);
        }
      }
    }

    private void onExportPointsMkb()
    {
      // Wraps only this survey and hands it to the exporter as a list of plain objects.
      var dtms = DtmInfo.List(new List<DBSurvey> { this });
      Pointcloud.Exporters.PointExportFactory.ExportPoints(dtms.ConvertAll(x => (object)x), Pointcloud.Exporters.PointExportFactory.FactoryTypes.Dtm, GetLabel());
    }

    void Alvetro.Common.MGeometry.IAnimatable.AnimationDone(string sName)
    {
    }
    public void RefreshSurveyTree()
    {
      addChildren();
    }
    /// <summary>
    /// Clears every child, then adds one DBSurveyFiles node holding a DBSurveyFile for each source
    /// file ID in the database, and finally rebuilds the regions.
    /// </summary>
    private void addChildren()
    {
      Alvetro.Common.DTM.NaviModelBaseDB db = tree.db;
      m_Children.Clear();

      DBSurveyFiles sfls = new DBSurveyFiles();
      AddChildrenSafe(sfls);

      List<int> FileIDs = db.getSourceFiles();
      foreach (int fID in FileIDs)
      {
        DBSurveyFile sfl = new DBSurveyFile(fID, db);
        sfls.AddChildrenSafe(sfl);
      }

      updateRegions();
    }
    public void updateRegions()
    {
      // RemoveAt shifts the later items down, so i-- makes sure the item that moves into slot i is
      // checked too.
      for (int i = 0; i < m_Children.Count; i++)
      {
        if (m_Children[i] is DBSurveyRegionCollection)
        {
          m_Children.RemoveAt(i--);
        }
      }
      regions = new DBSurveyRegionCollection();
      AddChildrenSafe(regions);


      // Each cleaned region stored in the database becomes a region node.
      foreach (Alvetro.Common.DTM.Maps.Helpers.CleanedRegion clean in tree.db.getCleanedRegions())
      {
        regions.addRegion(new NMCleanedRegion(tree.db, clean.line));
      }

      var scanpatchfiles = tree.db.getScanPatchFiles();
      if (scanpatchfiles != null)
      {
        // A patch file whose FilteredRegion constructor throws is left out, and the remaining ones
        // are still added.
        foreach (var item in scanpatchfiles)
        {
          try
          {
            var sr = new FilteredRegion(item);
            regions.addRegion(sr);
          }
          catch (Exception)
          { }
        }
      }

      InvokeRefresh();
    }
    public void fitPaletteToData()
    {
      // Only runs when the project turns on automatic palette fitting and a color mode is set.
      if (!(GlobalSingleton.DataModel.projectSettings.generalSettings.autofitpalette))
      {
        return;
      }

      NMColorMode mode = getColorMode();
      if (mode == null)
      {
        return;
      }
      mode.fitPaletteToData(tree.db);
    }
    public int[] getPaletteColors()
    {
      // Returns null when there is no color mode or the mode has no palette.
      NMColorMode mode = getColorMode();
      if (mode == null)
      {
        return null;
      }
      SelroNor.IPalette pal = mode.getPalette();
      if (pal == null)
      {
        return null;
      }
      return pal.getColors();
    }
    /// <summary>
    /// Picks a color mode that matches the data. A stored "intensity" mode (any case) falls back to
    /// "Depth" when there is no intensity data but multibeam exists. Any other or null mode
    /// switches to "Intensity" with a flat surface when there is intensity data but no multibeam.
    /// </summary>
    private void initColorMode()
    {
      bool hasMb = hasMultibeam();
      bool hasI = hasIntensity(tree?.db);

      if (m_colorMode?.ToLower() == "intensity")
      {
        if ((hasI == false) && (hasMb == true))
        {
          m_colorMode = "Depth";
        }
        return;
      }
      else
      {
        if ((hasMb == false) && (hasI == true))
        {
          m_colorMode = "Intensity";
          SetSurface("Flat");
        }
      }
    }
    private bool hasMultibeam()
    {
      return (GetBeams() > 0);
    }
    /// <summary>
    /// A name counts as intensity data when ".sidescanI" (10 characters) ends it or is followed by
    /// exactly one digit from 0 to 3. "a.sidescanI2" matches, while "a.sidescanI4" and
    /// "a.sidescanI.txt" do not. Only the first occurrence in each name is checked.
    /// </summary>
    private static bool hasIntensity(Alvetro.Common.DTM.NaviModelBaseDB db)
    {
      List<string> a = db?.getFileNames();
      if (a == null) return false;


      foreach (string s in a)
      {
        int sid = s.IndexOf(".sidescanI");
        if (sid >= 0)
        {
          /* If .sidescanI is last in string return true */
          if (s.Length == sid + 10) return true;

          if (s.Length == sid + 10 + 1)
          {
            if (s.Last() == '0') return true;
            if (s.Last() == '1') return true;
            if (s.Last() == '2') return true;
            if (s.Last() == '3') return true;
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Resets the tree and then rebuilds the children and displayers from the same database.
    /// </summary>
    private void Reinit()
    {
      tree.Reset(GlobalSingleton.glp, true);
      addChildren();
      disps = Alvetro.Common.DTM.Maps.GeometryMapDisplayer.getDisplayers(tree.db);
    }

    public void addCleanedRegionToProjectTree(Alvetro.Common.DTM.Maps.Helpers.DataPolyline line)
    {

      // Ignored when there is no line or no database. regions may be null before updateRegions has
      // run, hence the null-conditional call.
      if ((line == null) || (tree == null)) return;
      NMCleanedRegion m = new NMCleanedRegion(tree.db, line);
      regions?.addRegion(m);
    }

    /// <summary>
    /// Ends a cleaning that deleted points inside area_cm (the deletions are already written): the
    /// area is kept as a cleaned region under the cleaning's name, shown in the project tree.
    /// </summary>
    public void AcceptDeleteEnd(List<Alvetro.Common.MGeometry.EVector3D> area_cm, string name)
    {
      if (tree == null) return;
      // The database stores the region and returns its line, which becomes a node in the tree.
      addCleanedRegionToProjectTree(tree.db.addCleanedRegion(name, area_cm));
      GlobalSingleton.updateAllViews();
    }
    public void CustomEdit(pluginParameters pip)
    {
      // Rejected points are always left out of the plugin input, and the run is queued as a
      // command named after the plugin.
      pip.includeRejected = false;
      GlobalSingleton.CmdManager.Add(pip.name, doPluginCleaningTool, pip);
    }
    /// <summary>
    /// Writes the points inside pip.area to a temporary file, runs the plugin executable on it and
    /// waits for it to exit. If the plugin changed the file, its result is re-imported as a patch.
    /// Rates are points × 1000 / elapsed ms, with Max(1, …) to avoid dividing by zero: 500000
    /// points in 2000 ms give 250000 pts/sec.
    /// </summary>
    private void doPluginCleaningTool(object obj, Alvetro.Common.MGeometry.progressCallback cb)
    {
      pluginParameters pip = (pluginParameters)obj;

      try
      {
        int startTime = Environment.TickCount;
        var action = pip.ReturnGUI == CaltaTec.CleanColor.GUI.Slider ? "Score" : "Components";
        long pointsPerSecond = 0;
        GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " Collecting points for S-CAN " + action);
        int collectingStart = Environment.TickCount;

        // A file-time timestamp in the name keeps separate runs from sharing a file.
        var scanfile = DataModel.getTempFolder() + @"\navimodel." + DateTime.Now.ToFileTime().ToString() + ".plugin.dbpoints";

        var pointStats = saveBinaryDbPointsFile(tree?.db, new Alvetro.Common.MGeometry.EPolygon2D(pip.area), scanfile, pip.includeRejected, (double progress) =>
        {
          cb(progress, "Collecting Points");
        });

        int collectingEnd = Environment.TickCount;
        pointsPerSecond = 1000 * pointStats.totalPoints / Math.Max(1, collectingEnd - collectingStart);
        GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " Done (" + Alvetro.Utils.EUtil.Format(pointsPerSecond) + " pts/sec)");

        System.IO.FileInfo fi = new System.IO.FileInfo(scanfile);
        // An empty or missing output means the area held no points; the warning is shown through
        // MF_Invoke.
        if (!fi.Exists || fi.Length == 0)
        {
          GlobalSingleton.MF_Invoke((GlobalSingleton.voidDel)delegate
          {
            Alvetro.Utils.EMessageBox.ShowWarning("No points in area", pip.name);
          });
          return;
        }

        if (!System.IO.File.Exists(scanfile))
        {
          return;
        }

        // Taken before the plugin runs, so a changed write time later shows that the plugin wrote
        // results back.
        var lwt = System.IO.File.GetLastWriteTime(scanfile);

        cb(-1, pip.name);

        var process = new Alvetro.Utils.EProcess();
        process.StartInfo.FileName = pip.applicationPath;
        // The points file path is appended in quotes after the configured arguments.
        process.StartInfo.Arguments = pip.arguments + " \"" + scanfile + "\"";

        if (System.IO.File.Exists(process.StartInfo.FileName))
        {
          GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " Calculating S-CAN " + action + " for " + Alvetro.Utils.EUtil.Format(pointStats.totalPoints) + " points");
          int calcStart = Environment.TickCount;
          process.Start();
          process.WaitForExit();
          int calcEnd = Environment.TickCount;
          pointsPerSecond = 1000 * pointStats.totalPoints / Math.Max(1, calcEnd - calcStart);
          GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " Done (" + Alvetro.Utils.EUtil.Format(pointsPerSecond) + " pts/sec)");

          var lwt_new = System.IO.File.GetLastWriteTime(scanfile);
          // Re-imports only when the plugin exited with code 0 and touched the file; otherwise the
          // progress reports no changes.
          if ((process.ExitCode == 0) && (lwt_new != lwt))
          {
            GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " Collecting results, building patch");
            int startBuildPatch = Environment.TickCount;
            
            reImportS_CAN(tree?.db, scanfile, pip, cb);

            // Raw points are reset after the patch is built.
            tree.ResetRawPoints(true);

            int finalBuildPatch = Environment.TickCount;
            pointsPerSecond = 1000 * pointStats.totalPoints / Math.Max(1, finalBuildPatch - startBuildPatch);
            GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " Done (" + Alvetro.Utils.EUtil.Format(pointsPerSecond) + " pts/sec)");
            int finalTime = Environment.TickCount;
            pointsPerSecond = 1000 * pointStats.totalPoints / Math.Max(1, finalTime - startTime);
            double totalTime = (finalTime - startTime) / 1000.0;
            GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " Your S-CAN " + action + " performance " + Alvetro.Utils.EUtil.Format(pointsPerSecond) + " pts/sec (" + pointStats.totalPoints.ToString() + " points in " + totalTime.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + " seconds)");
            CaltaTec.S_CAN.sendScanStatistics(action, pointStats.totalPoints, totalTime);
          }
          else
          {
            cb(1, "No changes found...");
          }
        }
        else
        {
          failedStart(pip, "Path does not contain a valid file");
        }

        // Deleting the temporary file is best effort; failures are ignored.
        try
        {
          System.IO.File.Delete(scanfile);
        }
        catch (Exception)
        { }
      }
      catch (System.ComponentModel.Win32Exception e)
      {
        // Win32Exception, e.g. from starting the process, is reported on the main form's thread;
        // other exceptions are not caught here.
        GlobalSingleton.MF.BeginInvoke(new failedStart_del(failedStart), new object[] { pip, e.Message });
      }
    }

    /// <summary>
    /// Builds a patch next to the database named FileName + "." + timestamp + ".score.patch" for
    /// Slider or ".components.patch" for Chunks. Only the slider path keeps CleaningStats; for
    /// components res stays null, which patchCreated treats as no error. The reader is closed
    /// before patchCreated is posted through GlobalSingleton.invoke.
    /// </summary>
    private void reImportS_CAN(Alvetro.Common.DTM.NaviModelBaseDB db, string fn, pluginParameters pip, Alvetro.Common.MGeometry.progressCallback progress)
    {
      if (db == null) return;
      var br = Alvetro.Utils.EFile.readFile(fn, false);
      if (br == null) return;

      CaltaTec.CleaningStats res = null;

      string dbfn = db.FileName + "." + System.DateTime.Now.ToStringCC();
      if (pip.ReturnGUI == CaltaTec.CleanColor.GUI.Slider)
      {
        dbfn += ".score.patch";
        res = CaltaTec.S_CAN.createSliderPatch(br, dbfn, pip.area, progress);
      }
      if (pip.ReturnGUI == CaltaTec.CleanColor.GUI.Chunks)
      {
        dbfn += ".components.patch";
        CaltaTec.S_CAN.createComponentsPatch(br, dbfn, pip.area, pip.props, progress);
      }
      br.Close();

      GlobalSingleton.invoke(() =>
      {
        patchCreated(res, pip, dbfn);
      });
    }
    /// <summary>
    /// Shows the error and stops if the stats carry one. Otherwise it rebuilds the children so the
    /// new patch shows as a FilteredRegion, and asks the user. Index 1 is "Close"; any other answer
    /// finds the region by a case-insensitive path match and cleans its whole area.
    /// </summary>
    public void patchCreated(CaltaTec.CleaningStats result, pluginParameters pip, string patchfn)
    {
      if (result != null && result.error != null)
      {
        Alvetro.Utils.EMessageBox.ShowError(result.error, "Create .patch");
        return;
      }

      addChildren();

      if (Alvetro.Utils.EMessageBox.Show("Clean now, or close to clean at a later time.", pip.name + " calculated", "Clean now|Close", Alvetro.Utils.MessageIcon.Question) == 1)
      {
        return;
      }

      var fr = getFilteredRegion(patchfn);
      if (fr == null) return;
      fr.onCleanEntireArea();
    }
    private FilteredRegion getFilteredRegion(string patchfn)
    {
      return getSelectables<FilteredRegion>()
        .FirstOrDefault(g => g.patchfn.ToLower() == patchfn.ToLower());
    }
    private void failedStart(pluginParameters pip, string message)
    {
      // Choosing Yes opens cleaningplugins.txt from the program data folder in a text editor.
      if (Alvetro.Utils.EMessageBox.Show("Failed to start " + pip.name + " at " + pip.applicationPath + ". The tool was canceled with the following message: " + message +
        "\n\nplease check cleaningplugins.txt to verify if the path to your plugin is currect.\n\nOpen cleaningpoints.txt?", "Couldn't start plugin!", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
      {
        Alvetro.Utils.EUtil.StartTextEditor(Alvetro.Utils.EUtil.GetProgramDataFolder() + "\\cleaningplugins.txt");
      }
    }
    public override bool DoMapExist(string surface)
    {
      // Exact, case-sensitive match against the surface list; a null list counts as no map.
      List<string> mods = getSurfaces();
      if (mods == null) return false;

      if (mods.Contains(surface)) return true;

      return false;
    }
    /// <summary>
    /// Creates a new database with cell size nCellsize and one source file "Difference Beam". Every
    /// pair of boxes from the two surfaces that touch in 2D contributes their intersection, and
    /// each grid cell in it is sampled from both surfaces. The result is s1 + s2 (Additive) or s1 −
    /// s2 (Difference); any other mode stores 0. Maps are built from the invalidated cells at the
    /// end.
    /// </summary>
    public static void DifferenceModel(iCalDifferenceSurface s1, iCalDifferenceSurface s2, int nCellsize, string sFile, DataModel.DTMCalculationMode calculationMode, Alvetro.Common.MGeometry.progressCallback cb)
    {
      // Appends the DB extension when the given name lacks it.
      if (CaltaTec.NaviModelDB.isDBExtension(sFile) == false) sFile += CaltaTec.NaviModelDB.DBExtension();

      CaltaTec.NaviModelDB db;
      try
      {
        db = new CaltaTec.NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), sFile, nCellsize);
      }
      catch (Exception)
      {
        Alvetro.Utils.EMessageBox.Show("Unable to create new DB file..");
        return;
      }


      Alvetro.Common.DTM.Maps.Helpers.commitMapData mc = new Alvetro.Common.DTM.Maps.Helpers.commitMapData(db);
      int fileID = db.getFileID("Difference Beam", true);
      Alvetro.Common.DTM.Points.Indexation.dbRawPointIndexer drpi =
        new Alvetro.Common.DTM.Points.Indexation.dbRawPointIndexer_V2(db, fileID);

      List<Alvetro.Common.MGeometry.EBoundingBox> bbs = new List<Alvetro.Common.MGeometry.EBoundingBox>();

      {
        List<Alvetro.Common.MGeometry.EBoundingBox> b1 = s1.GetBoxesToProcess();
        List<Alvetro.Common.MGeometry.EBoundingBox> b2 = s2.GetBoxesToProcess();

        for (int i = 0; i < b1.Count; i++)
        {
          var bb1 = b1[i];
          for (int ii = 0; ii < b2.Count; ii++)
          {
            var bb2 = b2[ii];
            if (bb1.Touch2D(bb2))
            {
              var newbb = new Alvetro.Common.MGeometry.EBoundingBox();
              newbb.xmin = Math.Max(bb1.xmin, bb2.xmin);
              newbb.xmax = Math.Min(bb1.xmax, bb2.xmax);
              newbb.ymin = Math.Max(bb1.ymin, bb2.ymin);
              newbb.ymax = Math.Min(bb1.ymax, bb2.ymax);
              bbs.Add(newbb);
            }
          }
        }
      }

      var points = new List<Alvetro.Common.MGeometry.EVector3D>();

      for (int i = 0; i < bbs.Count; i++)
      {
        if (cb != null) cb((1.0 * i) / bbs.Count, "Calculating difference");

        Alvetro.Common.MGeometry.EBoundingBox bb = bbs[i];

        int minX = getFirstCellInside(nCellsize, bb.xmin);
        int maxX = getFirstCellInside(nCellsize, bb.xmax);
        int minY = getFirstCellInside(nCellsize, bb.ymin);
        int maxY = getFirstCellInside(nCellsize, bb.ymax);

        // Counts cells whose centres lie in [min, max). With cell size 2 and x from 3 to 9, minX
        // is 1 and maxX is 4, giving 3 columns with centres 3, 5 and 7.
        int nx = maxX - minX;
        int ny = maxY - minY;
        int n = nx * ny;
        if (n != 0)
        {
          var v1 = new List<Alvetro.Common.MGeometry.EVector3D>(n);
          var v2 = new List<Alvetro.Common.MGeometry.EVector3D>(n);
          var v3 = new List<Alvetro.Common.MGeometry.EVector3D>(n);

          for (int y = minY; y < maxY; y++)
          {
            for (int x = minX; x < maxX; x++)
            {
              double X = x * nCellsize + nCellsize * 0.5;
              double Y = y * nCellsize + nCellsize * 0.5;
              v2.Add(new Alvetro.Common.MGeometry.EVector3D(X, Y));
              v1.Add(new Alvetro.Common.MGeometry.EVector3D(X, Y));
            }
          }

          // v2 is filled from s1 and v1 from s2, so a below is s1 and b is s2.
          s1.GetDTMZ(v2, 0, n - 1, nCellsize, null);
          s2.GetDTMZ(v1, 0, n - 1, nCellsize, null);

          for (int ii = 0; ii < n; ii++)
          {
            // A cell is kept only when neither surface returned -2147483648.0 for it.
            if ((v2[ii].z != -2147483648.0) && (v1[ii].z != -2147483648.0))
            {
              var a = v2[ii];
              var b = v1[ii];

              double z = 0;
              if (calculationMode == DataModel.DTMCalculationMode.Additive)
              {
                z = b.z + a.z;
              }
              else if (calculationMode == DataModel.DTMCalculationMode.Difference)
              {
                z = a.z - b.z;
              }

              v3.Add(new Alvetro.Common.MGeometry.EVector3D(b.x, b.y, z));
              // Marks the cell's map as changed so createMapsFromPoints rebuilds it.
              mc.invalidateMap((int)b.x, (int)b.y);
            }
          }
          points.AddRange(v3);
          // Points are flushed to the indexer each time the buffer passes 10000, which keeps
          // memory bounded; the rest is added after the loop.
          if (points.Count > 10000)
          {
            drpi.addPoints(points);
            points.Clear();
          }
        }
      }

      if (cb != null) cb(1, "Calculating difference");
      drpi.addPoints(points);
      drpi.done();

      db.report("Difference model created from " + s1.GetFileName() + " and " + s2.GetFileName());
      db.createMapsFromPoints(cb, mc);
    }

    /// <summary>
    /// Returns the index of the first cell whose centre, startCell × cellSize + cellSize / 2, is at
    /// least min. It starts from the rounded quotient, steps down while the centre is above min,
    /// then up while it is below. For cellSize 2 and min 3, round(1.5) is 2, centre 5 steps down to
    /// 3, and the result is 1.
    /// </summary>
    private static int getFirstCellInside(int cellSize, double min)
    {
      int startCell = (int)Math.Round(min / cellSize);
      double Start = startCell * cellSize + cellSize / 2;

      while (Start > min)
      {
        Start -= cellSize;
        startCell--;
      }

      while (Start < min)
      {
        Start += cellSize;
        startCell++;
      }

      return startCell;
    }
    private static List<Alvetro.Common.MGeometry.EBoundingBox> getBoxesToProcess(DBSurvey db1)
    {
      // Gives one bounding box per leaf map of the current geometry mode.
      List<int[]> maps = db1.getLeafMapsOfCurrentGeometryMode();
      var res = new List<Alvetro.Common.MGeometry.EBoundingBox>();
      foreach (var map in maps)
      {
        res.Add(db1.tree.db.getMapBoundingBox(map));
      }
      return res;
    }

    private void startGenerateModelThumbnail()
    {
      // The bounding box is read on the caller's thread, and only the thumbnail work runs on the
      // new thread.
      var data = GetBoundingBox();
      runThread(() => wGenerateThumbnail(this, data));
    }
    public static void runThread(System.Action job)
    {
      // The thread runs at lowest priority and is not set as a background thread, so it keeps the
      // process alive until the job ends.
      new System.Threading.Thread(() => job())
      {
        Name = "GenerateTerrainThumbnail",
        Priority = System.Threading.ThreadPriority.Lowest
      }.Start();
    }

    public System.Net.IPEndPoint remoteAccess;
    private System.Threading.Thread remoteAccessHandler;
    public int lastRev = -1;
    private DateTime importStartTime = DateTime.MinValue;
    private DBCleanPlane cleaningPlane;
    private NoiseCalcOpenCLEngine calcEngine;
    private EC3D.EC3DForm ec3dCleaningForm;
  }
}
