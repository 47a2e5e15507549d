/*
 * A subscriber node for CommonInstrumentData_t position samples that adds only its type name. The
 * subscriber and the sensor type it is given go straight to the MountedInstrumentSubscriberNode
 * base.
 */
using IDL.ALVETRO.NaviScanOutput;
using NaviModel.DDS.Subscribers;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Subscriber node that receives position packages.
    /// </summary>
    public class PositionSubscriberNode : MountedInstrumentSubscriberNode<CommonInstrumentData_t>
    {
        public static string s_GetTypeName()
        {
            // The name that GetTypeName reports for this node type.
            return "PositionSubscriberNode";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public PositionSubscriberNode()
        {}

        public PositionSubscriberNode(IThreadHandledSubscriber<CommonInstrumentData_t> subscriber, NSSensorType sensorType) : base(subscriber, sensorType)
        {}
    }
}
