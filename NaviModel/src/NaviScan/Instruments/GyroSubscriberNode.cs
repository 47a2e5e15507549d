/*
 * Subscriber node for CommonInstrumentData_t packages, adding only a fixed type name to the
 * generic instrument subscriber base.
 */
using IDL.ALVETRO.NaviScanOutput;
using NaviModel.DDS.Subscribers;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan.Instruments
{
    public class GyroSubscriberNode : InstrumentSubscriberNode<CommonInstrumentData_t>
    {
        public static string s_GetTypeName()
        {
            return "GyroSubscriberNode";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public GyroSubscriberNode()
        {}

        /// <summary>
        /// The base stores the sensor type in type_seq, names the node after the topic and starts
        /// the subscriber.
        /// </summary>
        public GyroSubscriberNode(IThreadHandledSubscriber<CommonInstrumentData_t> subscriber, NSSensorType sensorType) : base(subscriber, sensorType)
        {}
    }
}
