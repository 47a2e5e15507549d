/*
 * Upgrades a survey database one revision at a time up to the latest. DBupdate.tryUpdate walks the
 * list from initList in order and runs Update for each step whose needUpdate is true. It stops at
 * the first step that returns false or throws. Steps from revision 2 on read the stored revision
 * afresh, and each successful step writes its new number into the 'filerev' setting, so the next
 * step in the list sees the raised revision. DB_to_0006 and DB_to_0007 do their row work on a
 * worker thread while the calling thread polls it, reports progress and pumps UI messages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;

using DataIO;

using Alvetro.Common.DTM.DTM.Points.Serialization;

namespace CaltaTec.DBUpdate
{
    #region DB_to_0002
    /// <summary>
    /// Matches the directory layout, a root folder plus RepoInfo.xml, which getDatabaseRevision
    /// maps to revision 1. It cannot convert this layout and only reports so, which makes tryUpdate
    /// stop here.
    /// </summary>
    class DB_to_0002 : DBupdate
    {
        public override int getFromRev()
        {
            return 1;
        }

        public override bool needUpdate(string db)
        {
            return Directory.Exists(db + "\\root") && File.Exists(db + "\\RepoInfo.xml");
        }
        public override bool Update(ref string db, progressCallback l)
        {
            EMessageBox.Show("Unable to convert Directory based surveys (Since 3.1.0.227.\n");
            return false;
        }
    }
    #endregion
    #region DB_to_0003
    class DB_to_0003 : DBupdate
    {
        public override int getFromRev()
        {
            return 2;
        }

        public override bool needUpdate(string db)
        {
            return NaviModelDB.getDatabaseRevision(db) < 3;
        }
        public override bool Update(ref string db, progressCallback l)
        {
            SQLite sql = new SQLite(db);
            bool ok = true;

            sql.exec("CREATE TABLE Report (id INTEGER PRIMARY KEY, line text);");
            sql.exec("INSERT INTO Report (line) VALUES ('Updated from rev. 2');");
            sql.exec("CREATE TABLE Polygon (id INTEGER PRIMARY KEY, type int, name text);");
            sql.exec("CREATE TABLE PolygonPoint (id INTEGER PRIMARY KEY, polygonid int, x int, y int, z int);");
            // The trigger deletes a polygon's points whenever the polygon row is deleted, so
            // PolygonPoint keeps no rows whose polygonid no longer exists.
            sql.exec("CREATE TRIGGER _polygon_del_trigger DELETE ON Polygon BEGIN DELETE FROM PolygonPoint WHERE polygonid=old.id; END;");
            sql.exec("UPDATE Settings SET value=3 WHERE x=0 AND y=0 AND z=-1 AND key='filerev';");

            return ok;
        }
    }

    #endregion
    #region DB_to_0004
    class DB_to_0004 : DBupdate
    {
        public override int getFromRev()
        {
            return 3;
        }

        public override bool needUpdate(string db)
        {
            return NaviModelDB.getDatabaseRevision(db) < 4;
        }
        public override bool Update(ref string db, progressCallback l)
        {
            SQLite sql = new SQLite(db);

            sql.exec("CREATE TABLE TinModelTriangles (id INTEGER PRIMARY KEY, elow, nlow, ehigh, nhigh, data);");
            sql.exec("CREATE TABLE TinModelLines (startid INTEGER PRIMARY KEY, data);");

            sql.exec("INSERT INTO Report (line) VALUES ('Updated from rev. 3');");
            sql.exec("UPDATE Settings SET value=4 WHERE x=0 AND y=0 AND z=-1 AND key='filerev';");

            return true;
        }
    }
    #endregion
    #region DB_to_0005
    class DB_to_0005 : DBupdate
    {
        public override int getFromRev()
        {
            return 4;
        }

        public override bool needUpdate(string db)
        {
            return NaviModelDB.getDatabaseRevision(db) < 5;
        }

        public override bool Update(ref string db, progressCallback l)
        {
            SQLite sql = new SQLite(db);
            sql.exec("INSERT INTO Report (line) VALUES ('Updated from rev. 4');");
            // The Report line is inserted before the time and who columns exist, so it takes its
            // values from the UPDATE that follows.
            sql.exec("ALTER TABLE Report add column time;");
            sql.exec("ALTER TABLE Report add column who;");
            // Doubling single quotes keeps a user name that contains an apostrophe inside the SQL
            // string literal. Every existing Report row, including those added by earlier steps,
            // gets the same time and user.
            sql.exec("UPDATE Report SET time=datetime('now'), who='" + Environment.UserName.Replace("'", "''") + "';");
            sql.exec("UPDATE Settings SET value=5 WHERE x=0 AND y=0 AND z=-1 AND key='filerev';");

            return true;
        }
    }
    #endregion
    #region DB_to_0006
    class DB_to_0006 : DBupdate
    {
        /// <summary>
        /// These fields are shared between Update on the calling thread and worker on its own
        /// thread: worker writes failed and progress, and Update polls them until the thread ends.
        /// </summary>
        SQLite sql;
        bool failed = false;
        bool stop = false;
        int progress = 0;
        public override int getFromRev()
        {
            return 5;
        }

        public override bool needUpdate(string db)
        {
            return NaviModelDB.getDatabaseRevision(db) < 6;
        }

        private void worker()
        {
            int blockSize = 1024;
            int nextStart = 0;
            int lastBlock;

            // max(id) bounds the loop, and ids are processed in half-open blocks [n, n+1024).
            SQLite.Statement s = SQLite.Statement.createBlocking(sql, "SELECT max(id) FROM BeamData");

            s.step();
            lastBlock = s.getColumn_int(0);
            s.Dispose();

            // (~(a&m))&(a|m), with m the top bit, equals a XOR m. Each row in the block therefore
            // gets bit 63 of zlow and zhigh flipped and all other bits kept: a value whose top bit
            // is clear comes out with it set, and the reverse.
            s = SQLite.Statement.createBlocking(sql, "UPDATE BeamData set zlow=(~(zlow&(1<<63)))&(zlow|(1<<63)),zhigh=(~(zhigh&(1<<63)))&(zhigh|(1<<63)) WHERE id>=? AND id<?;");
            // The whole pass is one transaction, so a failing block rolls back every block already
            // changed.
            sql.exec("BEGIN TRANSACTION;");

            while (true)
            {
                s.bind_int(0, nextStart);
                nextStart += blockSize;
                s.bind_int(1, nextStart);

                SQLite.SqlResult ok = s.step();

                // Resetting lets the same prepared statement be rebound and run for the next
                // block.
                s.reset();

                if (ok != SQLite.SqlResult.DONE || stop == true)
                {
                    sql.exec("ROLLBACK TRANSACTION;");
                    s.Dispose();

                    failed = true;
                    return;
                }

                // The loop exits when the bound passes max(id). The final block is executed
                // and its result checked first.
                if (nextStart > lastBlock)
                    break;

                // progress holds the upper id bound reached so far. Update divides it by the beam
                // count, so 2048 against 4000 beams shows 51.2%.
                progress = nextStart;
            }
            s.Dispose();

            sql.exec("END TRANSACTION;");
        }
        public override bool Update(ref string db, progressCallback l)
        {
            sql = new SQLite(db);

            // The beam total is the sum of all 'nbeamdata' settings with z=-1 and serves only as
            // the progress denominator. Math.Max below keeps a zero total from dividing by zero.
            SQLite.Statement s = SQLite.Statement.createBlocking(sql, "select sum(value) from settings where key='nbeamdata' and z=-1;");
            s.step();
            int nBeams = s.getColumn_int(0);
            s.Dispose();

            Thread t = new Thread(worker);
            t.Start();

            // Polls the worker in a loop. Each pass reports progress and calls
            // Application.DoEvents, so the window keeps handling messages until the thread
            // finishes.
            while (t.IsAlive)
            {
                if (l != null)
                    l(100.0 * progress / Math.Max(nBeams, 1), null);
                Application.DoEvents();
            }

            // failed is read only after the thread has ended, so the worker's final value is seen.
            if (failed == true)
                return false;

            // Report and filerev are written only after the worker's transaction has ended
            // successfully.
            sql.exec("INSERT INTO Report (line) VALUES ('Updated from rev. 5');");
            sql.exec("UPDATE Settings SET value=6 WHERE x=0 AND y=0 AND z=-1 AND key='filerev';");

            return true;
        }
    }
    #endregion

    #region DB_to_0007
    class DB_to_0007 : DBupdate
    {
        SQLite sql;
        bool failed = false;
        int progress = 0;
        /// <summary>
        /// Supplies the packers that read blobs in the stored revision's layout and write them in
        /// the layout of NaviModelDB.LatestVersion.
        /// </summary>
        private IBlobPackerFactory _blobPackerFactory = new BlobPackerFactory();
        public override int getFromRev()
        {
            return 6;
        }

        public override bool needUpdate(string db)
        {
            return NaviModelDB.getDatabaseRevision(db) < 7;
        }

        /// <summary>
        /// Any exception from doUpdate becomes failed = true, which Update turns into a rollback.
        /// </summary>
        private void worker()
        {
            try
            {
                doUpdate(sql);
            }
            catch (Exception)
            {
                failed = true;
            }
        }

        public DB_to_0007()
        {
        }
        public override bool Update(ref string db, progressCallback l)
        {
            sql = new SQLite(db);
            
            // These Report writes run before BEGIN TRANSACTION, so under SQLite autocommit they
            // stay in place even if the beam conversion rolls back.
            sql.exec("INSERT INTO Report (line) VALUES ('Updated from rev. 6');");
            sql.exec("UPDATE Report SET time=datetime('now'), who='" + Environment.UserName.Replace("'", "''") + "';");

            SQLite.Statement s = SQLite.Statement.createBlocking(sql, "select sum(value) from settings where key='nbeamdata' and z=-1;");
            s.step();
            int nBeams = s.getColumn_int(0);
            s.Dispose();

            // The transaction opens here and closes in Update after the worker ends. The worker's
            // blob rewrites and the filerev change therefore commit or roll back together.
            sql.exec("BEGIN TRANSACTION;");

            Thread t = new Thread(worker);
            t.Start();

            while (t.IsAlive)
            {
                if (l != null)
                    l(100.0 * progress / Math.Max(nBeams, 1), null);
                Application.DoEvents();
            }

            if (failed == true)
            {
                sql.exec("ROLLBACK TRANSACTION;");
                return false;
            }

            sql.exec("UPDATE Settings SET value=7 WHERE x=0 AND y=0 AND z=-1 AND key='filerev';");
            sql.exec("END TRANSACTION;");

            return true;
        }

        public void doUpdate(SQLite db)
        {
            // Reads every beam row while setBeams rewrites rows of the same table through the same
            // connection.
            SQLite.Statement getBeams = SQLite.Statement.createBlocking(db, "SELECT id, data, zlow, zhigh FROM BeamData");
            SQLite.Statement setBeams = SQLite.Statement.createBlocking(db, "UPDATE BeamData SET data=? WHERE id=?");

            while (getBeams.step() == SQLite.SqlResult.ROW)
            {
                progress++;
                int ikey = getBeams.getColumn_int(0);
                byte[] blob = getBeams.getColumn_bytearray(1);
                // Decodes with the packer for the revision stored in the file. That is still the
                // old revision, because filerev is raised only after doUpdate returns. The records
                // are then re-encoded with the latest packer.
                List<DatabaseRecord> dr = _blobPackerFactory.CreateBlobPacker(NaviModelDB.getDatabaseRevision(db.fileName), new AttributesInfo()).blob2points(blob, 0, ikey);
                blob = _blobPackerFactory.CreateBlobPacker(NaviModelDB.LatestVersion(), new AttributesInfo()).points2blob(dr, dr.Count);
                setBeams.bind_bytearray(0, blob);
                setBeams.bind_int(1, ikey);
                SQLite.SqlResult res = setBeams.step();
                setBeams.reset();
                // A write that does not finish with DONE stops the loop and marks the whole step
                // as failed.
                if (res != SQLite.SqlResult.DONE)
                {
                    failed = true;
                    break;
                }
            }
            getBeams.Dispose();
            setBeams.Dispose();
        }
    }
    #endregion

    /// <summary>
    /// Each step states the revision it upgrades from (getFromRev), whether a database needs it
    /// (needUpdate) and how to apply it (Update, which may report progress through the callback).
    /// </summary>
    public abstract class DBupdate
    {
        #region tools

        public abstract bool needUpdate(string db);
        public abstract bool Update(ref string db, progressCallback cb);
        public abstract int getFromRev();

        /// <summary>
        /// Returns the revision stored in an existing file when that revision is positive. It
        /// returns 1 for the root plus RepoInfo.xml directory layout and -1 when neither applies,
        /// for example for a missing path.
        /// </summary>
        public static int getDatabaseRevision(string fn)
        {
            if (File.Exists(fn))
            {
                int v = NaviModelDB.getDatabaseRevision(fn);
                if (v > 0)
                    return v;
            }

            /// check obsolete
            if (Directory.Exists(fn + @"\root") && File.Exists(fn + @"\RepoInfo.xml"))
                return 1;

            return -1;
        }

        /// <summary>
        /// db is passed by reference to each step in turn. The result is true when no step failed,
        /// including when no step was needed.
        /// </summary>
        public static bool tryUpdate(ref string db, progressCallback l)
        {
            List<DBupdate> updates = DBupdate.initList();

            foreach (DBupdate upd in updates)
            {
                if (upd.needUpdate(db) == true)
                {
                    try
                    {
                        if (l != null)
                            l(0.0, "Updating from " + upd.getFromRev().ToString());
                        if (!upd.Update(ref db, l))
                            return false;
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Unable to update DB file");
                        return false;
                    }
                }
            }
            return true;
        }

        public static int LatestRevision()
        {
            return NaviModelDB.LatestVersion();
        }

        /// <summary>
        /// This order is the upgrade order, so a new step belongs after DB_to_0007, where it runs
        /// on the result of the earlier steps.
        /// </summary>
        public static List<DBupdate> initList()
        {
            return new List<DBupdate>()
            {
                new DB_to_0002(),
                new DB_to_0003(),
                new DB_to_0004(),
                new DB_to_0005(),
                new DB_to_0006(),
                new DB_to_0007()
            };
        }
    }

    #endregion
}
