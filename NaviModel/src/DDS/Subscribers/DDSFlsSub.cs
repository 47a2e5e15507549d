/*
 * Presents an Fls topic as a Wedge instrument in the project tree. Setup names the model "FLS",
 * creates a reader with transient-local durability and one allocated sample, wires the status
 * events, records the type name, and starts listening. Each sample is converted to
 * WedgeInstrumentDataV2Full (bearings in degrees) and handed to the inherited handleWedgeData.
 * Arrival ticks and the online state come from the Wedge base, while the match count drives the
 * subscription bulb. The context menu toggles listening, and deserialization rebuilds the reader
 * from the stored topic name.
 */
using System;
using IDL.ALVETRO.Sensor;
using EMWCore.Interfaces;
using EMWCore.Models;

using Alvetro.Common.ESerializer;
using SelroNor;

using NaviModel.DDS.Utils;
using NaviModel.NaviScan.Instruments;

namespace NaviModel.DDS.Subscribers
{
    /// <summary>
    /// Unlike the CRP subscriber, this class has no frequency calculator of its own; receiving
    /// state comes from the base through RegisterPackageTick and IsOnline.
    /// </summary>
    public class DDSFlsSub : Wedge, IDisposable, IRenriNixDDSSubscriber
    {
        public string TopicName { get; private set; }
        public string TopicType { get; private set; }

        private IDDSSubscriber<Fls> m_Subscriber;
        /// <summary>
        /// Latest CurrentCount from SubscriptionMatched; IsMatched and the tree bulb test it for a
        /// value above zero.
        /// </summary>
        private int m_Matched = 0;
        /// <summary>
        /// Records which of Start or Stop ran last; it picks the menu label and the action taken by
        /// OnContextMenuCommand.
        /// </summary>
        private bool m_Running = false;

        /// <summary>
        /// Used when loading; Serialize calls Setup after the topic name has been read.
        /// </summary>
        public DDSFlsSub()
        {
        }

        public DDSFlsSub(IDDSNode node, string topicName)
        {
            TopicName = topicName;
            Setup(node);
        }

        /// <summary>
        /// Assigns m_Subscriber before its final Start call, so nothing can call Start or Stop
        /// through this path before the reader exists.
        /// </summary>
        void Setup(IDDSNode node)
        {
            EModel.Name = "FLS";
            // Same reader QoS as the CRP subscriber: TransientLocal durability and one allocated
            // sample.
            var subQos = EQosSettings.DataReaderQos();
            subQos.Durability.Kind = EMWCore.Enums.EDurabilityKind.TransientLocal;
            subQos.ResourceLimits.AllocatedSamples = 1;
            m_Subscriber = node.CreateSubscriber<Fls>(TopicName, subQos);

            m_Subscriber.DataAvailable += OnDataAvailable;
            m_Subscriber.LivelinessChanged += OnLivelinessChanged;
            m_Subscriber.RequestedDeadlineMissed += OnRequestedDeadlineMissed;
            m_Subscriber.RequestedIncompatibleQos += OnRequestedIncompatibleQos;
            m_Subscriber.SampleLost += OnSampleLost;
            m_Subscriber.SampleRejected += OnSampleRejected;
            m_Subscriber.SubscriptionMatched += OnSubscriptionMatched;
            // The type name comes from the created reader, not from the controller's table.
            TopicType = m_Subscriber.GetTypeName();
            Start();
        }

        private void OnSubscriptionMatched(IDDSMatchedStatus status)
        {
            // Assigned rather than counted, so the value also falls when publishers unmatch.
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
        /// The tick is registered before conversion, so the base online state counts every
        /// delivered sample.
        /// </summary>
        private void OnDataAvailable(Fls data)
        {
            RegisterPackageTick();

            // Bearings are converted from radians to degrees and intensities are copied into
            // managed arrays. This lets the sample be disposed right after.
            handleWedgeData(data.ToWedgeInstrumentDataV2Full());

            data.Dispose();
        }

        /// <summary>
        /// Delegates to the Wedge base online state, which is fed by RegisterPackageTick.
        /// </summary>
        public bool IsReceivingData()
        {
            return IsOnline();
        }

        /// <summary>
        /// The match count sets only the subscription bulb and the sequence message; the base adds
        /// its own entries first.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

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

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add(m_Running ? "Stop" : "Start");
        }

        /// <summary>
        /// The base consumes its items first. If the node is running and the index is 0, the first
        /// check stops it; the second check then sees -1 and fails. If it is not running, only the
        /// second check tests and decrements the index.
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
        /// Deleting the node also disposes it, which stops the reader.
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
        /// The auto-property is copied through a local because properties cannot be passed by ref
        /// to SerializeString.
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

            // On load, the reader is rebuilt on the singleton participant and listening starts
            // again.
            Setup(EDDS.DDSParticipantSingleton.Instance);
        }

        /// <summary>
        /// Type name reported to the tree and serializer in place of the Wedge base value.
        /// </summary>
        public override string GetTypeName()
        {
            return "DDSFlsSub";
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
