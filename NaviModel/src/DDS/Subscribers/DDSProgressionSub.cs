/*
 * Subscribes to vehicle progression samples as a project tree node. It forwards each sample's
 * description text to the live data handler under the "Vehicle Progression" label with the topic
 * type name, then disposes the sample. Listening starts on construction and again after loading.
 */
using IDL.ALVETRO.Status;
using EMWCore.Interfaces;
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;

namespace NaviModel.DDS.Subscribers
{
    public class DDSProgressionSub : RenriNixDDSSubscriberNode<VehicleProgression>
    {
        public DDSProgressionSub() { }
        public DDSProgressionSub(IDDSNode node, string topicName) : base(node, topicName, "Vehicle Progression") {
          Start();
        }

        protected override void OnDataAvailable(VehicleProgression data)
        {
            m_FreqCalc.RegisterPackageArrived();
            GlobalSingleton.LiveDataHandler.AddData(this, data.description().to_string(), "Vehicle Progression", GetTypeName());            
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
