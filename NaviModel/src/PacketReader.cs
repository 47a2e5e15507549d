/*
 * Adapts the base file importer into a packet-only reader. Each uniform packet the importer passes
 * to addPacket goes to whatever callback is hooked on OnPacket. Scan, laser and side-scan data are
 * accepted and dropped. Hook OnPacket before the importer starts delivering, or those packets are
 * lost.
 */
using Alvetro.DBIO.Filtering;
using Alvetro.DBIO;
using Alvetro.DBIO.Uniform;

namespace NaviModel
{
    //generic reader, will hook callbacks as ou wish
    //used for generic selection points, prolly
    public class PacketReader : BaseFileImporter
    {
        public delegate void PacketDelegate(UniformPacket packet);
        public PacketDelegate OnPacket;
        /// <summary>
        /// Geodesy is taken from the global data model at construction, so that model must already
        /// exist; the third base argument is null.
        /// </summary>
        public PacketReader(string fn) : base(fn, GlobalSingleton.DataModel.GetGeodesy(), null) { }

        public override void addPacket(UniformPacket packet)
        {
            // The null-conditional call means a reader with no callback discards each packet
            // silently.
            OnPacket?.Invoke(packet);
        }

        /// <summary>
        /// The point-data overrides are empty, so only packets reach the caller.
        /// </summary>
        public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, 
            double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, 
            float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg) { }
    public override void addLaser(int nbeams, uint time, uint headid, 
            double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, 
            float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg) { }
        public override void addSideScan(int time, int nPoints, double[] x_cm_, double[] y_cm_, float[] intensity, float[] range_sec, float[] angle_deg) { }
        
    }

}
