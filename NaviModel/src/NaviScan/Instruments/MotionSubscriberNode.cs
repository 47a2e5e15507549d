/*
 * A subscriber node for CommonInstrumentData_t samples that adds only its type name. The
 * subscriber and the sensor type it is given go straight to the InstrumentSubscriberNode base.
 */
using IDL.ALVETRO.NaviScanOutput;
using NaviModel.DDS.Subscribers;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Subscriber node that receives common motion instrument data.
    /// </summary>
    public class MotionSubscriberNode : InstrumentSubscriberNode<CommonInstrumentData_t>
    {
        public static string s_GetTypeName()
        {
            // The name that GetTypeName reports for this node type.
            return "MotionSubscriberNode";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public MotionSubscriberNode()
        {}

        public MotionSubscriberNode(IThreadHandledSubscriber<CommonInstrumentData_t> subscriber, NSSensorType sensorType) : base(subscriber, sensorType)
        {}
    }
}
