/*
 * Lets the user regrid a NaviModel survey database at a new cell size by writing a new database
 * file beside the old one. onChangeCellSize runs on the UI side: it warns, asks for the size,
 * derives a unique file name and queues a command. run executes inside that command with its
 * progress callback, copies the points through CCS, and posts changeCellSizeEnd back with
 * MF_BeginInvoke. On success the new file is opened and the old survey is removed from its parent;
 * on failure the error is only logged.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Linq;

namespace NaviModel
{
    class ChangeCellSize
    {
        internal static void onChangeCellSize(DBSurvey sur)
        {
            // The warning comes before any other step; a dialog result of 1 leaves without
            // changing anything.
            if (EMessageBox.Show("Changing cell size will not preserve attributes of points. Connection to NaviEdit will be lost. It is recommended to rebuild the DTM from the original source.","Change cell size", "OK|Cancel",MessageIcon.Warning) == 1)
                return;

            var db = sur?.tree?.db as NaviModelDB;
            if (db == null)
                return;

            string headline = "Change cell size";
            // db.cellSize is held in whole centimetres while the prompt works in units, so 50 is
            // shown as 0.5.
            double cellsizeUnits = (double)db.cellSize * 0.01;
            if (!EUtil.GetUserValueUseXYUnit("Change cell size from "+GlobalUnitScheme.GetXYValueText(cellsizeUnits,2,true,true) + " to...", headline, ref cellsizeUnits, null))
                return;
           
            // Rounds back to centimetres, e.g. an entry of 0.254 gives 25; an entry that rounds to
            // the current size is refused below.
            int cellsize_cm = (int)Math.Round(cellsizeUnits * 100);
            if (cellsize_cm == db.cellSize)
            {
                EMessageBox.ShowWarning("Same cell size, no model will be generated.", headline);
                return;
            }

            string newfn = db.FileName;
            // The old name loses its extension and gains "_" plus the centimetre size, e.g. survey
            // with size 25 becomes survey_25 plus the database extension; getUniqueFilename then
            // avoids clashing with an existing file.
            newfn = EUtil.removeExtension(newfn) + "_" + cellsize_cm.ToString() + NaviModelDB.DBExtension();
            newfn = EUtil.getUniqueFilename(newfn);

            GlobalSingleton.CmdManager.Add("Change CellSize", new simpleCommand((o, cb) => run(sur, db, newfn, cellsize_cm, cb)));
        }

        private static void run(DBSurvey sur, NaviModelDB olddb, string newfn, int cellsize_cm, progressCallback progress)
        {
            var ccs = new CCS(olddb, newfn, cellsize_cm);
            string error = ccs.execute(progress);
            // Posting with MF_BeginInvoke means opening the new file and removing the survey
            // happen on the main form's thread, not in the command.
            GlobalSingleton.MF_BeginInvoke(() => changeCellSizeEnd(sur, error, newfn));
        }

        private static void changeCellSizeEnd(DBSurvey sur, string error, string fn)
        {
            if (error != null)
            {
                GlobalSingleton.LogError(error);
                return;
            }
            GlobalSingleton.DataModel.OnDragDrop(fn);
            sur.m_Parent?.RemoveChild(sur);
        }

        private class CCS
        {
            string newfn;
            int cellsize_cm;
            NaviModelDB olddb;

            public CCS(NaviModelDB olddb, string newfn, int cellsize_cm)
            {
                this.olddb = olddb;
                this.newfn = newfn;
                this.cellsize_cm = cellsize_cm;
            }

            /// <summary>
            /// Returns null on success or a message on failure; the old database stays locked for
            /// the whole copy, and finally unlocks it even when an exception becomes the message.
            /// </summary>
            public string execute(progressCallback progress)
            {
                olddb.MonitorLockDB();

                try
                {
                    kk_unsafe(progress);
                }
                catch (Exception ex)
                {
                    return "Unable to change cell size. " + ex.Message;
                }
                finally
                {
                    olddb.MonitorUnLockDB();
                }
                return null;
            }

            void kk_unsafe(progressCallback progress)
            {
                NaviModelDB db = new NaviModelDB(new BlobPackerFactory(), newfn, cellsize_cm, 64);
                int mfid = olddb.getMaxFileID();
                // Every non-null file name is registered in the new database in ascending old id
                // order before any point is copied.
                for (int id = 0; id <= mfid; id++)
                {
                    string fn = olddb.getFileName(id);
                    if (fn != null)
                        db.getFileID(fn, true);
                }

                commitMapData mapCommit = new commitMapData(db);
                int[] oneFileArr = new int[1];

                db.report("Created by changing cellsize of " + System.IO.Path.GetFileName(olddb.FileName) + " (From " + GlobalUnitScheme.GetXYValueText(olddb.cellSize * 0.01, 2, true, true) + ")", null);

                if (progress != null)
                    progress(0, "Change Cell Size (" + EUtil.FormatWithXYUnit(cellsize_cm * 0.01, true) + ")");

                olddb.copyNELink(db);

                for (int fid = 0; fid <= mfid; fid++)
                {
                    if (progress != null)
                        progress(1.0 * fid / mfid, null);

                    if (!olddb.hasBeamsForFileID(fid))
                        continue;

                    oneFileArr[0] = fid;
                    // The new file id is looked up by name rather than reused from the old id.
                    int newfid = db.getFileID(olddb.getFileName(fid), true);
                    dbRawPointIndexer pointer = new dbRawPointIndexer_ZOrderContinuity(db, newfid);
                    
                    foreach (var page in olddb.pointDB.iteratePoints(oneFileArr, null))
                    {
                        pointer.addPoints(page);
                        // Each page is both indexed and marked in mapCommit; that same mapCommit
                        // is handed to createMapsFromPoints once all files are done.
                        db.InvalidateMaps(mapCommit, page);
                    }
                    pointer.done();
                }

                db.createMapsFromPoints(progress, mapCommit);
            }
        }
    }
}
