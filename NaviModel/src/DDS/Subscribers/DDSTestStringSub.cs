/*
 * Subscribes to string status samples and re-raises each message text through its own
 * DataAvailable event, counting arrivals for the receiving-data indicator. The two-argument
 * constructor uses "String Data" as the tree node name. Listening starts on construction and after
 * loading.
 */
using IDL.ALVETRO.Status;

using EMWCore.Interfaces;
using Alvetro.Common.ESerializer;


namespace NaviModel.DDS.Subscribers
{
    public class DDSTestStringSub : RenriNixDDSSubscriberNode<StringStatus>
    {
        public DDSTestStringSub() { }
        public DDSTestStringSub(IDDSNode node, string topicName) : this(node, topicName, "String Data") { }
        public DDSTestStringSub(IDDSNode node, string topicName, string treeNodeName) : base(node, topicName, treeNodeName) {
            Start();
        }

        protected override void OnDataAvailable(StringStatus data)
        {
            m_FreqCalc.RegisterPackageArrived();
            // With no handlers attached, the message is only counted.
            DataAvailable?.Invoke(data.message());
        }

        public delegate void DataAvailableHandler(string data);

        public event DataAvailableHandler DataAvailable;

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
