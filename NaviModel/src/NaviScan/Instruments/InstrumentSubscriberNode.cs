/*
 * A generic instrument node that owns a thread-handled subscriber. The constructor sets the sensor
 * type, names the node after its topic and starts the subscriber. The tree shows whether the
 * subscriber is matched, and the context menu offers Stop or Start depending on whether it is
 * running. Removing the node disposes it, which stops and then disposes the subscriber.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using NaviModel.DDS.Subscribers;
using static NaviScanCommunication.NaviScanPackages;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.NaviScan.Instruments
{
    /// <summary>
    /// Instrument node bound to a subscriber. The parameterless constructor leaves _subscriber
    /// null.
    /// </summary>
    public abstract class InstrumentSubscriberNode<T> : InstrumentNode, INaviScanDdsSubscriberNode
    {
        private readonly IThreadHandledSubscriber<T> _subscriber;
        protected FrequencyCalculator m_FreqCalc = new FrequencyCalculator();

        public string TopicName { get; private set; }

        protected InstrumentSubscriberNode()
        {
        }

        protected InstrumentSubscriberNode(IThreadHandledSubscriber<T> subscriber, NSSensorType sensorType)
        {
            m_FreqCalc = new FrequencyCalculator();

            // Only the type is set, and the sequence byte stays zero, so the tree shows the number
            // 1.
            type_seq = (int) sensorType << 8;
            // The topic name is read from the subscriber before it is stored and started.
            SetupNode(subscriber.TopicName);
            _subscriber = subscriber;
            _subscriber.Start();
        }

        private void SetupNode (string topicName)
        {
            TopicName = topicName;
            // A topic of a/b/c names the node c, and a topic with no slash is used whole.
            EModel.Name = topicName.Split ('/').Last ();
        }

        public bool IsReceivingData()
        {
            return _subscriber != null && _subscriber.IsReceivingData();
        }

        public void Disconnect()
        {
            if (_subscriber != null) _subscriber.Stop();
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (_subscriber != null && _subscriber.IsMatched())
            {
                tni.status_bulps.Add(StatusBulbs.Type.OK, "Subscribed");
            }
            else
            {
                tni.status_bulps.Add(StatusBulbs.Type.NO, "Unsubscribed");
            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // Adds one item, labelled by the current running state.
            if (_subscriber != null) items.Add(_subscriber.IsRunning() ? "Stop" : "Start");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The index left after the base items is decremented past this class's single item, so
            // subclasses see their own items counted from zero.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (_subscriber == null)
                return nIndex;
            if (_subscriber.IsRunning())
            {
                if (nIndex-- == 0)
                {
                    _subscriber.Stop();
                }
            }

            // Because Stop already moved the index below zero, this test cannot also match in the
            // same command.
            if (!_subscriber.IsRunning())
            {
                if (nIndex-- == 0)
                {
                    _subscriber.Start();
                }
            }
            return nIndex;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            Dispose();
        }

        public override void Dispose()
        {
            // The subscriber is stopped before base disposal and disposed last.
            Disconnect();
            base.Dispose();
            if (_subscriber != null) _subscriber.Dispose();
        }
    }
}
