/*
 * Maintains a single DDS connection node in the data model tree and hangs each subscriber under a
 * child entity grouped by topic. The static entry points look up an existing DDSConnection in the
 * data model, or build one and attach it under the online manager. SubscribeTo then finds or
 * creates the group entity for a topic and reuses a matching subscriber before asking the
 * controller for a new one. The context menu lets the user pick a publisher to subscribe to, and
 * shows read-only lists of publishers, subscribers and participants, all fetched from the
 * controller.
 */
using EMWCore.Models;
using NaviModel.DDS.Subscribers;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.DDS
{
    public class DDSConnection : ENMSelectable
    {
        /// <summary>
        /// Created once per node in the constructor; it serves every query and subscription, and
        /// Dispose releases it together with the node.
        /// </summary>
        private readonly IDDSConnectionController _ddsConnectionController;
        private readonly IGlobalSingletonWrapper _globalSingletonWrapper;

        /// <summary>
        /// Private, so code outside the class obtains nodes through
        /// CreateDDSConnectionNodeOrGetExisting.
        /// </summary>
        private DDSConnection(IGlobalSingletonWrapper globalSingletonWrapper) : base("DDS Connection")
        {
            _globalSingletonWrapper = globalSingletonWrapper;
            _ddsConnectionController = new DDSConnectionController();
        }

        /// <summary>
        /// The lookup is by type on the data model. A new node is built and attached only when none
        /// is found, so later calls return that same registered node.
        /// </summary>
        public static DDSConnection CreateDDSConnectionNodeOrGetExisting()
        {
            var globalSingletonWrapper = new GlobalSingletonWrapper();
            var ddsConnection = globalSingletonWrapper.GetDataModel().getSelectable<DDSConnection>();
            if (ddsConnection == null)
            {
                var connection = new DDSConnection(globalSingletonWrapper);
                connection.CreateDDSConnectionNodeInTree();
                return connection;
            }
            return ddsConnection;
        }

        /// <summary>
        /// Requests the EOnline manager with true and adds this node as its child, unless a
        /// DDSConnection child with the same model name is already there. SubscribeTo calls this
        /// again before attaching each new subscriber.
        /// </summary>
        private void CreateDDSConnectionNodeInTree()
        {
            EOnline ecom = _globalSingletonWrapper.GetDataModel().GetManager<EOnline>(true);
            var node = ecom.GetChild<DDSConnection>(false);
            if (node != null && node.EModel.Name == EModel.Name)
            {
                return;
            }
            else
            {
                ecom?.AddChild(this);
            }
        }

        /// <summary>
        /// The order of these four items must match the order of the checks in
        /// OnContextMenuCommand.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Connect");
            items.Add("Get List Of Publishers");
            items.Add("Get List Of Subscribers");
            items.Add("Get List Of Participants");
        }

        /// <summary>
        /// The base handles its own items and returns an index relative to the items added here.
        /// Each check post-decrements, so if the base returns 2, the first two checks fail and the
        /// third opens the subscriber list. The result is the index minus four, which is negative
        /// once an item here or in the base was handled.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
                OnConnect();
            if (nIndex-- == 0)
                OnGetListOfPublishers();
            if (nIndex-- == 0)
                OnGetListOfSubscribers();
            if (nIndex-- == 0)
                OnGetListOfParticipants();

            return nIndex;
        }

        private void OnConnect()
        {
            List<EDataWriterInfo> publisherInfos = _ddsConnectionController.GetPublishersForTopic("");
            var data = publisherInfos.Select(x => new List<string> { x.TopicName, x.TopicType, x.Guid.ToString() }).ToList();

            var columnHeaders = new List<string>
            {
                "Topic Name",
                "Topic Type",
                "Guid"
            };

            // Columns are sized to their content only when there are rows.
            var wnd = new Alvetro.Utils.ListSelectWindow(columnHeaders, data, false, "Select Publisher", 0, data.Count > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.None);
            if (wnd.ShowDialog() != DialogResult.OK)
                return;

            // Rows were built in publisherInfos order, so the selected row index picks the
            // matching publisher.
            EDataWriterInfo info = publisherInfos[wnd.selectedIndex];
            CreateSubscriber(info);
        }

        private void CreateSubscriber(EDataWriterInfo info)
        {
            SubscribeTo(info.TopicName, info.TopicType);
        }

        /// <summary>
        /// Subscribers are grouped by the topic name up to its first '/'. For "nav/position", that
        /// is the DDSEntity "nav", and a name without '/' is used whole. An existing child with
        /// equal topic name and type is returned instead of subscribing twice. If the controller
        /// returns null, the method returns null, and a group entity created just before stays in
        /// the tree.
        /// </summary>
        public IRenriNixDDSSubscriber SubscribeTo(string topicName, string typeName)
        {
            DDSEntity topicEntity = null;
            var topicNameFirstPart = topicName.Split('/')[0];
            foreach (var node in m_Children)
            {
                if (node is DDSEntity entity)
                {
                    if (entity.Name == topicNameFirstPart)
                    {
                        topicEntity = entity;
                        break;
                    }
                }
            }

            if (topicEntity == null)
            {
                topicEntity = new DDSEntity(topicNameFirstPart);
                AddChild(topicEntity);
            }

            foreach (var node in topicEntity.m_Children)
            {
                if (node is IRenriNixDDSSubscriber entity)
                {
                    if (topicName == entity.TopicName && typeName == entity.TopicType)
                    {
                        return entity;
                    }
                }
            }

            IRenriNixDDSSubscriber subscriber = _ddsConnectionController.SubscribeTo(topicName, typeName);
            if (subscriber == null)
                return null;

            // The cast throws if the controller's subscriber is not an ENMSelectable.
            ENMSelectable node2 = (ENMSelectable)subscriber;
            // Makes sure the connection node sits under the online manager before the subscriber
            // becomes visible in the tree.
            CreateDDSConnectionNodeInTree();
            topicEntity.AddChild(node2);

            return subscriber;
        }

        /// <summary>
        /// Display only: the dialog result is ignored.
        /// </summary>
        private void OnGetListOfPublishers()
        {
            List<EDataWriterInfo> publisherInfos = _ddsConnectionController.GetPublishersForTopic("");
            var data = publisherInfos.Select(p => new List<string> { p.TopicName, p.TopicType, p.Guid.ToString() }).ToList();

            var columnHeaders = new List<string>
            {
                "Topic Name",
                "Topic Type",
                "Guid"
            };

            var wnd = new Alvetro.Utils.ListSelectWindow(columnHeaders, data, false, "List of available publishers", 0, data.Count > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.None);
            wnd.ShowDialog();
        }

        /// <summary>
        /// Same table as the publisher list, filled from the controller's reader infos.
        /// </summary>
        private void OnGetListOfSubscribers()
        {
            List<EDataReaderInfo> subscriberInfos = _ddsConnectionController.GetAllSubscribers();
            var data = subscriberInfos.Select(p => new List<string> { p.TopicName, p.TopicType, p.Guid.ToString() }).ToList();
            var columnHeaders = new List<string>
            {
                "Topic Name",
                "Topic Type",
                "Guid"
            };

            var wnd = new Alvetro.Utils.ListSelectWindow(columnHeaders, data, false, "List of available subscribers", 0, data.Count > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.None);
            wnd.ShowDialog();
        }

        /// <summary>
        /// Participants have no topic, so only name and Guid columns are shown.
        /// </summary>
        private void OnGetListOfParticipants()
        {
            List<EParticipantInfo> participants = _ddsConnectionController.GetParticipants();
            var data = participants.Select(p => new List<string> { p.Name, p.Guid.ToString() }).ToList();
            var columnHeaders = new List<string>
            {
                "Name",
                "Guid"
            };
            var wnd = new Alvetro.Utils.ListSelectWindow(columnHeaders, data, false, "List of available participants", 0, data.Count > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.None);
            wnd.ShowDialog();
        }

        /// <summary>
        /// Base delete runs first, and Dispose then releases the controller.
        /// </summary>
        public override void OnDelete(object sender, System.EventArgs e)
        {
            base.OnDelete(sender, e);
            Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            _ddsConnectionController.Dispose();
        }

        /// <summary>
        /// Static path used from outside the tree: it ensures the node exists, then subscribes
        /// through it.
        /// </summary>
        public static IRenriNixDDSSubscriber ConnectToSubscriber(string topicName, string typeName)
        {
            DDSConnection ddsNode = CreateDDSConnectionNodeOrGetExisting();
            return ddsNode.SubscribeTo(topicName, typeName);
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.IsSaving();
        }

        /// <summary>
        /// Gets or creates the node, adds it under the project, and refreshes and selects it in the
        /// tree; parameters are not used.
        /// </summary>
        public static void s_onfastddsnode(logWindowParams parameters)
        {
            DDSConnection ddsNode = CreateDDSConnectionNodeOrGetExisting();
            EProject project = GlobalSingleton.DataModel.getSelectable<EProject>();
            project.AddChild(ddsNode);
            project.Refresh(ddsNode);
            project.Select(ddsNode);
        }

        /// <summary>
        /// Each call flips EnableDDS on the online manager.
        /// </summary>
        public static void s_onenabledds(logWindowParams parameters)
        {
            var online = GlobalSingleton.DataModel.GetOnlineManager(true);
            online.EnableDDS = !online.EnableDDS;
        }
    }
}
