/*
 * Subscribes to a point cloud topic and turns every received sample into a scan on the point cloud
 * instrument it extends, redrawing all views after each one. Setup names the model, creates a
 * reader, wires seven status events, reads the type name and starts listening. It runs from the
 * topic constructor and again from Serialize when a saved instance is loaded. The
 * matched-publisher count set by the match event drives the tree status and IsMatched. m_Running
 * drives the Start or Stop menu entry.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using IDL.ALVETRO.Sensor;
using NaviModel.NaviScan.Instruments;
using NaviModel.DDS.Forms;
using NaviModel.DDS.Utils;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Common.Licence.EUtil;
using EMWCore.Interfaces;
using EMWCore.Models;
using DDS_PointCloud = IDL.ALVETRO.Sensor.PointCloud;
using Debug = System.Diagnostics.Debug;

namespace NaviModel.DDS.Subscribers
{
    public class DDSLaserSub : PointCloudInstrument, IRenriNixDDSSubscriber
    {
        private IDDSSubscriber<DDS_PointCloud> m_Subscriber;
        public string TopicName { get; private set; }
        public string TopicType { get; private set; }

        /// <summary>
        /// Holds the current number of matched publishers and is overwritten on each match event. A
        /// value above zero means connected.
        /// </summary>
        private int m_Matched;
        private bool m_Running;
        
        public DDSLaserSub() {}
        public DDSLaserSub(IDDSNode node, string topicName)
        {
            TopicName = topicName;
            
            Setup(node);
        }


        private void Setup(IDDSNode node)
        {
            EModel.Name = "Laser";
            
            // Transient-local durability lets this reader receive samples that a writer still
            // holds from before the reader joined. The resource limits allocate one sample.
            EQosSettings qos = EQosSettings.DataReaderQos();
            qos.Durability.Kind = EMWCore.Enums.EDurabilityKind.TransientLocal; 
            qos.ResourceLimits.AllocatedSamples = 1;
            
            m_Subscriber = node.CreateSubscriber<DDS_PointCloud>(TopicName, qos);

            m_Subscriber.DataAvailable             += OnDataAvailable            ;
            m_Subscriber.LivelinessChanged         += OnLivelinessChanged        ;
            m_Subscriber.RequestedDeadlineMissed   += OnRequestedDeadlineMissed  ;
            m_Subscriber.RequestedIncompatibleQos  += OnRequestedIncompatibleQos ;
            m_Subscriber.SampleLost                += OnSampleLost               ;
            m_Subscriber.SampleRejected            += OnSampleRejected           ;
            m_Subscriber.SubscriptionMatched       += OnSubscriptionMatched      ;

            // The topic type is taken from the created reader, not from the caller.
            TopicType = m_Subscriber.GetTypeName();
            
            Start();
        }

        private void OnSubscriptionMatched(IDDSMatchedStatus status)
        {
            // CurrentCount is stored rather than a total, so when the last publisher goes away the
            // tree status falls back to Disconnected.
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
        /// Runs as the reader's callback. It counts the arrival for the online status, wraps the
        /// sample in a DDSPointcloud scan and redraws. The scan is built before the sample is
        /// disposed at the end.
        /// </summary>
        private void OnDataAvailable(DDS_PointCloud data)
        {
            RegisterPackageTick();
            
            AddScan(new DDSPointcloud(data));
            GlobalSingleton.updateAllViews();
            
            data.Dispose();
        }

        /// <summary>
        /// Delegates to the instrument's online check instead of a frequency counter.
        /// </summary>
        public bool IsReceivingData() { return IsOnline(); }
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            if (m_Matched > 0) {
                tni.status_bulps.Add(StatusBulbs.Type.Ok, "Subscribed");
                tni.sequenceMessage = "Connected";
            }
            else {
                tni.status_bulps.Add(StatusBulbs.Type.Off, "Unsubscribed");
                tni.sequenceMessage = "Disconnected";
            }
        }
        
        public void Start() { m_Subscriber.StartListening(); m_Running = true; }
        public void Stop() { m_Subscriber.StopListening(); m_Running = false; }

        public override void GetContextMenuItems(ToolStripItemCollection items) {
            base.GetContextMenuItems(items);
            items.Add(m_Running ? "Stop" : "Start");
        }
        
        /// <summary>
        /// When running, index 0 calls Stop, which clears m_Running. The second test then sees
        /// nIndex already at -1, so Start does not follow in the same call. When not running, the
        /// first test short-circuits without decrementing. Either way exactly one slot is consumed.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex) {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (m_Running && nIndex-- == 0) Stop();
            if (!m_Running && nIndex-- == 0) Start();
            
            return nIndex;
        }
        
        public override void OnDelete(object sender, EventArgs e) {
            base.OnDelete(sender, e);
            Dispose();
        }

        /// <summary>
        /// The base is disposed first, then listening stops and the reader is released. The reader
        /// is disposed only if one was created.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            Stop();
            m_Subscriber?.Dispose();
        }

        /// <summary>
        /// The topic name is written on save and read on load with an empty default. On load Setup
        /// rebuilds the reader on the shared participant and starts it.
        /// </summary>
        public override void Serialize(ESerializer ser)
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
