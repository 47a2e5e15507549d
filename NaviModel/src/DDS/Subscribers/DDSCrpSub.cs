/*
 * Presents a PoseRPY topic as a CRP instrument in the project tree. Setup names the node, links
 * the position and attitude channels to itself, creates a DDS reader with transient-local
 * durability and one allocated sample, wires every status event, and starts listening. Each pose
 * is converted to CommonInstrumentData and pushed through the base set call, and the arrival
 * frequency drives the "receiving" bulb. Matched-publisher counts drive the subscribed bulb. The
 * context menu toggles listening, and deserialization rebuilds the reader from the stored topic
 * name.
 */
using System;
using System.Windows.Forms;

using IDL.ALVETRO.Geometry;

using EMWCore.Interfaces;
using EMWCore.Models;

using Alvetro.Utils.LiveData;

using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using SelroNor;

using NaviModel.DDS.Utils;

namespace NaviModel.DDS.Subscribers
{
    public class DDSCrpSub : NaviModel.NaviScan.Instruments.CRP, IDisposable, IRenriNixDDSSubscriber
    {
        /// <summary>
        /// Both values are set in Setup: the topic from the constructor argument or from the
        /// serializer, and the type name from the reader.
        /// </summary>
        public string TopicName { get; private set; }
        public string TopicType { get; private set; }

        /// <summary>
        /// Counts pose arrivals; IsReceivingData treats any computed rate above zero as live data.
        /// </summary>
        private readonly FrequencyCalculator m_FreqCalc = new FrequencyCalculator();

        private IDDSSubscriber<PoseRPY> m_Subscriber;
        /// <summary>
        /// Latest CurrentCount from SubscriptionMatched; values above zero mean at least one
        /// publisher is matched.
        /// </summary>
        private int m_Matched = 0;
        /// <summary>
        /// Tracks whether StartListening or StopListening was called last. It sets the context-menu
        /// label and decides which menu action applies.
        /// </summary>
        private bool m_Running = false;

        /// <summary>
        /// Parameterless constructor used by deserialization; the reader is created later in
        /// Serialize, when loading.
        /// </summary>
        public DDSCrpSub()
        {
        }
        public DDSCrpSub(IDDSNode node, string topicName)
        {
            TopicName = topicName;
            Setup(node);
        }

        /// <summary>
        /// Must run before Start, because it assigns m_Subscriber and Start uses it. It calls Start
        /// itself as its last step.
        /// </summary>
        void Setup(IDDSNode node)
        {
            EModel.Name = "CRP";
            Name = "CRP";
            SetEastingLink(this, "Easting");
            SetNorthingLink(this, "Northing");
            SetDepthLink(this, "Depth");
            SetGyroLink((ENMSelectable)this, "Gyro");
            SetRollLink(this, "Roll");
            SetPitchLink(this, "Pitch");
            // Under the DDS standard, TransientLocal durability lets this reader receive samples a
            // matching writer still holds when the reader joins. AllocatedSamples is capped at 1.
            var subQos = EQosSettings.DataReaderQos();
            subQos.Durability.Kind = EMWCore.Enums.EDurabilityKind.TransientLocal;
            subQos.ResourceLimits.AllocatedSamples = 1;
            m_Subscriber = node.CreateSubscriber<PoseRPY>(TopicName, subQos);

            // All status events are wired before Start, so the first match or sample after
            // listening begins is reported.
            m_Subscriber.DataAvailable += OnDataAvailable;
            m_Subscriber.LivelinessChanged += OnLivelinessChanged;
            m_Subscriber.RequestedDeadlineMissed += OnRequestedDeadlineMissed;
            m_Subscriber.RequestedIncompatibleQos += OnRequestedIncompatibleQos;
            m_Subscriber.SampleLost += OnSampleLost;
            m_Subscriber.SampleRejected += OnSampleRejected;
            m_Subscriber.SubscriptionMatched += OnSubscriptionMatched;
            TopicType = m_Subscriber.GetTypeName();
            Start();
        }

        private void OnSubscriptionMatched(IDDSMatchedStatus status)
        {
            // Stores the current count rather than incrementing, so unmatches lower it as well.
            m_Matched = status.CurrentCount;
            GlobalSingleton.LogMessage($"[DDS MatchedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.CurrentCount} matched publishers");
        }

        private void OnSampleRejected(IDDSSampleRejectedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS SampleLostStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} samples rejected");
        }

        private void OnSampleLost(IDDSSampleLostStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS SampleLostStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} samples lost");
        }

        private void OnRequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS IncompatibleQosStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.LastPolicyId} incompatible");
        }

        private void OnRequestedDeadlineMissed(IDDSDeadlineMissedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS DeadlineMissedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.TotalCount} Deadlines Missed");
        }

        private void OnLivelinessChanged(IDDSLivelinessChangedStatus status)
        {
            GlobalSingleton.LogMessage($"[DDS LivelinessChangedStatus]: On Subscriber  [ {TopicName} ] listening on [ {m_Subscriber.GetTypeName()} ] - {status.AliveCount} Alive Count");
        }

        /// <summary>
        /// Converts the pose to instrument data (radians to degrees, seconds and microseconds time)
        /// and applies it through the inherited set method before refreshing all views. The DDS
        /// sample is disposed last.
        /// </summary>
        private void OnDataAvailable(PoseRPY data)
        {
            m_FreqCalc.RegisterPackageArrived();

            set(data.ToCommonInstrumentData());
            GlobalSingleton.updateAllViews();

            data.Dispose();
        }

        public bool IsReceivingData()
        {
            return m_FreqCalc.compute() > 0;
        }

        /// <summary>
        /// Adds two bulbs: one from the arrival rate and one from the match count, with the
        /// sequence message following the match count.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            tni.status_bulps.Add(IsReceivingData(), "Receiving data", "No data incoming");

            if (m_Matched > 0)
            {
                tni.status_bulps.Add(StatusBulbs.Type.GREEN, "Subscribed");
                tni.sequenceMessage = "Connected";
            }
            else
            {
                tni.status_bulps.Add(StatusBulbs.Type.RED, "Unsubscribed");
                tni.sequenceMessage = "Disconnected";
            }
        }

        public void Start()
        {
            m_Subscriber.StartListening();
            m_Running = true;
        }

        public void Stop()
        {
            m_Subscriber.StopListening();
            m_Running = false;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add(m_Running ? "Stop" : "Start");
        }

        /// <summary>
        /// The base consumes its own menu items first and returns the remaining index. Only one
        /// item, "Stop" or "Start", was added here. When running and the index is 0, the first
        /// check stops listening; the second check then sees -1 and does not match. When not
        /// running, only the second check tests and decrements the index. The value returned is
        /// what is left for callers after these decrements.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (m_Running && nIndex-- == 0)
            {
                Stop();
            }

            if (!m_Running && nIndex-- == 0)
            {
                Start();
            }

            return nIndex;
        }

        /// <summary>
        /// Deleting the tree node also disposes it, which stops listening and releases the reader.
        /// </summary>
        public override void OnDelete(object sender, EventArgs e)
        {
            base.OnDelete(sender, e);
            Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            Stop();
            m_Subscriber?.Dispose();
        }

        /// <summary>
        /// TopicName is an auto-property, which cannot be passed by ref, so it is copied to a
        /// local, serialized, and written back.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            var topicName = TopicName;
            ser.SerializeString(ref topicName, "TopicName", "");
            TopicName = topicName;

            if (ser.IsSaving())
            {
                return;
            }

            // When loading, the reader is rebuilt on the singleton participant with the stored
            // topic. Setup also starts listening.
            Setup(EDDS.DDSParticipantSingleton.Instance);
        }

        public bool IsRunning()
        {
            return m_Running;
        }

        public bool IsMatched()
        {
            return m_Matched > 0;
        }
    }
}
