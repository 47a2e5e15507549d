using System;
using Alvetro.DBIO;

namespace NaviModel
{
    /// <summary>
    /// Loads a file and looks for instruments types and terminates when all three types are discovered.
    ///
    /// May be executed in a separate thread
    /// </summary>
    public class DataTypeInvestigator : BaseFileImporter
    {
        public int countMultibeam;
        public int countLaser;
        public int countSidescan;
        private int tickCountStart;

        /// <summary>
        /// Counts scans of each instrument type while the file is imported, and stops importing
        /// early.
        /// </summary>
        public DataTypeInvestigator(string fn) : base(fn, GlobalSingleton.DataModel.GetGeodesy())
        {
        }

        public override void Execute()
        {
            tickCountStart = Environment.TickCount;
            base.Execute();
        }

        public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
        {
            this.countMultibeam++;
        }
        public override void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
        {
            this.countLaser++;
        }
        public override void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg)
        {
            this.countSidescan++;
        }

        protected override bool progressCB(int progress)
        {
            // The import stops once all three types have been seen.
            if (countLaser > 0 && countMultibeam > 0 && countSidescan > 0)
            {
                this.abort = true;
            }
            // The import also stops after the first chunk that reports progress, or when more than
            // 3 s pass with no progress, so the counts come from a sample of the file only.
            if (progress > 0)
            {
                this.abort = true;
            } else if (((Environment.TickCount - tickCountStart) / 1000) > 3) {
                this.abort = true; // This means that it was a generic file, and not loaded in chunks (got no chunks of the file)
            }
            return base.progressCB(progress);
        }
    }
}
