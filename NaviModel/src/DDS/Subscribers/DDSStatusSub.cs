/*
 * Subscribes to vehicle status samples as a project tree node. It counts each arrival, sends the
 * sample's description text to the live data handler under "Vehicle Status" with the topic type
 * name, then disposes the sample. Listening starts on construction and after loading.
 */
using IDL.ALVETRO.Status;
using EMWCore.Interfaces;
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;

namespace NaviModel.DDS.Subscribers
{
    public class DDSStatusSub : RenriNixDDSSubscriberNode<VehicleStatus>
    {
        public DDSStatusSub() { }
        public DDSStatusSub(IDDSNode node, string topicName) : base(node, topicName, "Vehicle Status") {
            Start();
        }

        protected override void OnDataAvailable(VehicleStatus data)
        {
            m_FreqCalc.RegisterPackageArrived();
            GlobalSingleton.LiveDataHandler.AddData(this, data.description().to_string(), "Vehicle Status", GetTypeName());
            data.Dispose();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            
            if (ser.IsSaving())
            {}
            else
            {Start();}
        }
        
    }
}
