/*
 * Subscribes a connection node to DDS topics and routes each received sample to it.
 * SubscribeToPublisher gets a subscriber from the controller, keeps it in a shared queue, and
 * wraps it in a project node while hooking a handler that maps the raw sample and forwards it to
 * the node. The sensor kind comes from the last path segment of the topic name. A background
 * thread reports each live-update subscriber's backlog to the live-data handler until Disconnect
 * clears its flag and detaches the handlers. Topic names and types can be saved to a serializer
 * and reloaded from it, which subscribes to each one again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using EMWCore.Models;
using IDL.ALVETRO.NaviScanOutput;
using Newtonsoft.Json;
using System.Collections.Generic;
using Alvetro.Utils.LiveData;
using NaviModel.DDS;
using NaviModel.DDS.Subscribers;
using NaviModel.NaviScan.Instruments;
using NaviScanCommunication;
using NaviScanCommunication.Instruments;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.OnlineConnection.ConnectionHandlers
{
    public class NaviScanDdsConnectionHandler : INaviScanDdsConnectionHandler
    {
        private readonly NMOnlineConnection _naviScanConnectionNode;
        private readonly IDDSConnectionController _ddsConnectionController;
        private readonly INaviScanDDSMapper _ddsMapper;
        private readonly ILiveDataHandler _liveDataHandler;
        private Thread _liveDataThread;

        /// <summary>
        /// Holds every subscriber added so far, including ones that could not be wrapped. It is a
        /// concurrent queue because the live-data thread enumerates it while new subscriptions are
        /// enqueued, and enumeration works on a snapshot.
        /// </summary>
        private readonly ConcurrentQueue<IRenriNixDDSSubscriber> _subscribers;
        /// <summary>
        /// Set when the live-data thread starts and cleared by Disconnect; both the start guard and
        /// the thread's loop read it.
        /// </summary>
        private bool _isUpdatingLiveData;

        public NaviScanDdsConnectionHandler(NMOnlineConnection naviScanConnectionNode, IDDSConnectionController ddsConnectionController, INaviScanDDSMapper naviScanDDSMapper, ILiveDataHandler liveDataHandler)
        {
            _naviScanConnectionNode = naviScanConnectionNode;
            _ddsConnectionController = ddsConnectionController;
            _ddsMapper = naviScanDDSMapper;
            _subscribers = new ConcurrentQueue<IRenriNixDDSSubscriber>();
            _isUpdatingLiveData = false;
            _liveDataHandler = liveDataHandler;
        }

        /// <summary>
        /// Public entry point; LoadSubscribers uses the string overload, so restored subscriptions
        /// follow the same path as live ones.
        /// </summary>
        public INaviScanDdsSubscriberNode SubscribeToPublisher(EDataWriterInfo publisher)
        {
            return SubscribeToPublisher(publisher.TopicName, publisher.TopicType);
        }
        private INaviScanDdsSubscriberNode SubscribeToPublisher(string topicName, string topicType)
        {
            // The controller returns null when it cannot subscribe; the caller then gets null and
            // nothing is stored.
            IRenriNixDDSSubscriber newSubscriber = _ddsConnectionController.SubscribeTo(topicName, topicType);

            if (newSubscriber == null)
                return null;

            // Enqueued before wrapping, so the subscriber is still reported, saved and detached
            // later even if wrapping returns null.
            _subscribers.Enqueue(newSubscriber);

            // Only the first live-update subscriber starts the thread; later ones are picked up
            // because the loop re-enumerates the queue on every pass.
            if (newSubscriber is ILiveUpdateSubscriber)
            {
                InitializeLiveUpdateThreadAndStartProcessing();
            }
            return WrapSubscriberInProjectNode(newSubscriber);
        }

        /// <summary>
        /// Matches the subscriber's sample type, attaches the matching handler to DataAvailable and
        /// returns a node for it. Common instrument samples are split further by sensor kind;
        /// multibeam, lidar and pipe samples are chosen by type alone. An unknown topic suffix
        /// throws NotImplementedException, which is caught here as a warning and gives null; a
        /// subscriber of none of the four sample types also gives null.
        /// </summary>
        private INaviScanDdsSubscriberNode WrapSubscriberInProjectNode(IRenriNixDDSSubscriber subscriber)
        {
            try
            {
                // Resolved first for every sample type, so even a ScanV4 or Pipe subscriber needs
                // a known topic suffix to be wrapped.
                NSSensorType instrumentType = GetSensorTypeFromPublisherTopic(subscriber.TopicName);

                if (subscriber is IThreadHandledSubscriber<CommonInstrumentData_t> commonInstrumentSubscriber)
                {
                    INaviScanDdsSubscriberNode projectNode = null;

                    switch (instrumentType)
                    {
                        case NSSensorType.Position:
                            commonInstrumentSubscriber.DataAvailable += HandlePositionData;
                            projectNode = new PositionSubscriberNode(commonInstrumentSubscriber, instrumentType);
                            break;
                        case NSSensorType.Gyro:
                            commonInstrumentSubscriber.DataAvailable += HandleGyroData;
                            projectNode = new GyroSubscriberNode(commonInstrumentSubscriber, instrumentType);
                            break;
                        case NSSensorType.Motion:
                            commonInstrumentSubscriber.DataAvailable += HandleMotionData;
                            projectNode = new MotionSubscriberNode(commonInstrumentSubscriber, instrumentType);
                            break;
                        case NSSensorType.Bathy:
                            commonInstrumentSubscriber.DataAvailable += HandleBathyData;
                            projectNode = new BathySubscriberNode(commonInstrumentSubscriber, instrumentType);
                            break;
                        // A common instrument subscriber on a ScanV4, ScanLaser or Pipe topic
                        // reaches this case; ArgumentOutOfRangeException is not caught in this
                        // method and goes to the caller.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    return projectNode;
                }

                if (subscriber is IThreadHandledSubscriber<ScanV4_t> multibeamInstrumentSubscriber)
                {
                    multibeamInstrumentSubscriber.DataAvailable += HandleMultiBeamData;
                    return new MultibeamSubscriberNode(multibeamInstrumentSubscriber, instrumentType);
                }

                if (subscriber is IThreadHandledSubscriber<Scan_t> lidarInstrumentSubscriber)
                {
                    lidarInstrumentSubscriber.DataAvailable += HandleLidarData;
                    return new LaserSubscriberNode(lidarInstrumentSubscriber, instrumentType);
                }

                if (subscriber is IThreadHandledSubscriber<Pipe_t> pipeInstrumentSubscriber)
                {
                    pipeInstrumentSubscriber.DataAvailable += HandlePipeTrackerData;
                    return new PipetrackerInstrumentSubscriberNode(pipeInstrumentSubscriber, instrumentType);
                }

            }
            catch (NotImplementedException e)
            {
                AlertAbout.Warning("No implementation for receiving data type", e.Message);
            }
            
            return null;
        }

        /// <summary>
        /// Matches the text after the last '/', case-sensitively. For example,
        /// "NaviScan/Vessel/Gyro" gives Gyro and "NaviScan/Pipe" gives PipeTracker. A name with no
        /// '/' is matched whole.
        /// </summary>
        private NSSensorType GetSensorTypeFromPublisherTopic(string topicName)
        {
            string subscriberType = topicName.Split('/').Last();

            switch (subscriberType)
            {
                case "Gyro":
                    return NSSensorType.Gyro;
                case "Motion":
                    return NSSensorType.Motion;
                case "Bathy":
                    return NSSensorType.Bathy;
                case "Position":
                    return NSSensorType.Position;
                case "ScanV4":
                    return NSSensorType.ScanV4;
                case "ScanLaser":
                    return NSSensorType.ScanLaser;
                case "Pipe":
                    return NSSensorType.PipeTracker;
                default:
                    // Both WrapSubscriberInProjectNode and RemoveEventsFromSubscribers catch this
                    // exception type to skip unknown topics.
                    throw new NotImplementedException("Subscriber for " + subscriberType + " not implemented");
            }
        }

        /// <summary>
        /// The flag makes repeated live-update subscriptions share one thread. Once Disconnect has
        /// cleared it, a new live-update subscription starts a fresh thread.
        /// </summary>
        private void InitializeLiveUpdateThreadAndStartProcessing()
        {
            if (_isUpdatingLiveData)
                return;

            _isUpdatingLiveData = true;
            _liveDataThread = new Thread(UpdateLiveData);
            _liveDataThread.Start();
        }
        //Update livedatahandler until DDSConnection is disposed (_isUpdatingLiveData == false)
        private void UpdateLiveData()
        {
            while (_isUpdatingLiveData)
            {
                foreach (var subscriber in _subscribers)
                {
                    if (subscriber is ILiveUpdateSubscriber liveUpdateSubscriber)
                    {
                        // The label uses the lowercased topic suffix, so a topic ending in
                        // "/ScanV4" is reported as "NaviScan scanv4 queue length".
                        string splittedTopicName = subscriber.TopicName.Split('/').Last().ToLower();
                        // Posts the count of messages the subscriber still has waiting, formatted
                        // as a string.
                        _liveDataHandler.AddData(_naviScanConnectionNode, string.Format("{0}", liveUpdateSubscriber.GetMessagesWaitingForProcessing()), $"NaviScan {splittedTopicName} queue length", "Debug Diagnostics");
                    }
                }
                // Polls four times a second, so after Disconnect the loop can take up to this long
                // to see the cleared flag.
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Each Handle method runs when its subscriber raises DataAvailable. The mapper fills a
        /// model object through its out parameter, and the node's matching FromWorkerThread method
        /// receives it. Disconnect detaches these same method groups, so any pairing changed here
        /// must also change in RemoveEventsFromSubscribers.
        /// </summary>
        private void HandlePositionData(CommonInstrumentData_t message)
        {
            _ddsMapper.MapData(message, out CommonInstrumentData mappedCommonInstrumentData);
            _naviScanConnectionNode.OnInstrumentDataPositionFromWorkerThread(mappedCommonInstrumentData);
        }

        private void HandleGyroData(CommonInstrumentData_t message)
        {
            _ddsMapper.MapData(message, out CommonInstrumentData mappedCommonInstrumentData);
            _naviScanConnectionNode.OnGyroFromWorkerThread(mappedCommonInstrumentData);
        }
        private void HandleMotionData(CommonInstrumentData_t message)
        {
            _ddsMapper.MapData(message, out CommonInstrumentData mappedCommonInstrumentData);
            _naviScanConnectionNode.OnMotionFromWorkerThread(mappedCommonInstrumentData);
        }
        private void HandleBathyData(CommonInstrumentData_t message)
        {
            _ddsMapper.MapData(message, out CommonInstrumentData mappedCommonInstrumentData);
            _naviScanConnectionNode.OnBathyFromWorkerThread(mappedCommonInstrumentData);
        }
        /// <summary>
        /// Multibeam ScanV4 samples go to the node's Scan4 entry, while lidar Scan_t samples below
        /// go to its Scan3 entry.
        /// </summary>
        private void HandleMultiBeamData(ScanV4_t message)
        {
            _ddsMapper.MapData(message, out InstrumentDataScanV4 mappedScanV4Data);
            _naviScanConnectionNode.OnScan4FromWorkerThread(mappedScanV4Data);
        }
        private void HandleLidarData(Scan_t lidarMessage)
        {
            _ddsMapper.MapData(lidarMessage, out InstrumentDataScanV3 mappedScanData);
            _naviScanConnectionNode.OnScan3FromWorkerThread(mappedScanData);
        }

        private void HandlePipeTrackerData(Pipe_t message)
        {
            _ddsMapper.MapData(message, out PipeInstrumentData mappedPipeData);
            _naviScanConnectionNode.OnPipetrackerFromWorkerThread(mappedPipeData);
        }

        /// <summary>
        /// Mirrors the attachment in WrapSubscriberInProjectNode by sample type and sensor kind.
        /// Removing a delegate that was never attached leaves a C# event unchanged, so subscribers
        /// whose wrapping failed pass through without effect. Subscribers stay in the queue
        /// afterwards.
        /// </summary>
        private void RemoveEventsFromSubscribers()
        {
            foreach (IRenriNixDDSSubscriber subscriber in _subscribers)
            {
                if (subscriber is IThreadHandledSubscriber<CommonInstrumentData_t> commonInstrumentSubscriber)
                {
                    try
                    {
                        switch (GetSensorTypeFromPublisherTopic(commonInstrumentSubscriber.TopicName))
                        {
                            case NSSensorType.Position:
                                commonInstrumentSubscriber.DataAvailable -= HandlePositionData;
                                break;
                            case NSSensorType.Gyro:
                                commonInstrumentSubscriber.DataAvailable -= HandleGyroData;
                                break;
                            case NSSensorType.Motion:
                                commonInstrumentSubscriber.DataAvailable -= HandleMotionData;
                                break;
                            case NSSensorType.Bathy:
                                commonInstrumentSubscriber.DataAvailable -= HandleBathyData;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (NotImplementedException)
                    {
                        // An unknown topic suffix got no handler when it was wrapped.
                    }
                }

                if (subscriber is IThreadHandledSubscriber<ScanV4_t> multibeamInstrumentSubscriber)
                {
                    multibeamInstrumentSubscriber.DataAvailable -= HandleMultiBeamData;
                }

                if (subscriber is IThreadHandledSubscriber<Scan_t> lidarInstrumentSubscriber)
                {
                    lidarInstrumentSubscriber.DataAvailable -= HandleLidarData;
                }

                if (subscriber is IThreadHandledSubscriber<Pipe_t> pipeInstrumentSubscriber)
                {
                    pipeInstrumentSubscriber.DataAvailable -= HandlePipeTrackerData;
                }
            }
        }

        /// <summary>
        /// Clears the flag to stop the live-data loop without waiting for the thread to end, then
        /// detaches the handlers so samples stop reaching the node.
        /// </summary>
        public void Disconnect()
        {
            _isUpdatingLiveData = false;
            _liveDataThread = null;
            _liveDataThread = null;
            RemoveEventsFromSubscribers();
        }

        /// <summary>
        /// Writes the topic name and type of every queued subscriber, including any that could not
        /// be wrapped, as a JSON list of value tuples under "NaviScanSubscriberInfo". Newtonsoft
        /// writes each tuple with Item1 and Item2 fields, the form LoadSubscribers reads back.
        /// Returns false without writing when the serializer is not saving; otherwise returns the
        /// serializer's result.
        /// </summary>
        public bool SaveSubscribers(IESerializer serializer)
        {
            if (!serializer.IsSaving())
                return false;

            string subscribers = JsonConvert.SerializeObject(_subscribers.Select(subscriber => (subscriber.TopicName, subscriber.TopicType)).ToList());

            return serializer.SerializeString(ref subscribers, "NaviScanSubscriberInfo", subscribers);
        }

        /// <summary>
        /// Returns null when the serializer is not loading. Otherwise it subscribes again to each
        /// saved entry through the live path, so a restored live-update subscriber also starts the
        /// diagnostics thread. Entries that the controller or the wrapper reject are left out of
        /// the returned list.
        /// </summary>
        public List<INaviScanDdsSubscriberNode> LoadSubscribers(IESerializer serializer)
        {
            if (!serializer.IsLoading())
                return null;

            string subscribers = string.Empty;
            // The stored JSON comes back through the ref argument.
            serializer.SerializeString(ref subscribers, "NaviScanSubscriberInfo", subscribers);

            List<INaviScanDdsSubscriberNode> subscribedPublishers = new List<INaviScanDdsSubscriberNode>();
            foreach (var (topicName, topicType) in JsonConvert.DeserializeObject<List<(string, string)>>(subscribers))
            {
                var publisher = SubscribeToPublisher(topicName, topicType) as INaviScanDdsSubscriberNode;

                if (publisher != null)
                {
                    subscribedPublishers.Add(publisher);
                }
            }

            return subscribedPublishers;
        }
    }
}
