/*
 * Two abstract bases share the same subscription logic. One is plain and takes its QoS from the
 * caller; the other is a selectable tree node with fixed reader QoS, a saved topic name and a
 * Start or Stop menu entry. Both create a reader for the topic, attach the seven reader events,
 * record the type name and matched-publisher count, and leave handling of samples to the derived
 * OnDataAvailable. Neither constructor starts listening, so derived classes call Start.
 * IsReceivingData is true only while the frequency calculator, fed by derived classes, computes a
 * rate above zero.
 */
using System;
using Alvetro.Common.MGeometry;
using SelroNor;
using EMWCore.Interfaces;
using EMWCore.Models;

namespace NaviModel.DDS.Subscribers
{
    /// <summary>
    /// This base is for subscribers that are not tree nodes. ThreadHandledSubscriber derives from
    /// it, and the caller supplies the QoS.
    /// </summary>
    public abstract class RenriNixDDSSubscriber<T> : IRenriNixDDSSubscriber
    {
        private IDDSSubscriber<T> m_Subscriber;
        public string TopicName { get; private set; }
        public string TopicType { get; private set; }
        
        /// <summary>
        /// Holds the latest CurrentCount from the match event. It is protected so derived classes
        /// can read it, and IsMatched tests it for above zero.
        /// </summary>
        protected int m_Matched;
        private bool m_Running;
        /// <summary>
        /// It advances only when a derived OnDataAvailable calls RegisterPackageArrived, and
        /// IsReceivingData reads it.
        /// </summary>
        protected FrequencyCalculator m_FreqCalc = new FrequencyCalculator();
        
        /// <summary>
        /// The topic is set before SetupSubscriber, which passes it to CreateSubscriber.
        /// </summary>
        protected RenriNixDDSSubscriber(IDDSNode node, EQosSettings qos, string topicName) {
            TopicName = topicName;
            SetupSubscriber(node, qos);
        }

        /// <summary>
        /// Each call creates a reader for TopicName, attaches every handler to it and refreshes
        /// TopicType from that reader.
        /// </summary>
        protected void SetupSubscriber(IDDSNode node, EQosSettings qos)
        {
            m_Subscriber = node.CreateSubscriber<T>(TopicName, qos);

            m_Subscriber.DataAvailable += OnDataAvailable;
            m_Subscriber.LivelinessChanged += OnLivelinessChanged;
            m_Subscriber.RequestedDeadlineMissed += OnRequestedDeadlineMissed;
            m_Subscriber.RequestedIncompatibleQos += OnRequestedIncompatibleQos;
            m_Subscriber.SampleLost += OnSampleLost;
            m_Subscriber.SampleRejected += OnSampleRejected;
            m_Subscriber.SubscriptionMatched += OnSubscriptionMatched;

            TopicType = m_Subscriber.GetTypeName();
        }
        

        protected abstract void OnDataAvailable(T data);
        
        public virtual void OnSubscriptionMatched(IDDSMatchedStatus status)
        {
            // CurrentCount is stored rather than a running total, so falling to zero turns
            // IsMatched false again.
            m_Matched = status.CurrentCount;
            GlobalSingleton.LogMessage($"[DDS MatchedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.CurrentCount} matched publishers");
        }
        public virtual void OnSampleRejected(IDDSSampleRejectedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS SampleLostStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} samples rejected");
        }
        public virtual void OnSampleLost(IDDSSampleLostStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS SampleLostStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} samples lost");
        }
        public virtual void OnRequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS IncompatibleQosStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.LastPolicyId} incompatible");
        }
        public virtual void OnRequestedDeadlineMissed(IDDSDeadlineMissedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS DeadlineMissedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} Deadlines Missed");
        }
        public virtual void OnLivelinessChanged(IDDSLivelinessChangedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS LivelinessChangedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.AliveCount} Alive Count");
        }
        
        /// <summary>
        /// Any computed rate above zero counts as receiving.
        /// </summary>
        public bool IsReceivingData() { return m_FreqCalc.compute() > 0;}
        public virtual void Start() { m_Subscriber.StartListening(); m_Running = true; }
        public virtual void Stop() { m_Subscriber.StopListening(); m_Running = false; }
        /// <summary>
        /// Listening stops before the reader is released. The null-conditional skips disposal when
        /// no reader was created.
        /// </summary>
        public virtual void Dispose() {
            Stop();
            m_Subscriber?.Dispose();
        }

        public bool IsRunning() { return m_Running; }
        public bool IsMatched() { return m_Matched > 0; }
        
    }

    /// <summary>
    /// In this tree-node version the reader QoS is fixed in Setup, and the topic name survives save
    /// and load.
    /// </summary>
    public abstract class RenriNixDDSSubscriberNode<T> : ENMSelectable, IRenriNixDDSSubscriber
    {
        private IDDSSubscriber<T> m_Subscriber;
        public string TopicName { get; private set; }
        public string TopicType { get; private set; }
        
        protected int m_Matched;
        private bool m_Running;
        protected FrequencyCalculator m_FreqCalc = new FrequencyCalculator();
        
        /// <summary>
        /// Used when loading. The reader is created later in Serialize, once TopicName is restored.
        /// </summary>
        protected RenriNixDDSSubscriberNode() { }

        protected RenriNixDDSSubscriberNode(IDDSNode node, string topicName, string nodeName) : base(nodeName) {
            TopicName = topicName;
            Setup(node);
        }

        private void Setup(IDDSNode node)
        {
            // Transient-local durability lets a late-joining reader get samples that a writer
            // still holds. The resource limits allocate a single sample.
            EQosSettings qos = EQosSettings.DataReaderQos();
            qos.Durability.Kind = EMWCore.Enums.EDurabilityKind.TransientLocal;
            qos.ResourceLimits.AllocatedSamples = 1;
            m_Subscriber = node.CreateSubscriber<T>(TopicName, qos);

            m_Subscriber.DataAvailable += OnDataAvailable;
            m_Subscriber.LivelinessChanged += OnLivelinessChanged;
            m_Subscriber.RequestedDeadlineMissed += OnRequestedDeadlineMissed;
            m_Subscriber.RequestedIncompatibleQos += OnRequestedIncompatibleQos;
            m_Subscriber.SampleLost += OnSampleLost;
            m_Subscriber.SampleRejected += OnSampleRejected;
            m_Subscriber.SubscriptionMatched += OnSubscriptionMatched;

            TopicType = m_Subscriber.GetTypeName();
        }

        protected abstract void OnDataAvailable(T data);
        
        public virtual void OnSubscriptionMatched(IDDSMatchedStatus status)
        {
            m_Matched = status.CurrentCount;
            GlobalSingleton.LogMessage($"[DDS MatchedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.CurrentCount} matched publishers");
        }
        public virtual void OnSampleRejected(IDDSSampleRejectedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS SampleLostStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} samples rejected");
        }
        public virtual void OnSampleLost(IDDSSampleLostStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS SampleLostStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} samples lost");
        }
        public virtual void OnRequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS IncompatibleQosStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.LastPolicyId} incompatible");
        }
        public virtual void OnRequestedDeadlineMissed(IDDSDeadlineMissedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS DeadlineMissedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} Deadlines Missed");
        }
        public virtual void OnLivelinessChanged(IDDSLivelinessChangedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS LivelinessChangedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.AliveCount} Alive Count");
        }

        public bool IsReceivingData() { return m_FreqCalc.compute() > 0; }

        /// <summary>
        /// Adds two bulbs: one from IsReceivingData, and one from the matched count, which also
        /// sets the Connected or Disconnected message.
        /// </summary>
        public override void GetTreeNodeInfo(SelroNor.TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            
            tni.status_bulps.Add(IsReceivingData(), "Receiving data", "No data incoming");
            
            if (m_Matched > 0) {
                tni.status_bulps.Add(StatusBulbs.Type.Ok, "Subscribed");
                tni.sequenceMessage = "Connected";
            }
            else {
                tni.status_bulps.Add(StatusBulbs.Type.Off, "Unsubscribed");
                tni.sequenceMessage = "Disconnected";
            }
        }
        
        public virtual void Start() { m_Subscriber.StartListening(); m_Running = true; }
        public virtual void Stop() { m_Subscriber.StopListening(); m_Running = false; }
        
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items) {
            base.GetContextMenuItems(items);
            items.Add(m_Running ? "Stop" : "Start");
        }
        
        /// <summary>
        /// Only one of the two tests can consume the slot. With m_Running true and index 0, Stop
        /// clears the flag, but nIndex is then -1, so Start does not follow. With m_Running false,
        /// the first test short-circuits without decrementing.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex) {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (m_Running && nIndex-- == 0) Stop();
            if (!m_Running && nIndex-- == 0) Start();
            
            return nIndex;
        }
        
        /// <summary>
        /// Deleting the node from the tree also stops and releases its reader.
        /// </summary>
        public override void OnDelete(object sender, EventArgs e) {
            base.OnDelete(sender, e);
            Dispose();
        }


        /// <summary>
        /// The base is disposed first, then listening stops and the reader is released if one
        /// exists.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            Stop();
            m_Subscriber?.Dispose();
        }

        /// <summary>
        /// The topic name is saved or restored with an empty default. On load Setup recreates the
        /// reader on the shared participant but does not start it, so the derived Serialize
        /// overrides call Start afterwards.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            
            string topicname = TopicName;
            ser.SerializeString(ref topicname, "TopicName", "");
            TopicName = topicname;
            
            if (ser.IsSaving())
            {}
            else
            {Setup(EDDS.DDSParticipantSingleton.Instance);}
        }

        public bool IsRunning() { return m_Running; }
        public bool IsMatched() { return m_Matched > 0; }
    }
}
