/*
 * Works out the sync state of each survey file on a background task and posts changed states back
 * through MF_BeginInvoke. onTimer lets at most one Job exist at a time, and starts a new one only
 * when more than 3 seconds have passed since the previous job was seen to finish. A Job gathers
 * the file list, the database and the known database strings when it is constructed, on the
 * calling thread. It then does the comparison work in run on a task. Job sets done in a finally
 * block, so onTimer releases the job even when run throws.
 */
using SelroNor;
using Alvetro.Common.DTM;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace NaviModel
{
    class SyncStatusFinder
    {
        /// <summary>
        /// MinValue makes the first onTimer call start a job straight away.
        /// </summary>
        DateTime lastRunTime = DateTime.MinValue;
        Job job;

        public SyncStatusFinder()
        {
        }
        public void onTimer(DBSurveyFiles parent)
        {
            if (job == null)
            {
                if ((DateTime.UtcNow - lastRunTime).TotalSeconds > 3)
                {
                    job = new Job(parent);
                    job.start();
                }
            }
            else if (job.done)
            {
                // The gap is measured from when completion is observed, not from the job's start.
                // A job seen finished at t=10s allows the next one at the first tick after t=13s.
                lastRunTime = DateTime.UtcNow;
                job = null;
            }
        }

        class Job
        {
            class FileSyncState
            {
                public SyncState.syncstate s;
                public bool writebackRequired;
            }
            List<DBSurveyFile> v;
            NaviModelBaseDB db;
            public bool done = false;
            /// <summary>
            /// Caches one NEDBAccess for each server+database key, for the lifetime of this job.
            /// </summary>
            Dictionary<string, NEDBAccess> map = new Dictionary<string, NEDBAccess>();
            List<string> dbList = new List<string>();
            public Job(DBSurveyFiles parent)
            {
                v = parent.getSelectables<DBSurveyFile>();
                db = parent.getParent<DBSurvey>()?.tree?.db;
                dbList = getDbs();
            }

            private List<string> getDbs()
            {
                // Collects database strings from every NaviEditRoot and skips roots that return
                // null. VerifyNaviEditConnection later matches paths against these strings.
                var roots = GlobalSingleton.DataModel.GetChildren<NaviEditRoot>();
                foreach (var root in roots)
                {
                    List<string> dbs = root.collectDatabases();
                    if (dbs != null)
                    {
                        dbList.AddRange(dbs);
                    }
                }
                return dbList;
            }

            public void start()
            {
                // Runs on the thread pool so that onTimer returns at once.
                Task.Factory.StartNew(run);
            }

            void run()
            {
                try
                {
                List<int> mods = db.getModifiedFiles();
                // The list is sorted so that getState can use BinarySearch on it.
                mods.Sort();

                foreach (var f in v)
                {
                    FileSyncState fs = getState(f.fileID, mods);
                    bool bSyncchanged = f.syncstateH._syncstate != fs.s;
                    bool wbChanged = f.syncstateH.writebackRequired != fs.writebackRequired;
                    // Only files whose state or writeback flag differs from the stored values get
                    // marksync, and the call is marshalled to the UI thread.
                    if (bSyncchanged || wbChanged)
                    {
                        GlobalSingleton.MF_BeginInvoke(() =>
                        {
                            f.marksync(fs.s, fs.writebackRequired);
                        });
                    }
                }
                }
                finally
                {
                    done = true;
                }
            }

            FileSyncState getState(int nmid, List<int> mods)
            {
                return new FileSyncState { s = getSyncState(nmid), writebackRequired = mods.BinarySearch(nmid) >= 0 };
            }

            SyncState.syncstate getSyncState(int nmid)
            {
                // The result stays irrelavant when the file has no parsable external path.
                SyncState.syncstate ss = SyncState.syncstate.irrelavant;
                tryGetFromNaviEdit(nmid, ref ss);
                return ss;
            }

            private bool tryGetFromNaviEdit(int nmid, ref SyncState.syncstate ss)
            {
                NaviEditExternalPath ep = NaviEditExternalPath.fromString(db.getExternalPath(nmid));
                if (ep != null)
                {
                    ss = loadSyncState(nmid, ep);
                    return true;
                }
                return false;
            }

            NaviModel.SyncState.syncstate loadSyncState(int nmid, NaviEditExternalPath ep)
            {
                int localSize;
                if (!getNEReportSize(nmid, out localSize))
                    return SyncState.syncstate.Unkown;
                if (!VerifyNaviEditConnection(ep))
                    return SyncState.syncstate.NotConnected;
                NEDBAccess.BlockReport report;
                if (!getNaviEditReport(ep, out report))
                    return SyncState.syncstate.NotConnected;
                int newSize = report.numLines;
                if (newSize > localSize)
                {
                    string[] changes = report.getChangesSince(localSize);
                    if (!changesMatters(changes))
                        return SyncState.syncstate.equal;
                    return SyncState.syncstate.UpdateRequired;
                }
                else if (newSize < localSize)
                {
                    return SyncState.syncstate.Unkown;
                }
                else
                    return SyncState.syncstate.equal;
            }
            /// <summary>
            /// Each position is either a blank line (advance by one), a writeback triple (advance
            /// by three), or a real change. An empty array yields false.
            /// </summary>
            bool changesMatters(string[] changes)
            {
                int i = 0;
                while (i < changes.Length)
                {
                    if (skipWhiteSpace(changes, ref i))
                        continue;
                    if (skipWriteback(changes, ref i))
                        continue;
                    return true;
                }
                return false;
            }

            bool skipWhiteSpace(string[] changes, ref int i)
            {
                if (String.IsNullOrEmpty(changes[i]))
                {
                    ++i;
                    return true;
                }
                return false;
            }
            bool skipWriteback(string[] changes, ref int i)
            {
                // Three lines must remain. With a length of 5 and i=3 the check fails, so an
                // incomplete triple at the end counts as a change.
                if (i + 2 < changes.Length)
                {
                    string l1 = changes[i];
                    string l2 = changes[i + 1];
                    string l3 = changes[i + 2];
                    if (l1 == "Block opened by NaviModel" &&
                        l2.StartsWith("At ") &&
                        l3.StartsWith("NaviModel Edit:"))
                    {
                        i += 3;
                        return true;
                    }
                }
                return false;
            }
            bool VerifyNaviEditConnection(NaviEditExternalPath ep)
            {
                // This is a case-insensitive prefix match of the external path against each known
                // database string.
                string epStringL = ep.ToString().ToLower(CultureInfo.InvariantCulture);
                foreach (var s in dbList)
                {
                    if (epStringL.StartsWith(s.ToLower(CultureInfo.InvariantCulture), StringComparison.InvariantCulture))
                        return true;
                }
                return false;
            }

            bool getNaviEditReport(NaviEditExternalPath ep, out NEDBAccess.BlockReport r)
            {
                r = null;
                // Any exception while opening access or fetching the report is treated as not
                // connected.
                try
                {
                    NEDBAccess access = getAccess(ep.server, ep.database);
                    r = access.getReport(ep.block);
                    return r != null;
                }
                catch (Exception) { };
                return false;
            }
            bool getNEReportSize(int nmid, out int i)
            {
                // The local report size is stored as a string; a value that won't parse returns
                // false.
                return Int32.TryParse(db.getNEReportSize(nmid), out i);
            }
            NEDBAccess getAccess(string server, string database)
            {
                string key = server + database;
                NEDBAccess ans;
                if (!map.TryGetValue(key, out ans))
                {
                    ans = new NEDBAccess(server, database);
                    map[key] = ans;
                }
                return ans;
            }
        }
    }
}
