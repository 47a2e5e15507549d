/*
 * Turns a threaded topic subscriber into a point cloud instrument in the data tree. The
 * constructor names the node after the topic and starts the subscriber. The tree node shows
 * whether the subscriber is matched, and the context menu stops or starts it. Removing the node
 * disposes it. Disposal stops the subscriber first and disposes it after the base.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using IDL.ALVETRO.NaviScanOutput;
using NaviModel.DDS.Subscribers;
using static NaviScanCommunication.NaviScanPackages;
using System;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Shared base for point cloud instruments (laser, multibeam) fed by a threaded subscriber,
    /// repeating the mounted-instrument subscriber base because it has to inherit from
    /// PointCloudInstrument instead; the subscriber starts as soon as the node is built.
    /// </summary>
    public abstract class PointCloudInstrumentSubscriberNode<T> : PointCloudInstrument, INaviScanDdsSubscriberNode
    {
        public string TopicName { get; private set; }
        private readonly IThreadHandledSubscriber<T> _subscriber;

        protected FrequencyCalculator m_FreqCalc = new FrequencyCalculator();

        protected PointCloudInstrumentSubscriberNode()
        { }

        protected PointCloudInstrumentSubscriberNode(IThreadHandledSubscriber<T> subscriber, NSSensorType sensorType)
        {
            m_FreqCalc = new FrequencyCalculator();
            // The sensor type is shifted above the low eight bits, so type 3 gives 768 and the low
            // byte stays zero.
            type_seq = (int)sensorType << 8;
            SetupNode(subscriber.TopicName);
            _subscriber = subscriber;
            _subscriber.Start();
        }

        private void SetupNode(string topicName)
        {
            TopicName = topicName;
            // The display name is the last path part of the topic name, so "a/b/scan" gives
            // "scan".
            EModel.Name = topicName.Split('/').Last();
        }

        public bool IsReceivingData()
        {
            return _subscriber != null && _subscriber.IsReceivingData();
        }

        public void Disconnect()
        {
            _subscriber.Stop();
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (_subscriber.IsMatched())
                tni.status_bulps.Add(StatusBulbs.Type.Green, "Subscribed");
            else
                tni.status_bulps.Add(StatusBulbs.Type.Red, "Unsubscribed");
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add(_subscriber.IsRunning() ? "Stop" : "Start");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base adds its items first and returns the index left over, so 0 here means this
            // node's single Start or Stop item.
            nIndex = base.OnContextMenuCommand(nIndex);

            if (_subscriber.IsRunning())
                if (nIndex-- == 0)
                    _subscriber.Stop();

            // After a stop, the decrement leaves nIndex at -1, so this check cannot restart the
            // subscriber in the same call.
            if (!_subscriber.IsRunning())
                if (nIndex-- == 0)
                    _subscriber.Start();

            // The remaining index goes to subclasses that add their own items after this one.
            return nIndex;
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
            Dispose();
        }

        public override void Dispose()
        {
            Disconnect();
            base.Dispose();
            _subscriber.Dispose();
        }
    }
}
