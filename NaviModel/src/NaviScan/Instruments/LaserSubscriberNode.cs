/*
 * Adds only a fixed type name and two constructors to the point cloud subscriber base, typed on
 * Scan_t.
 */
using IDL.ALVETRO.NaviScanOutput;
using NaviModel.DDS.Subscribers;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Subscriber node that receives laser scans.
    /// </summary>
    public class LaserSubscriberNode : PointCloudInstrumentSubscriberNode<Scan_t>
    {
        public static string s_GetTypeName()
        {
            return "LaserSubscriberNode";
        }
        
        /// <summary>
        /// Delegates to the static s_GetTypeName so both give the same name.
        /// </summary>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public LaserSubscriberNode()
        {}

        /// <summary>
        /// Passes both arguments unchanged to the base constructor.
        /// </summary>
        public LaserSubscriberNode(IThreadHandledSubscriber<Scan_t> subscriber, NSSensorType sensorType) : base(subscriber, sensorType)
        {}
    }
}
