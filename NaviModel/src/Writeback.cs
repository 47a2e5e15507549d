/*
 * Writes edited points from local databases back to the external sources their blocks came from.
 * onSaveToExternal lets the user choose blocks (modified ones preselected) and refuses to start
 * while jobs are queued. It then rewrites each chosen block's external path to match a current
 * connection and queues one job per block on the global command manager. Each job streams the
 * block's points into a writer from ExternalWriterFactory, counts accepted and deleted points,
 * clears the block's modified flag on success, and hands the stats back through
 * GlobalSingleton.invoke for logging or an error box.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CaltaTec;

namespace NaviModel
{
  class Writeback
  {
    /// <summary>
    /// Any exception before the jobs are queued, such as an unresolvable external path, is shown as
    /// an error box and nothing is queued.
    /// </summary>
    public static void onSaveToExternal(List<NaviModelBaseDB> v)
    {
      try
      {
        // gui collect entries
        var entries = getEntriesFromUser(v);
        // Null means the user cancelled or a precondition failed; the reason has already been
        // shown.
        if (entries == null)
        {
          return;
        }

        //resolve which connections to use for writeback
        resolveExternalPaths(entries);

        //execute writeback
        List<wbjob> jobs = new List<wbjob>();
        // One job per selected block, so each block is written back as its own queued command with
        // its own progress callback.
        foreach (var e in entries)
        {
          wbjob j = new wbjob(e.db, e.bi);
          jobs.Add(j);
        }
        foreach (wbjob job in jobs)
        {
          // job is the foreach variable, so each lambda captures the job for its own iteration.
          ECmdManager.GlobalManager.Add("Write back", (o, cb) => { job.execute(cb); });
        }
      }
      catch (Exception ex)
      {
        EMessageBox.ShowError(ex.Message, "Writeback was not started");
      }
    }

    private static List<Entry> getEntriesFromUser(List<NaviModelBaseDB> v)
    {
      List<Entry> entries = createEntries(v);
      if (entries.Count == 0)
      {
        EMessageBox.ShowWarning("No writeback handlers found.", "Save to external");
        return null;
      }

      // Checked after the no-handler check but before the selection dialog, so the user is not
      // asked to choose while other jobs could conflict.
      if (GlobalSingleton.CmdManager.queueSize() != 0)
      {
        EMessageBox.ShowWarning(
          "Jobs are already running. Can't perform writeback, as write operations may conflict. Please wait for other jobs to finish.",
          "Save to external");
        return null;
      }

      // Null from the dialog means cancel and is passed on without a message; an empty selection
      // gets a warning instead.
      entries = getBlockSelectionFromUser(entries);
      if (entries == null) return null;
      if (entries.Count == 0)
      {
        EMessageBox.ShowWarning("Nothing selected", "Save to external");
        return null;
      }

      return entries;
    }


    public static List<blockInfo> getBlockInfoList(NaviModelBaseDB db)
    {
      List<blockInfo> list = new List<blockInfo>();

      // find blocks with external path
      int maxid = db.getMaxFileID();
      // File ids are scanned from 0 up to and including getMaxFileID. Ids with a null external
      // path are skipped.
      for (int i = 0; i <= maxid; i++)
      {
        string ext = db.getExternalPath(i);
        if (ext != null)
        {
          blockInfo bi = new blockInfo {nmid = i, externalPath = ext};
          list.Add(bi);
        }
      }

      // find blocks with writeback support
      return getBlocksWithWritebackAbility(list);
    }

    /// <summary>
    /// Writes each listed block in order, stopping at the first cancellation. On an exception the
    /// message goes into error and the counts so far are still returned.
    /// </summary>
    public static WriteStats wsaveBlocksToExternal(List<blockInfo> kkk, NaviModelBaseDB db, progressCallback cb)
    {
      WriteStats wstats = new WriteStats();
      bool cancelled = false;
      try
      {
        foreach (blockInfo element in kkk)
        {
          // open connection
          var writer = ExternalWriterFactory.createWriter(element.externalPath, db);

          //transfer beams only
          foreach (List<DatabaseRecord> bRecords in db.pointDB.iteratePoints(new int[] {element.nmid}, cb))
          {
            // Deleted records are counted as rejected. Every other record is counted as accepted,
            // and both kinds are passed to the writer.
            foreach (var bRecord in bRecords)
            {
              //counting what is accepted and rejected by mapfilters 
              if (bRecord.deleted)
                wstats.deleted++;
              else
                wstats.accepted++;
            }

            // A false return means the progress callback cancelled. Even then the writer is closed,
            // but the block stays marked as modified.
            if (!writer.updatePoints(bRecords))
            {
              cancelled = true;
              break; // Writing cancelled from cb function
            }
          }

          //clear dtm modified flag 
          writer.close();
          // The update time and the cleared modified flag are recorded only after the whole block
          // is written. A cancelled block keeps both unchanged.
          if (cancelled)
            break;
          writer.registerUpdateTime(db, element.nmid);
          db.setModified(element.nmid, false);
        }
      }
      catch (Exception ex)
      {
        wstats.error = ex.Message;
      }

      return wstats;
    }

    private static List<blockInfo> getBlocksWithWritebackAbility(List<blockInfo> blockInfos)
    {
      List<blockInfo> v = new List<blockInfo>();
      foreach (var x in blockInfos)
      {
        // Blocks whose external path no factory writer can handle are dropped, so they never
        // appear in the selection dialog.
        if (ExternalWriterFactory.hasWriterForExternalPath(x.externalPath))
        {
          v.Add(x);
        }
      }

      return v;
    }

    public static List<Entry> createEntries(List<NaviModelBaseDB> v)
    {
      List<Entry> entries = new List<Entry>();
      foreach (NaviModelBaseDB db in v)
      {
        List<blockInfo> blocks = getBlockInfoList(db);
        for (int i = 0; i < blocks.Count; i++)
        {
          var entry = new Entry();
          entry.db = db;
          entry.bi = blocks[i];

          //for display
          entry.modified = db.fileModified(entry.bi.nmid);
          // modified and blockname are looked up once here for the dialog. modified also decides
          // which rows start selected.
          entry.blockname = db.getFileName(entry.bi.nmid);
          entries.Add(entry);
        }
      }

      return entries;
    }

    /// <returns>returns null if dialog is cancelled, it may return empty list </returns>
    private static List<Entry> getBlockSelectionFromUser(List<Entry> v)
    {
      // Rows list the database name and block name in the same order as v, so the returned indices
      // map straight back to entries.
      List<string> headers = new List<string>();
      headers.Add("DTM");
      headers.Add("Name");
      List<List<string>> rows = new List<List<string>>();
      List<int> initials = new List<int>();
      for (var i = 0; i < v.Count; i++)
      {
        var entry = v[i];
        rows.Add(getRow(entry));

        if (entry.modified)
          initials.Add(i);
      }

      var selected = EUtil.listSelectMultiple(headers, rows, "Writeback", 0,
        ColumnHeaderAutoResizeStyle.ColumnContent, null, initials, null, "");
      // Null from listSelectMultiple means the dialog was cancelled; an empty selection gives an
      // empty list.
      if (selected == null) return null;
      List<Entry> res = new List<Entry>();
      foreach (var i in selected)
      {
        res.Add(v[i]);
      }

      return res;
    }


    static List<string> getRow(Entry e)
    {
      return new List<string> {e.db.getDbName(), e.blockname};
    }

    private static void resolveExternalPaths(List<Entry> entries)
    {
      // The blockInfo objects are shared with the entries, so assigning externalPath here changes
      // what each wbjob later writes to.
      var bibi = entries.Select(k => k.bi).ToList();
      var dbs = GlobalSingleton.DataModel.collectDatabases();
      for (int i = 0; i < bibi.Count; i++)
      {
        var path = resolveExternalPath(bibi[i].externalPath, dbs);
        bibi[i].externalPath = path;
      }
    }

    /// <summary>
    /// Rebuilds a stored external path against the current connection list. Exactly one matching
    /// connection is required; none or several throws, which aborts the whole writeback. Paths with
    /// an unknown scheme throw as well.
    /// </summary>
    private static string resolveExternalPath(string externalPath, List<string> databases)
    {
      if (externalPath.StartsWith("naviedit://"))
      {
        List<NaviEditExternalPath> matches = new List<NaviEditExternalPath>();
        NaviEditExternalPath target = new NaviEditExternalPath(externalPath);
        foreach (string connection in databases)
        {
          // Candidates match on database only. The stored path keeps everything but its server,
          // which is taken from the single matching connection.
          if (!connection.StartsWith("naviedit://")) continue;
          NaviEditExternalPath candidate = new NaviEditExternalPath(connection);
          if (target.database == candidate.database)
            matches.Add(candidate);
        }

        if (matches.Count == 1)
        {
          target.server = matches[0].server;
          return target.ToString();
        }

        if (matches.Count == 0)
          throw new Exception("Not connected to NaviEdit database " + target.database);
        throw new Exception("Multiple connections point to a NaviEdit database " + target.database +
                            ", please cleanup your connections to only point to a database once.");
      }

      // The two project-based schemes keep 3 and 4 trailing path parts as the sub path.
      if (externalPath.StartsWith("hips://"))
        return resolveProjectPath(externalPath, databases, "hips://", 3, "hips", "HIPS");

      if (externalPath.StartsWith("starfix://"))
        return resolveProjectPath(externalPath, databases, "starfix://", 4, "starfix", "Starfix");

      throw new Exception("Couldn't resolve writeback handler for " + externalPath);
    }

    /// <summary>
    /// Splits on backslash. The part just before the last subPathParts parts is the project name,
    /// and those last parts are the sub path. Example with subPathParts 3 and parts a\b\P\x\y\z:
    /// project is P and sub path is x\y\z. A connection of the same scheme ending in \P resolves to
    /// that connection plus \x\y\z.
    /// </summary>
    private static string resolveProjectPath(string externalPath, List<string> databases, string scheme,
      int subPathParts, string kind, string kindTitle)
    {
      string[] parts = externalPath.Split('\\');
      string project = parts[parts.Length - subPathParts - 1];
      string subPath = string.Join("\\", parts, parts.Length - subPathParts, subPathParts);
      List<string> matches = new List<string>();
      foreach (string connection in databases)
      {
        if (connection.StartsWith(scheme) && connection.EndsWith("\\" + project))
          matches.Add(connection + "\\" + subPath);
      }

      if (matches.Count == 1) return matches[0];
      if (matches.Count == 0)
        throw new Exception("Not connected to " + kind + " project " + project);
      throw new Exception("Multiple connections point to " + kindTitle + " project named " + project +
                          ", please cleanup your connections to only connect to project once.");
    }

    /// <summary>
    /// Runs on the job's thread; the stats are passed to GlobalSingleton.invoke for reporting
    /// instead of being shown here.
    /// </summary>
    private static void wSaveToExternal(blockInfo bi, NaviModelBaseDB db, progressCallback cb)
    {
      WriteStats wstats = wsaveBlocksToExternal(new List<blockInfo> {bi}, db, cb);

      GlobalSingleton.invoke((() => { onWriteBackFinished(wstats); }));
    }

    private static void onWriteBackFinished(WriteStats wstats)
    {
      // An error takes priority. The partial counts gathered before it are not reported.
      if (wstats.error != null)
      {
        EMessageBox.ShowError("An error occured during writeback" + "\n\n" + wstats.error, "Save to external");
      }
      else
      {
        var accepted = wstats.accepted;
        var rejected = wstats.deleted;
        // Percentages are computed only when there is at least one point, which avoids dividing by
        // zero. Example: 750 accepted and 250 deleted give 1,000 points, 75.0% accepted and 25.0%
        // rejected.
        long total = accepted + rejected;
        if (total > 0)
        {
          double pacc = (100.0 * accepted) / total;
          double prej = 100 - pacc;
          string counts = EUtil.Format(total) + " points in dtm";
          string a = EUtil.Format(accepted) + " accepted (" + EUtil.Format(pacc, "", 1, 1) + "%)";
          string r = EUtil.Format(rejected) + " rejected (" + EUtil.Format(prej, "", 1, 1) + "%)";
          GlobalSingleton.LogMessage("Writeback finished, " + counts + ", " + a + ", " + r);
        }
        else
        {
          GlobalSingleton.LogMessage("Writeback finished, no beams in dtm!");
        }
      }
    }


    /// <summary>
    /// Pairs a database with one block so the queued command can write it back later.
    /// </summary>
    class wbjob
    {
      public NaviModelBaseDB db;
      public blockInfo bi;

      public wbjob(NaviModelBaseDB db, blockInfo bi)
      {
        this.db = db;
        this.bi = bi;
      }

      internal void execute(progressCallback cb)
      {
        wSaveToExternal(bi, db, cb);
      }
    }

    /// <summary>
    /// deleted counts records flagged deleted, which the report calls rejected; error stays null
    /// unless an exception occurred.
    /// </summary>
    public class WriteStats
    {
      public long accepted = 0;
      public long deleted = 0;
      public string error = null;
    }

    /// <summary>
    /// One selectable row: the database, the block's id and external path, and its modified state
    /// and name, used for display and preselection.
    /// </summary>
    public class Entry
    {
      public NaviModelBaseDB db;
      public blockInfo bi;
      public bool modified;
      public string blockname;
    };
  }
}
