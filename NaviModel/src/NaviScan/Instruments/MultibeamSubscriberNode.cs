/*
 * Gives a concrete point-cloud subscriber node for multibeam scan messages, with a fixed type
 * name.
 */
using IDL.ALVETRO.NaviScanOutput;
using NaviModel.DDS;
using NaviModel.DDS.Subscribers;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan.Instruments
{
    public class MultibeamSubscriberNode : PointCloudInstrumentSubscriberNode<ScanV4_t>
    {
        /// <summary>
        /// The static form gives the type name without an instance.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "MultibeamSubscriberNode";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public MultibeamSubscriberNode()
        { }

        /// <summary>
        /// Passes the subscriber and sensor type straight to the base constructor.
        /// </summary>
        public MultibeamSubscriberNode(
            IThreadHandledSubscriber<ScanV4_t> subscriber, 
            NSSensorType sensorType)
            : base(subscriber, sensorType) {
        }
    }
}
