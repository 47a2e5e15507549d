/*
 * Subscribes to VehicleAlarm samples and forwards each alarm's description text to the live data
 * handler. It also counts arrivals for the frequency display. After loading, it restarts
 * listening.
 */
using IDL.ALVETRO.Status;
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;

namespace NaviModel.DDS.Subscribers
{
    public class DDSAlarmSub : RenriNixDDSSubscriberNode<VehicleAlarm>
    {
        public DDSAlarmSub()
        {
        }

        /// <summary>
        /// The base constructor receives "Vehicle Alarm" as the display label, and listening starts
        /// immediately.
        /// </summary>
        public DDSAlarmSub(EMWCore.Interfaces.IDDSNode node, string topicName) : base(node, topicName, "Vehicle Alarm")
        {
            Start();
        }

        protected override void OnDataAvailable(VehicleAlarm data)
        {
            // Counts the sample before use, so the arrival frequency includes every delivered
            // alarm.
            m_FreqCalc.RegisterPackageArrived();

            GlobalSingleton.LiveDataHandler.AddData(this, data.description().to_string(), "Vehicle Alarm", GetTypeName());

            // The sample is disposed only after its description has been copied out as a string.
            data.Dispose();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Saving only writes state. Loading falls through and calls Start, so a restored alarm
            // node resumes listening without user action.
            if (ser.IsSaving())
            {
                return;
            }
            Start();
        }
    }
}
