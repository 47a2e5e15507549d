/*
 * Importer that forwards decoded point data to consumer objects instead of storing it. Multibeam
 * scans go to one PointEater and laser data to another. The other constructor instead gives a
 * database reader its own eater and mirrors that reader's progress. Execute chooses the path by
 * whether a database reader was supplied, and after reading returns it schedules onDone through
 * MF_Invoke to notify the eaters. EnumerablePointReader is an eater that queues points in a
 * concurrent queue, so another thread can enumerate them while they arrive.
 */
using Alvetro.DBIO.Filtering;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using Alvetro.DBIO;

namespace NaviModel
{
    public class ReaderHub : BaseFileImporter // generic poitn importer
    {
        //its going to multicast packets into a number of endpoints
        //independantly buffered
        //thread safe
        //endpoints can assert a subset of packet types
        //for instance, raw beam points...
        public interface PointEater
        {
            /// <summary>
            /// Receives one batch of nBeams points as parallel arrays. The counter is passed by
            /// reference, so the eater can update the hub's count in place.
            /// </summary>
            void addPoints(int nBeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg, int srcID, ref ulong pointsCounter);
            void onDone(object source = null);
        }

        public class EnumerablePointReader : PointEater
        {
            bool _done = false;
            public bool HasIntensity; // If false, intensity values will be NaN

            public void onDone(object source) {
                _done = true;
            }

            /// <summary>
            /// Polls every 10 ms until onDone; points still queued when _done is set are still
            /// yielded, because the loop ends only once the flag is seen and the queue is empty.
            /// </summary>
            public IEnumerable<double[]> GetPoints()
            {
                while (!_done || !_points.IsEmpty)
                {
                    double[] p;
                    if (_points.TryDequeue(out p))
                        yield return p;
                    else
                        Thread.Sleep(10);
                }
            }

            /// <summary>
            /// Each entry is {x, y, z} in centimetres, with backscatter as a fourth element when
            /// the batch supplied it.
            /// </summary>
            ConcurrentQueue<double[]> _points = new ConcurrentQueue<double[]>();

            public void addPoints(int beams, uint time, uint headid, double[] x_cm, 
                double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, 
                float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg, int srcID, ref ulong pointsCounter)
            {
                // Set again on every batch, so it reflects only the most recent batch. Consumers
                // may see 3- and 4-element arrays mixed.
                HasIntensity = (backscatter != null);
                for (int i = 0; i < beams; i++)
                {
                    if (HasIntensity)
                        _points.Enqueue(new double[] { x_cm[i], y_cm[i], z_cm[i], backscatter[i] });
                    else
                        _points.Enqueue(new double[] { x_cm[i], y_cm[i], z_cm[i] });
                }
            }
        }

        /// <summary>
        /// Either eater may be null. Execute then does not request that data type, and the matching
        /// add method skips the call.
        /// </summary>
        public ReaderHub(string fn, PointEater mbeEater, PointEater laserEater)
        : base(fn, GlobalSingleton.DataModel.GetGeodesy(), null)
        {
            laserTarget = laserEater;
            mbeTarget = mbeEater;
        }

        public ReaderHub(string fn, PointEater dbPointEater, NaviEdit.PxFormats.INeDbReader dbReader)
            : base(fn, GlobalSingleton.DataModel.GetGeodesy(), null)
        {
            this.dbReader = dbReader;
            // Progress events from the database reader overwrite m_dProgress directly.
            this.dbReader.NeDbReaderProgress += (sender, d) => m_dProgress = d;
            this.dbPointEater = dbPointEater;
        }

        /// <summary>
        /// Source ids attached to each forwarded batch. Both default to 1 and are public, so
        /// callers can set them before reading.
        /// </summary>
        public int srcID_mbe = 1;
        public int srcID_laser = 1;

        #region eatq handler


        public override void addLaser(int nbeams, uint time, uint headid, 
            double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, 
            float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
        {
            // Laser batches are always tagged head 0, whatever headid the importer supplied.
            laserTarget?.addPoints(nbeams, (uint)time, 0, x_cm, y_cm, z_cm, deleted, filtered, backscatter, quality, range_sec, angle_deg, srcID_laser, ref pointsCounter_mbe);
        }
        public override void addScan(int nBeams, uint time, uint headid, double[] x_cm, 
            double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, 
            float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
        {
            mbeTarget?.addPoints(nBeams, (uint)time, headid, x_cm, y_cm, z_cm, deleted, filtered, backscatter, quality, range_sec, angle_deg, srcID_mbe, ref pointsCounter_laser);
        }
        /// <summary>
        /// Side-scan data is ignored.
        /// </summary>
        public override void addSideScan(int time, int nPoints, double[] x_cm_, double[] y_cm_, float[] intensity, float[] range_sec, float[] angle_deg) { }
        #endregion


        ulong pointsCounter_mbe = 0; // this is a self-contained quantity
        ulong pointsCounter_laser = 0;
        PointEater laserTarget;
        PointEater mbeTarget;
        NaviEdit.PxFormats.INeDbReader dbReader;
        PointEater dbPointEater;

        /// <summary>
        /// Without a database reader, the base import runs with only the data types that have an
        /// eater. Intensity is never requested on either path.
        /// </summary>
        public override void Execute()
        {
            if (dbReader == null)
            {
                needMultibeam = mbeTarget != null;
                needLaser = laserTarget != null;
                needIntensity = false;
                base.Execute();
            }
            else
            {
                needIntensity = false;
                dbReader.Execute(dbPointEater);
            }

            // onDone is scheduled only after the reading call returns, so the eaters learn that
            // all data has been delivered.
            GlobalSingleton.MF_Invoke(onDone);
        }

        void onDone()
        {
            laserTarget?.onDone(this);
            mbeTarget?.onDone(this);
            // The database eater gets a null source, while the other two eaters get the hub.
            dbPointEater?.onDone(null);
        }
    }
}
