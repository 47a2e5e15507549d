/*
 * Joins the pipe-tracker drawing and caching to a threaded subscriber for pipe data, and shows the
 * subscription in the tree and context menu. The constructor names the node after the topic,
 * stores the sensor type in the high bits of type_seq, and starts the subscriber. Every member
 * that uses the subscriber first checks that it exists, so a node made with the parameterless
 * constructor works without one.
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
    public class PipetrackerInstrumentSubscriberNode : Pipetracker, INaviScanDdsSubscriberNode
    {
        public string TopicName { get; private set; }
        private readonly IThreadHandledSubscriber<Pipe_t> _subscriber;

        protected FrequencyCalculator m_FreqCalc = new FrequencyCalculator();

        /// <summary>
        /// Parameterless constructor leaves the subscriber null.
        /// </summary>
        public PipetrackerInstrumentSubscriberNode()
        { }

        public PipetrackerInstrumentSubscriberNode(IThreadHandledSubscriber<Pipe_t> subscriber, NSSensorType sensorType)
        {
            m_FreqCalc = new FrequencyCalculator();
            // The sensor type is shifted above the low byte; for example, type 2 gives 512.
            type_seq = (int)sensorType << 8;
            SetupNode(subscriber.TopicName);
            _subscriber = subscriber;
            _subscriber.Start();
        }

        private void SetupNode(string topicName)
        {
            TopicName = topicName;
            // For example, the topic "x/y/pipe" names the node "pipe".
            EModel.Name = topicName.Split('/').Last();
        }

        public bool IsReceivingData()
        {
            return _subscriber != null && _subscriber.IsReceivingData();
        }

        public void Disconnect()
        {
            if (_subscriber != null)
                _subscriber.Stop();
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (_subscriber != null && _subscriber.IsMatched())
                tni.status_bulps.Add(StatusBulbs.Type.Green, "Subscribed");
            else
                tni.status_bulps.Add(StatusBulbs.Type.Red, "Unsubscribed");
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // Without a subscriber no Start/Stop item is added, so OnContextMenuCommand must not
            // count one either.
            if (_subscriber != null)
                items.Add(_subscriber.IsRunning() ? "Stop" : "Start");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            // The index is returned unchanged, since this class added no menu item.
            if (_subscriber == null)
                return nIndex;

            // After Stop the index is -1, so the Start check below cannot fire for the same click.
            if (_subscriber.IsRunning())
                if (nIndex-- == 0)
                    _subscriber.Stop();

            if (!_subscriber.IsRunning())
                if (nIndex-- == 0)
                    _subscriber.Start();

            return nIndex;
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
            Dispose();
        }

        /// <summary>
        /// Stops the subscriber first, then runs the base clean-up, and disposes the subscriber
        /// last.
        /// </summary>
        public override void Dispose()
        {
            Disconnect();
            base.Dispose();
            if (_subscriber != null)
                _subscriber.Dispose();
        }
    }
}
