/*
 * Writes points that arrive while the program runs into the database under one file id and keeps
 * the DTM maps current. Callers on other threads queue points to add or remove into buffers
 * guarded by separate locks. startThread queues WorkerThread on the command manager; it calls
 * begin once, then step every UpdateDelay_ms until Running is false or the bridge reports it is no
 * longer alive. step drains the buffers and writes each chunk through a z-order indexer while
 * holding a lock on db.pointDB. It then stores the file's bounding box, applies removals, flushes
 * and rebuilds maps, and maps saved by the cache are passed back to the bridge.
 */
namespace NaviModel
{
    using global::Alvetro.Common.BasicStructure;
    using global::Alvetro.Common.DTM;
    using global::Alvetro.Common.DTM.Maps.Helpers;
    using global::Alvetro.Common.MGeometry;
    using global::Alvetro.DBIO.Filtering;
    using global::Alvetro.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class LiveDTMBuilder
    {
        private readonly IDTMBridge _dtm;
        private readonly Alvetro.Common.DTM.NaviModelBaseDB db;
        private readonly int _fileId;
        public bool Running { get; private set; }

        public int FileId { get { return _fileId; } }

        public List<ScanFilterBase> Filters { get; set; }

        private readonly EBoundingBox _bb = new EBoundingBox();

        /// <summary>
        /// Each Chunk keeps the edit method it was queued with, and chunks are written in arrival
        /// order.
        /// </summary>
        private readonly List<Chunk> _pointsToAdd = new List<Chunk>();

        private readonly List<DatabaseRecord> _pointsToDelete = new List<DatabaseRecord>();

        readonly object pointsLocker = new object();
        readonly object pointsToRemoveLocker = new object();

        /// <summary>
        /// How often the DtmBuilderThread should wake up and add the received points to the DTM
        /// </summary>
        public int UpdateDelay_ms = 1000;
        commitMapData cmd;
        Alvetro.Common.DTM.Points.Indexation.dbRawPointIndexer writer;

        /// <summary>
        /// The file id is looked up or created for filename. Running starts true, so the worker
        /// loop runs once started.
        /// </summary>
        public LiveDTMBuilder(IDTMBridge survey, Alvetro.Common.DTM.NaviModelBaseDB db, string filename)
        {
            _dtm = survey;
            Running = true;
            _fileId = db.getFileID(filename, true);
            this.db = db;
        }


        struct Chunk
        {
            public readonly List<DatabaseRecord> points;
            public readonly DatabaseRecordUtilities.EditPointMethod EditMethod;

            public Chunk(List<DatabaseRecord> points, DatabaseRecordUtilities.EditPointMethod editMethod)
            {
                this.points = points;
                this.EditMethod = editMethod;
            }
        }


        public void startThread()
        {
            GlobalSingleton.CmdManager.Add("DTM Handler", new simpleCommand(WorkerThread), null, true);
        }

        public void EnqueuePointsToRemove(IReadOnlyCollection<DatabaseRecord> v)
        {
            if (v == null)
            {
                return;
            }

            lock (pointsToRemoveLocker)
            {
                _pointsToDelete.AddRange(v);
            }

        }

        /// <summary>
        /// Enqueue points to be added
        /// Thread safe
        /// </summary>
        public void EnqueueNewPoints(List<DatabaseRecord> points, DatabaseRecordUtilities.EditPointMethod editMethod = DatabaseRecordUtilities.EditPointMethod.Default)
        {
            if (points == null || !points.Any())
            {
                return;
            }

            foreach (var p in points)
            {
                _bb.Add(p.E_cm_asInteger, p.N_cm_asInteger, p.Depth_cm_asInteger);
            }

            lock (pointsLocker)
            {
                _pointsToAdd.Add(new Chunk(points, editMethod));
            }
        }

        /// <summary>
        /// Must run before step; step does nothing while writer is null. Every map the shared
        /// commitMapData cache saves is forwarded to the bridge through wOnSaveMap.
        /// </summary>
        public void begin()
        {
            cmd = new commitMapData(db);
            cmd.dbcache.onSaveMap += wOnSaveMap;
            writer = new Alvetro.Common.DTM.Points.Indexation.dbRawPointIndexer_ZOrderContinuity(db, _fileId);
        }

        /// <summary>
        /// Returns early when no points are queued. Queued removals are therefore applied only in a
        /// step that also has points to add.
        /// </summary>
        public void step()
        {
            // Process buffered points
            var points = getPointsToAdd();
            if (points == null || points.Count == 0)
            {
                return;
            }

            if (db == null || db.pointDB == null)
            {
                return;
            }

            if (writer == null)
            {
                return;
            }

            // The static bsfilter hook sees every point before it is written.
            if (bsfilter != null)
            {
                foreach (var pts in points)
                {
                    foreach (var p in pts.points)
                    {
                        bsfilter(p);
                    }
                }
            }

            logger.log("LiveDTM.AmountOfChunksToFlush", points.Count);
            List<DatabaseRecord> toDel = getPointsToDel();
            double start = HiPerfTimer.GetTime_ms();

            lock (db.pointDB)
            {
                foreach (var chunk in points)
                {
                    writer.addPoints(chunk.points, chunk.EditMethod);
                    db.InvalidateMaps(cmd, chunk.points);
                }

                // If locking or storing the bounding box throws, the step ends after the points
                // were added, without removals, flush or map rebuild. The unlock in finally still
                // runs and its own failures are swallowed.
                try
                {
                    db.MonitorLockDB();

                    // Update bounding box in DB
                    db.setBoundingBox(_fileId, _bb);
                }
                catch (Exception ex)
                {
                    // Race condition, the survey is exiting or may be deleted, ignore and let next run pique things up
                    ECrashLog.sLogMessage("LiveDTMBuilder.step: MonitorLockDB/setBoundingBox failed: " + ex.Message);
                    return;
                }
                finally
                {
                    try
                    {
                        db.MonitorUnLockDB();
                    }
                    catch
                    {
                        // ignore
                    }
                }


                double time = HiPerfTimer.GetTime_ms();
                logger.log("LiveDTM.AddPointsTime_ms", time - start);

                if(toDel != null)
                {
                    db.modifyPoints(toDel, cmd, false, null, true);
                }

                writer.flush();
                // Maps invalidated by the added chunks are rebuilt here. The logged time covers
                // the whole step from the start, not just this phase.
                db.createMapsFromPoints(null, cmd);
                time = HiPerfTimer.GetTime_ms();
                logger.log("LiveDTM.CalculateSurfacesTime_ms", time - start);
            }
        }

        /// <summary>
        /// Copies and clears the buffer under its lock, so callers are blocked only briefly.
        /// Returns null when nothing is queued.
        /// </summary>
        private List<DatabaseRecord> getPointsToDel()
        {
            List<DatabaseRecord> toDel = null;
            lock (pointsToRemoveLocker)
            {
                if (_pointsToDelete.Count > 0)
                {
                    toDel = new List<DatabaseRecord>(_pointsToDelete);
                    _pointsToDelete.Clear();
                }
            }

            return toDel;
        }

        private List<Chunk> getPointsToAdd()
        {
            List<Chunk> points = null;
            lock (pointsLocker)
            {
                if (_pointsToAdd.Count > 0)
                {
                    points = new List<Chunk>(_pointsToAdd);
                    _pointsToAdd.Clear();
                }
            }

            return points;

        }

        /// <summary>
        /// The liveness check runs before every step, and the sleep follows each step whatever it
        /// did.
        /// </summary>
        private void WorkerThread(object obj, progressCallback cb)
        {
            begin();
            while (Running)
            {
                if (!_dtm.alive())
                {
                    Running = false;
                    break;
                }

                step();
                Thread.Sleep(UpdateDelay_ms);
            }

            ECrashLog.sLogMessage("dfghdjjjj LiveDTMBuilder: run loop ending!");
        }

        private void wOnSaveMap(DTMTileInfo dtmTile, int[] data)
        {
            _dtm.replaceMap(dtmTile, data);
        }

        /// <summary>
        /// Shared by every instance. It defaults to the logger that discards values.
        /// </summary>
        public static performancelogger logger = new nologger();

        public interface performancelogger
        {
            void log(string name, double val);
        }
        class nologger : performancelogger
        {
            public void log(string name, double val)
            {
                // do nothing
            }
        }
        class livedatalogger : performancelogger
        {
            public void log(string name, double val)
            {
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, val, name, "Performance");
            }
        }

        /// <summary>
        /// Toggles between the silent logger and the live data performance logger.
        /// </summary>
        public static void s_onLiveLogger()
        {
            if (logger is nologger)
            {
                logger = new livedatalogger();
            }
            else if (logger is livedatalogger)
            {
                logger = new nologger();
            }

            GlobalSingleton.LogMessage("Logger is " + logger.GetType().Name);
        }

        /// <summary>
        /// Runs a task that loops while the live-data logger is active. At most once per second it
        /// logs how many EVector3D, z-order point and blob instances were created per second, from
        /// the change in their static counters.
        /// </summary>
        static void MeasureCreatedInstances()
        {
            // Debug utility, is not in use
            if (logger is nologger) return;
            var tsk = new Task(() =>
            {
                DateTime oldTime = DateTime.MinValue;

                long oldEVector3DCount = 0;
                long oldZorderCount = 0;
                long oldBlobCount = 0;

                while (logger is livedatalogger)
                {
                    long curEvectorCount = EVector3D.counter;
                    long curZorderCount = Alvetro.Common.DTM.Points.Indexation.ZOrderRawPoint.counter;
                    long curBlobCount = Alvetro.Common.DTM.Points.Indexation.dbRawPointIndexer_ZOrderContinuity.Blob.counter;

                    DateTime curTime = DateTime.Now;

                    var timeDelta = curTime - oldTime;

                    if (timeDelta.TotalSeconds >= 1)
                    {
                        long cev = curEvectorCount - oldEVector3DCount;
                        long zpts = curZorderCount - oldZorderCount;
                        long blobs = curBlobCount - oldBlobCount;

                        var secs = (curTime - oldTime).TotalSeconds;

                        logger.log("EVector3D/sec", cev / secs);
                        logger.log("ZPoint/sec", zpts / secs);
                        logger.log("Blob/sec", blobs / secs);

                        oldEVector3DCount = curEvectorCount;
                        oldZorderCount = curZorderCount;
                        oldBlobCount = curBlobCount;
                        oldTime = curTime;
                    }
                }
            });
            tsk.Start();
        }

        /// <summary>
        /// Static hook applied to each queued point in step before writing; null skips it.
        /// </summary>
        public static Action<DatabaseRecord> bsfilter = null;

    }
}
