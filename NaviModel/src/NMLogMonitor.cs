/*
 * Watches a folder for files with one extension and publishes, as a live data text entry, the name
 * of the file most recently created or written. OnTimer starts a background check at most once per
 * check_interval_s. That check compares each file's write time and size with fileinfomap and
 * replaces status. Changing dir or ext drops the map, so the next check records a fresh baseline.
 * s_onLogMonitor asks for a folder and extensions, then creates one monitor and one dashboard
 * widget per extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using Alvetro.Common.SystemExtensions;
using System.IO;
using System.Text;

namespace NaviModel
{
  public class NMLogMonitor : ENMSelectable
  {
    /// <summary>
    /// Series name used both when check publishes and when s_onLogMonitor binds a dashboard widget,
    /// so the two stay matched.
    /// </summary>
    public string seriesname {
      get {
        return "Log file";
      }
    }

    private string dir = "";
    private string ext = "";
    private double check_interval_s = 5;
    private string ignorefiles = "";

    /// <summary>
    /// A null file means failure, and error then holds the text shown on the status bulb.
    /// </summary>
    private class Status {
      public string file;
      public string error = "";

      public Status() { }
      public Status(string error, string file) {
        this.error = error;
        this.file = file;
      }
    }
    private Status status = new Status();

    public NMLogMonitor()
    {
      EModel.Name = "Log Monitor";
    }

    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
      base.GetDynamicGrid(dgc);
      dgc.addCategory("Log Monitor");
      dgc.addDirectory("Folder", "dir", "Folder to monitor.");
      dgc.addString("Extension", "ext", "Extension to look for.");
      dgc.addDouble("Check interval", "check_interval_s", "s", 1, "The monitored directory is checked for changes every n seconds.");
      dgc.addString("Ignore files", "ignorefiles", "Files to ignore, separated by ; character.");
    }

    public override void Serialize(ESerializer ser)
    {
      base.Serialize(ser);

      ser.SerializeString(ref dir, "FolderToMonitor");
      ser.SerializeString(ref ext, "Extension");
      ser.SerializeDouble(ref check_interval_s, "CheckInterval", 5);
      ser.SerializeString(ref ignorefiles, "IgnoreFiles");
    }

    public override bool OnTimer(int ticks)
    {
      var ret = base.OnTimer(ticks);

      // When dir or ext differs from the last tick, the baseline is discarded and the next check
      // reports Initializing.
      if (DirtyCheck.begin(this, "thg").add(dir).add(ext).isDirty()) {
        fileinfomap = null;
      }

      var now = DateTime.UtcNow;
      // lastcheck starts at DateTime.MinValue, so the first tick checks at once. The checking flag
      // keeps checks from overlapping, and the interval is measured from each check's start.
      if ((now - lastcheck).TotalSeconds > check_interval_s && !checking) {
        lastcheck = now;
        checking = true;
        Task.Run(() => {
          check();
          checking = false;
        });
      }


      if (DirtyCheck.begin(this, "ee").add(status.error).add(status.file).isDirty()) {
        Refresh(this);
      }

      return ret;
    }

    public override void GetTreeNodeInfo(TreeNodeInfo tni)
    {
      base.GetTreeNodeInfo(tni);

      StatusBulbs.Type type;
      string txt;

      if (status.file != null) {
        type = StatusBulbs.Type.action;
        txt = status.file;
      } else {
        type = StatusBulbs.Type.failure;
        txt = status.error;
      }

      tni.status_bulps.Add(new StatusBulb(type, txt));
    }

    protected override string getFileOrFolderAssociated(){
      return dir;
    }

    public override string GetLabel()
    {
      return base.GetLabel();
    }

    private bool checking;
    private DateTime lastcheck;
    private class info {
      public string fn;
      public DateTime LastWriteTimeUtc;
      public long Length;

        public info(string fn) {
            this.fn = fn;
        }

      /// <summary>
      /// Reads the file afresh, stores its write time and length, and reports whether either
      /// differed from the stored values. On a new info both start at their defaults, so the first
      /// call on an existing file returns true.
      /// </summary>
      internal bool changed() {
        var changed = false;
        var fi = new FileInfo(fn);

        changed |= set(ref LastWriteTimeUtc, fi.LastWriteTimeUtc);
        changed |= set(ref Length, fi.Length);

        return changed;
      }

      private static bool set<T>(ref T oldval, T newval) where T : struct {
        var changed = !oldval.Equals(newval);
        oldval = newval;
        return changed;
      }
    }
    /// <summary>
    /// Keyed by the paths collectFiles returns; null means no baseline yet. Entries are only ever
    /// added, so files that disappear stay in the map but are no longer read.
    /// </summary>
    private SortedDictionary<string,info> fileinfomap;

    /// <summary>
    /// Publishes the result as name{state=good}, or &lt;NONE&gt;{state=bad} when no file was
    /// reported, e.g. app.log{state=good}.
    /// </summary>
    private void check() {
      try {
        status = rr();
        var sb = new StringBuilder();


        sb.Append(status.file != null ? status.file : "<NONE>");
        sb.Append("{");
        sb.Append("state=");
        sb.Append( (status.file != null) ? "good" : "bad" );
        sb.Append("}");

        GlobalSingleton.LiveDataHandler.AddData(this,
                                                sb.ToString(),
                                                seriesname, null);

        
      }
      catch (Exception) { }
    }


    private Status rr() {
      try {
                if (string.IsNullOrEmpty(dir)) {
                    return new Status("No directory defined", null);
                }
                if (string.IsNullOrEmpty(ext)) {
                    return new Status("No extension defined", null);
                }
                if (!Directory.Exists(dir)) {
                    return new Status("Directory does not exist", null);
                }

                // Normalises the extension to a wildcard pattern: ' .log ' and '*.log' both become
                // '*.log', and 'log' becomes '*log'.
                var extn = ext.Trim();
                extn = extn.Trim('*');
                extn = "*" + extn;

                var fileNameCollection = EUtil.collectFiles(dir, extn);
                if (!fileNameCollection.Any()) {
                    return new Status("Not logging", null);
                }

                // Filtering happens after the emptiness check, so if every file is ignored the
                // loops below find nothing and the result is Initializing, then Not logging.
                fileNameCollection = remoteIgnoreFiles(fileNameCollection);

                // The first pass only records the files and their current state, so existing
                // files are not reported as new or changed. The real result comes from the next check.
                if (fileinfomap == null) { 
                    fileinfomap = new SortedDictionary<string, info>(); // New file info map

                    // Read each log file in the folder.
                    foreach (var fn in fileNameCollection) {
                        var firstinfo = new info(fn);
                        firstinfo.changed();
                        fileinfomap.Add(fn, firstinfo);
                    }
                    return new Status("Initializing", null);
                }

                var newinfos = new List<info>();
                var changedinfos = new List<info>();

                // Read each log file in the folder.
                foreach (var fn in fileNameCollection) {
                    info sizeinfo;
                    // A new file lands in both lists, because its first changed() call differs
                    // from the defaults. newinfos is checked first, so the new file wins.
                    if (!fileinfomap.TryGetValue(fn, out sizeinfo)) {
                        sizeinfo = new info(fn);
                        fileinfomap.Add(fn, sizeinfo);
                        newinfos.Add(sizeinfo);
                    }
                    // Check its modification time to see if it has been changed.
                    if (sizeinfo.changed()) {
                        changedinfos.Add(sizeinfo);
                    }
                }

                if (newinfos.Any()) {
                    // Among several new files the one with the latest write time is reported, e.g.
                    // a 10:05 file over a 10:00 one. Only the file name, without folder, is shown.
                    var newestFile = newinfos.MaxBy(k => k.LastWriteTimeUtc);
                    return new Status(null, Path.GetFileName(newestFile.fn));
                }

                if (changedinfos.Any()) {
                    var changedNewest = changedinfos.MaxBy(k => k.LastWriteTimeUtc);
                    return new Status(null, Path.GetFileName(changedNewest.fn));
                }

        // No new or changed file since the previous check, so a log that stays idle for one
        // interval shows as not logging.
        return new Status("Not logging", null);
      } catch (Exception) {
      }

      return new Status("Error", null);
    }

    string[] getignorefilesarray() {
      // Empty entries, such as those from a trailing ';', are dropped, since Contains("") matches
      // every name and would ignore all files.
      return ignorefiles.Split(';').Select(q => q.Trim()).Where(q => q.Length > 0).ToArray();
    }

    /// <summary>
    /// Removes entries in place from the list it is given. The index steps back after each removal
    /// so the element shifted into that slot is tested too.
    /// </summary>
    List<string> remoteIgnoreFiles(List<string> files) {
      if (string.IsNullOrEmpty(ignorefiles))
        return files;

      var igs = getignorefilesarray();
    
      for (int i = 0; i < files.Count; i++) {
        if (fileisignored(Path.GetFileName(files[i]), igs)) {
          files.RemoveAt(i);
          i--;
        }
      }

      return files;
    }

    /// <summary>
    /// Substring match on the bare file name, so the entry 'debug' ignores 'app_debug.log'.
    /// </summary>
    static bool fileisignored(string fn, string[] aa) {
      foreach (var a in aa) {
        if (fn.Contains(a)) return true;
      }
      return false;
    }

    /// <summary>
    /// Proposes the distinct extensions found in the folder, dots stripped and comma separated,
    /// then makes one monitor per entry of the edited list. An empty entry yields a monitor
    /// reporting No extension defined. A name like '.log' becomes 'LOG Monitor'.
    /// </summary>
    public static void s_onLogMonitor() {
      var dir = EUtil.GetUserFolder("Select a root directory", "Create Log Monitors", "recentwatchdir", "");
      if (dir == null) return;

      var extensions = EUtil.collectFiles(dir, (string)null).Select(k => Path.GetExtension(k)).Distinct().ToList().Select(k => k.Trim('.'));
      var exts = string.Join(",", extensions);

      exts = EUtil.GetUserString("List extensions to monitor (comma separated list)", "Log monitors", exts);
      if (exts == null) return;

      var monitorextensions = exts.Split(',').ToList();

      var ldm = GlobalSingleton.DataModel.GetLiveDataManager(true);


      var dashboardview = new Dashboard.NMDashboardView();
      GlobalSingleton.DataModel.GetViews().AddChild(dashboardview);


      foreach (var ext in monitorextensions) {
        var logmon = new NMLogMonitor();
        logmon.EModel.Name = ext.Trim('.').ToUpper() + " Monitor";
        logmon.ext = ext;
        logmon.dir = dir;

        ldm.AddChild(logmon);

        var ttw = new Dashboard.TextTypeWidget(logmon, logmon.seriesname);
        ttw.setStatusStyle();
        ttw.EModel.Name = ext.Trim('.').ToUpper();
        dashboardview.AddChild(ttw);
      }
    }

  }

}
