/*
 * Beam count and accept-everything commands for the survey's point database. Both queue a command
 * on CmdManager that walks the points in chunks, reports progress through the command's callback
 * and hands its message box to MF_BeginInvoke once the walk ends. The beam count feeds each point
 * to a BeamCounter, either through the polygon iterator or over every point. Accept everything
 * undeletes all deleted points and writes them back in one modifyPoints call.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>Counts the raw points (all, deleted) of a database it is handed, their extent (cm) and their source files.</summary>
        public class BeamCounter : DBPointHandler
        {
            /// <summary>
            /// Used only to look up the file name of a point's source ID.
            /// </summary>
            private readonly NaviModelBaseDB db;
            private readonly EPolygon2D polygon;
            private readonly IterateData data = new IterateData();
            /// <summary>
            /// Source IDs already seen, so each file name goes into vFileNames only once.
            /// </summary>
            private readonly HashSet<int> sources = new HashSet<int>();

            /// <summary>The polygon the points were taken in (null: the whole model); it is not tested again here.</summary>
            public BeamCounter(NaviModelBaseDB db, EPolygon2D polygon)
            {
                this.db = db;
                this.polygon = polygon;
            }

            /// <summary>
            /// Returns true for every point, whatever it holds.
            /// </summary>
            public bool handleRawPoint(DatabaseRecord p)
            {
                data.nCount++;
                if (p.deleted)
                    data.nDeleted++;
                // E and N are read as whole centimetres, and Z is converted from metres to
                // centimetres, so all three extents are in cm.
                int e = p.E_cm_asInteger, n = p.N_cm_asInteger, z = DatabaseRecord.m2cm(p.Z);
                if (e < data.nMinE) data.nMinE = e;
                if (e > data.nMaxE) data.nMaxE = e;
                if (n < data.nMinN) data.nMinN = n;
                if (n > data.nMaxN) data.nMaxN = n;
                if (z < data.nMinZ) data.nMinZ = z;
                if (z > data.nMaxZ) data.nMaxZ = z;
                // HashSet.Add is true only on the first sighting of an ID.
                if (sources.Add(p.sourceID))
                    data.vFileNames.Add(db.getFileName(p.sourceID));
                return true;
            }

            public IterateData GetData() => data;
        }

        /// <summary>Counts the beams in the polygon (null: the whole model) as a command and shows the counts.</summary>
        public void onBeamCountStatistics(EPolygon2D polygon)
        {
            // The database is read before the command is queued, so the command keeps using it.
            NaviModelBaseDB db = tree.db;
            GlobalSingleton.CmdManager.Add("Beam count", (simpleCommand)((obj, cb) =>
            {
                var counter = new BeamCounter(db, polygon);
                // With a polygon, the polygon iterator selects the points and the progress text is
                // set here; otherwise every chunk is walked directly.
                if (polygon != null)
                    iteratePointsInPolygon(db, polygon, counter, f => cb(f, "Counting beams"));
                else
                    foreach (List<DatabaseRecord> chunk in db.pointDB.iteratePoints(cb))
                        foreach (DatabaseRecord p in chunk)
                            counter.handleRawPoint(p);
                IterateData d = counter.GetData();
                // The counts are shown through MF_BeginInvoke once the walk has finished.
                GlobalSingleton.MF_BeginInvoke(() => EMessageBox.Show(
                    "Beams: " + d.nCount + "\nAccepted: " + (d.nCount - d.nDeleted) + "\nDeleted: " + d.nDeleted + "\nFiles: " + d.vFileNames.Count,
                    polygon == null ? "Beam count entire model" : "Beam count in polygon", MessageIcon.Information));
            }));
        }

        public void onBeamCountStatisticsInPolygon()
        {
            // The tool serves as both listeners and uses the AddFix.cur cursor; the polygon it
            // collects goes to the counting.
            var tool = new BeamCountTool(this);
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }

        /// <summary>Accepts every deleted point of the model, after asking, and tells how many were accepted.</summary>
        public void onAcceptEverything()
        {
            // The buttons are numbered from 0, so 1 is Cancel, which stops here.
            if (EMessageBox.Show("Are you sure?", "Accept Everything", "Yes|Cancel") == 1)
                return;
            NaviModelBaseDB db = tree.db;
            GlobalSingleton.CmdManager.Add("Accept everything", (simpleCommand)((obj, cb) =>
            {
                var stats = new AcceptEverythingStats();
                var accepted = new List<DatabaseRecord>();
                foreach (List<DatabaseRecord> chunk in db.pointDB.iteratePoints(cb))
                    foreach (DatabaseRecord p in chunk)
                    {
                        // numPoints counts every point, whether or not it was deleted.
                        stats.numPoints++;
                        if (p.deleted)
                        {
                            p.deleted = false;
                            accepted.Add(p);
                        }
                    }
                stats.totalPointsUndeleted = accepted.Count;
                // Only the points that changed are written back, in one call that reports through
                // the command's callback.
                db.modifyPoints(accepted, null, false, cb);
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    // The tree is reset after the write, so the view shows the accepted points.
                    tree.Reset(GlobalSingleton.glp, true);
                    EMessageBox.Show(stats.totalPointsUndeleted + " of " + stats.numPoints + " points accepted.", "Accept Everything", MessageIcon.Information);
                });
            }));
        }
    }
}
