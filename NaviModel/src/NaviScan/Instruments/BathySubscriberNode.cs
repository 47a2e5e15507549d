/*
 * Links a thread-handled subscriber of CommonInstrumentData_t samples to an instrument node. It
 * reports the same fixed type name from a static method and from the instance override.
 */
using IDL.ALVETRO.NaviScanOutput;
using NaviModel.DDS.Subscribers;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan.Instruments
{
    public class BathySubscriberNode : InstrumentSubscriberNode<CommonInstrumentData_t>
    {
        public static string s_GetTypeName()
        {
            return "BathySubscriberNode";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Leaves the subscriber null, so the tree shows the node as unsubscribed and offers no
        /// Start or Stop item.
        /// </summary>
        public BathySubscriberNode()
        {}

        /// <summary>
        /// The base stores the sensor type, names the node after the subscriber's topic and starts
        /// the subscriber.
        /// </summary>
        public BathySubscriberNode(IThreadHandledSubscriber<CommonInstrumentData_t> subscriber, NSSensorType sensorType) : base(subscriber, sensorType)
        {}
    }
}
