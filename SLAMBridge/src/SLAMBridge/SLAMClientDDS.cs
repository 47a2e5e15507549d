/*
 * Bridges a VSLAM process over DDS. The constructor takes the shared participant, builds one
 * provider per data stream, subscribes to topics scoped by machine name whose samples are queued
 * into those providers, and creates a writer for run-state commands. Every reader and the writer
 * report match changes into a shared per-topic counter dictionary. IsConnected compares how many
 * topics currently have a match against the number of subscriber and publisher fields found by
 * reflection. The keyframe image reader is created on the first SubscribeImageReceived call and
 * disposed when the last handler leaves, while Dispose tears down the readers, then the writer,
 * then the providers, once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

using IDL.ALVETRO.VSLAM;
using IDL.ALVETRO.Sensor.Camera;
using Alvetro.Utils;

using DDS;

using EMWCore.Interfaces;
using EDDS;

namespace SLAMBridge
{
    /// <summary>
    /// Owns every reader, the writer and the providers it exposes; callers see incoming data only
    /// through the provider properties and the image callback.
    /// </summary>
    public class SLAMClientDDS : ISLAMClient, IDisposable
    {
        /// <summary>
        /// Bracketed prefix on every log line from this class; GetYMLPublisherName also returns it.
        /// </summary>
        private const string LogHeader = "DDS";

        /// <summary>
        /// Uses its own keep-all QoS capped at ten samples instead of the reader settings shared by
        /// the other topics; see CreateLoopUpdateSubscriber.
        /// </summary>
        private IDDSSubscriber<LoopUpdate> loopUpdateSubscriber;
        private IDDSSubscriber<MapUpdate> mapUpdateSubscriber;
        /// <summary>
        /// Stays null until the first image handler subscribes; it is then created and disposed by
        /// the reference count in imageSubscriberCount.
        /// </summary>
        private IDDSSubscriber<EncodedImage> imageSubscriber;
        private IDDSSubscriber<LiveData> liveDataSubscriber;
        /// <summary>
        /// Distance and velocity reuse the LiveData type on separate topics, and each feeds its own
        /// LiveDataProvider rather than liveDataProvider.
        /// </summary>
        private IDDSSubscriber<LiveData> distanceSubscriber;
        private IDDSSubscriber<LiveData> velocitySubscriber;

        private IDDSSubscriber<LiveMap> liveMapSubscriber;
        private IDDSSubscriber<GeoTransform> geoTransformSubscriber;
        /// <summary>
        /// The only writer; it carries the run-state commands sent by Pause, Record and Stop.
        /// </summary>
        private IDDSPublisher<Status> statusPublisher;

        /// <summary>
        /// Providers are the queues the DDS callbacks push into. They are created before any reader
        /// starts listening and are stopped last in Dispose.
        /// </summary>
        private MapUpdateProvider mapUpdateProvider;
        private LiveDataProvider liveDataProvider;
        private LiveDataProvider distanceProvider;
        private LiveDataProvider velocityProvider;
        private LiveMapProvider liveMapProvider;
        private LoopMapProvider loopMapProvider;
        private GeoTransformProvider geoTransformProvider;

        /// <summary>
        /// Full topic names are kept so the match and QoS callbacks can log them and use them as
        /// keys in matchedTopics.
        /// </summary>
        private string loopUpdateSubscriberTopicName;
        private string mapUpdateSubscriberTopicName;
        private string liveDataSubscriberTopicName;
        private string distanceSubscriberTopicName;
        private string velocitySubscriberTopicName;
        private string liveMapSubscriberTopicName;
        private string geoTransformSubscriberTopicName;
        private string imageSubscriberTopicName;
        private string statusPublisherTopicName;

        /// <summary>
        /// Maps a topic name to its current number of matched remote endpoints. A key is present
        /// only while that sum is above zero, so Count is the number of topics that currently have
        /// at least one match.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> matchedTopics = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Set at the end of Dispose so that a second call returns early.
        /// </summary>
        private bool isDisposed = false;
        /// <summary>
        /// Number of IDDSSubscriber and IDDSPublisher fields declared in this class, counted once
        /// by reflection. With the fields as declared, that is 9: eight readers and one writer.
        /// </summary>
        private int expectedTopicMatchCount;
        /// <summary>
        /// Number of handlers registered through SubscribeImageReceived; the image reader exists
        /// only while this is above zero.
        /// </summary>
        private int imageSubscriberCount;
        
        /// <summary>
        /// Has no invocation list until SubscribeImageReceived adds a handler; each keyframe sample
        /// is raised here as a byte array.
        /// </summary>
        private event Action<byte[]> OnImageReceived;

        /// <summary>
        /// Order matters: the providers must exist before the readers start listening, because the
        /// first DataAvailable callback enqueues straight into them.
        /// </summary>
        public SLAMClientDDS()
        {
            IDDSNode ddsNode = CreateNode();
            // Every topic name is prefixed with this host's name, so the readers only match
            // writers that use the same prefix.
            string localPcName = Environment.MachineName;
            CreateHandlers();
            CreateSubscribers(ddsNode, localPcName);
            CreatePublishers(ddsNode, localPcName);
            // Reflection inspects field types, not values, so the count includes the image reader
            // even though it is not created here.
            ComputeExpectedMatchCount();
        }

        private IDDSNode CreateNode()
        {
            // Returns the process-wide participant; nothing in this class disposes it.
            return DDSParticipantSingleton.Instance;
        }

        private void CreateHandlers()
        {
            mapUpdateProvider = new MapUpdateProvider();
            liveDataProvider = new LiveDataProvider();
            distanceProvider = new LiveDataProvider();
            velocityProvider = new LiveDataProvider();
            liveMapProvider = new LiveMapProvider();
            loopMapProvider = new LoopMapProvider();
            geoTransformProvider = new GeoTransformProvider();
        }

        /// <summary>
        /// Builds seven of the eight readers; the image reader is created later, on demand.
        /// </summary>
        private void CreateSubscribers(IDDSNode node, string pcName)
        {
            // One QoS object is shared by every reader created here except loop update, which
            // builds its own.
            EMWCore.Models.EQosSettings qosSettings = EMW.DDS.DataReaderQosDefault();
            qosSettings.ResourceLimits.AllocatedSamples = 1; // Needed for point cloud to speedup matching
            qosSettings.DataRepresentation.Kind = EMWCore.Enums.EDataRepresentationKind.XCDR; // Do this to match ALVETRO.SLAM.dll - normally defaults to XCDR2

            // Example: on a host named PC1 this gives PC1/VSLAM/LoopUpdate.
            loopUpdateSubscriberTopicName = GetSharedTopicName(pcName) + "LoopUpdate";
            mapUpdateSubscriberTopicName = GetSharedTopicName(pcName) + "MapUpdate";
            liveDataSubscriberTopicName = GetSharedTopicName(pcName) + "LiveData";
            distanceSubscriberTopicName = GetSharedTopicName(pcName) + "Distance";
            velocitySubscriberTopicName = GetSharedTopicName(pcName) + "Velocity";
            liveMapSubscriberTopicName = GetSharedTopicName(pcName) + "LiveMap";
            geoTransformSubscriberTopicName = GetSharedTopicName(pcName) + "InitGeoTransform";

            // Loop update is passed no qosSettings because it configures its own.
            loopUpdateSubscriber = CreateLoopUpdateSubscriber(node, loopUpdateSubscriberTopicName);
            mapUpdateSubscriber = CreateMapUpdateSubscriber(node, qosSettings, mapUpdateSubscriberTopicName);
            liveDataSubscriber = CreateLiveDataSubscriber(node, qosSettings, liveDataSubscriberTopicName);
            distanceSubscriber = CreateDistanceSubscriber(node, qosSettings, distanceSubscriberTopicName);
            velocitySubscriber = CreateVelocitySubscriber(node, qosSettings, velocitySubscriberTopicName);
            liveMapSubscriber = CreateLiveMapSubscriber(node, qosSettings, liveMapSubscriberTopicName);
            geoTransformSubscriber = CreateGeoTransformSubscriber(node, qosSettings, geoTransformSubscriberTopicName);
        }

        /// <summary>
        /// Returns the prefix shared by all topics: the host name followed by /VSLAM/. Callers
        /// append the topic suffix.
        /// </summary>
        private string GetSharedTopicName(string pcName)
        {
            return pcName + "/VSLAM/"; // Values from ALVETRO.SLAM
        }

        /// <summary>
        /// Attaches all three callbacks before StartListening so that no early sample or match
        /// event arrives with no handler wired.
        /// </summary>
        private IDDSSubscriber<MapUpdate> CreateMapUpdateSubscriber(IDDSNode node, EMWCore.Models.EQosSettings qosSettings, string topicName)
        {
            IDDSSubscriber<MapUpdate> subscriber = node.CreateSubscriber<MapUpdate>(topicName, qosSettings);
            subscriber.DataAvailable += MapUpdateSubscriber_DataAvailable;
            subscriber.SubscriptionMatched += MapUpdateSubscriber_SubscriptionMatched;
            subscriber.RequestedIncompatibleQos += MapUpdateSubscriber_RequestedIncompatibleQos;
            subscriber.StartListening();
            return subscriber;
        }

        /// <summary>
        /// Only queues the sample, so the DDS callback returns at once; consumers read it from the
        /// provider.
        /// </summary>
        private void MapUpdateSubscriber_DataAvailable(MapUpdate mapUpdate)
        {
            mapUpdateProvider.Enqueue(mapUpdate);
        }

        /// <summary>
        /// Tracks this topic's live match count in matchedTopics. A topic seen for the first time
        /// is stored as 1, and later events add CurrentCountChange; the key is removed once the sum
        /// reaches zero or below. Example: +1 stores 1, another +1 gives 2, -1 gives 1, and a
        /// further -1 gives 0 and removes the key, which lowers matchedTopics.Count and can turn
        /// IsConnected false.
        /// </summary>
        private void MapUpdateSubscriber_SubscriptionMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + mapUpdateSubscriberTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + mapUpdateSubscriberTopicName + ".");
            }

            if (matchedTopics.ContainsKey(mapUpdateSubscriberTopicName))
            {
                int currentCountChange = matchedTopics[mapUpdateSubscriberTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(mapUpdateSubscriberTopicName, out int value);
                }
                else
                {
                    matchedTopics[mapUpdateSubscriberTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(mapUpdateSubscriberTopicName, 1);
            }

            // Logged after the dictionary update, so the printed current-match total already
            // includes this event.
            LogGenericMatchedText(mapUpdateSubscriberTopicName, status);
        }

        /// <summary>
        /// Raised when this reader's QoS cannot match an offered writer QoS; the event is only
        /// logged, and under DDS rules that pair stays unmatched.
        /// </summary>
        private void MapUpdateSubscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(mapUpdateSubscriberTopicName, status);
        }

        /// <summary>
        /// Same wiring as the map update reader, but distance samples arrive as LiveData and go to
        /// distanceProvider.
        /// </summary>
        private IDDSSubscriber<LiveData> CreateDistanceSubscriber(IDDSNode node, EMWCore.Models.EQosSettings qosSettings, string topicName)
        {
            IDDSSubscriber<LiveData> subscriber = node.CreateSubscriber<LiveData>(topicName, qosSettings);
            subscriber.DataAvailable += DistanceSubscriber_DataAvailable;
            subscriber.SubscriptionMatched += DistanceSubscriber_SubscriptionMatched;
            subscriber.RequestedIncompatibleQos += DistanceSubscriber_RequestedIncompatibleQos;
            subscriber.StartListening();
            return subscriber;
        }

        private void DistanceSubscriber_DataAvailable(LiveData liveData)
        {
            distanceProvider.Enqueue(liveData);
        }

        /// <summary>
        /// Same counting rule as MapUpdateSubscriber_SubscriptionMatched, keyed by the distance
        /// topic.
        /// </summary>
        private void DistanceSubscriber_SubscriptionMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + distanceSubscriberTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + distanceSubscriberTopicName + ".");
            }

            if (matchedTopics.ContainsKey(distanceSubscriberTopicName))
            {
                int currentCountChange = matchedTopics[distanceSubscriberTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(distanceSubscriberTopicName, out int value);
                }
                else
                {
                    matchedTopics[distanceSubscriberTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(distanceSubscriberTopicName, 1);
            }

            LogGenericMatchedText(distanceSubscriberTopicName, status);
        }

        private void DistanceSubscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(distanceSubscriberTopicName, status);
        }

        /// <summary>
        /// Velocity samples also arrive as LiveData and are kept apart from distance and live data
        /// by their own topic and provider.
        /// </summary>
        private IDDSSubscriber<LiveData> CreateVelocitySubscriber(IDDSNode node, EMWCore.Models.EQosSettings qosSettings, string topicName)
        {
            IDDSSubscriber<LiveData> subscriber = node.CreateSubscriber<LiveData>(topicName, qosSettings);
            subscriber.DataAvailable += VelocitySubscriber_DataAvailable;
            subscriber.SubscriptionMatched += VelocitySubscriber_SubscriptionMatched;
            subscriber.RequestedIncompatibleQos += VelocitySubscriber_RequestedIncompatibleQos;
            subscriber.StartListening();
            return subscriber;
        }

        private void VelocitySubscriber_DataAvailable(LiveData liveData)
        {
            velocityProvider.Enqueue(liveData);
        }

        /// <summary>
        /// Same counting rule as MapUpdateSubscriber_SubscriptionMatched, keyed by the velocity
        /// topic.
        /// </summary>
        private void VelocitySubscriber_SubscriptionMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + velocitySubscriberTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + velocitySubscriberTopicName + ".");
            }

            if (matchedTopics.ContainsKey(velocitySubscriberTopicName))
            {
                int currentCountChange = matchedTopics[velocitySubscriberTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(velocitySubscriberTopicName, out int value);
                }
                else
                {
                    matchedTopics[velocitySubscriberTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(velocitySubscriberTopicName, 1);
            }

            LogGenericMatchedText(velocitySubscriberTopicName, status);
        }

        private void VelocitySubscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(velocitySubscriberTopicName, status);
        }

        /// <summary>
        /// Reader for the general LiveData topic; it feeds liveDataProvider.
        /// </summary>
        private IDDSSubscriber<LiveData> CreateLiveDataSubscriber(IDDSNode node, EMWCore.Models.EQosSettings qosSettings, string topicName)
        {
            IDDSSubscriber<LiveData> subscriber = node.CreateSubscriber<LiveData>(topicName, qosSettings);
            subscriber.DataAvailable += LiveDataSubscriber_DataAvailable;
            subscriber.SubscriptionMatched += LiveDataSubscriber_SubscriptionMatched;
            subscriber.RequestedIncompatibleQos += LiveDataSubscriber_RequestedIncompatibleQos;
            subscriber.StartListening();
            return subscriber;
        }

        private void LiveDataSubscriber_DataAvailable(LiveData liveData)
        {
            liveDataProvider.Enqueue(liveData);
        }

        /// <summary>
        /// Same counting rule as MapUpdateSubscriber_SubscriptionMatched, keyed by the live data
        /// topic.
        /// </summary>
        private void LiveDataSubscriber_SubscriptionMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + liveDataSubscriberTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + liveDataSubscriberTopicName + ".");
            }

            if (matchedTopics.ContainsKey(liveDataSubscriberTopicName))
            {
                int currentCountChange = matchedTopics[liveDataSubscriberTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(liveDataSubscriberTopicName, out int value);
                }
                else
                {
                    matchedTopics[liveDataSubscriberTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(liveDataSubscriberTopicName, 1);
            }

            LogGenericMatchedText(liveDataSubscriberTopicName, status);
        }

        private void LiveDataSubscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(liveDataSubscriberTopicName, status);
        }

        /// <summary>
        /// Subscribes to the InitGeoTransform topic with the shared reader QoS.
        /// </summary>
        private IDDSSubscriber<GeoTransform> CreateGeoTransformSubscriber(IDDSNode node, EMWCore.Models.EQosSettings qosSettings, string topicName)
        {
            var subscriber = node.CreateSubscriber<GeoTransform>(topicName, qosSettings);
            subscriber.DataAvailable += GeoTransformSubsciber_DataAvailable;
            subscriber.SubscriptionMatched += GeoTransformSubscriber_SubscriptionMatched;
            subscriber.RequestedIncompatibleQos += GeoTransformSubscriber_RequestedIncompatibleQos;
            subscriber.StartListening();
            return subscriber;
        }

        /// <summary>
        /// Live map reader with the shared QoS, whose single allocated sample the existing comment
        /// ties to point cloud matching speed.
        /// </summary>
        private IDDSSubscriber<LiveMap> CreateLiveMapSubscriber(IDDSNode node, EMWCore.Models.EQosSettings qosSettings, string topicName)
        {
            IDDSSubscriber<LiveMap> subscriber = node.CreateSubscriber<LiveMap>(topicName, qosSettings);
            subscriber.DataAvailable += LiveMapSubscriber_DataAvailable;
            subscriber.SubscriptionMatched += LiveMapSubscriber_SubscriptionMatched;
            subscriber.RequestedIncompatibleQos += LiveMapSubscriber_RequestedIncompatibleQos;
            subscriber.StartListening();
            return subscriber;
        }

        /// <summary>
        /// Queues each geo transform for consumers of geoTransformProvider.
        /// </summary>
        private void GeoTransformSubsciber_DataAvailable(GeoTransform geoTransform)
        {
            geoTransformProvider.Enqueue(geoTransform);
        }

        /// <summary>
        /// Queues each live map for consumers of liveMapProvider.
        /// </summary>
        private void LiveMapSubscriber_DataAvailable(LiveMap liveMap)
        {
            liveMapProvider.Enqueue(liveMap);
        }

        /// <summary>
        /// Same counting rule as MapUpdateSubscriber_SubscriptionMatched, keyed by the geo
        /// transform topic.
        /// </summary>
        private void GeoTransformSubscriber_SubscriptionMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + geoTransformSubscriberTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + geoTransformSubscriberTopicName + ".");
            }

            if (matchedTopics.ContainsKey(geoTransformSubscriberTopicName))
            {
                int currentCountChange = matchedTopics[geoTransformSubscriberTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(geoTransformSubscriberTopicName, out int value);
                }
                else
                {
                    matchedTopics[geoTransformSubscriberTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(geoTransformSubscriberTopicName, 1);
            }

            LogGenericMatchedText(geoTransformSubscriberTopicName, status);
        }

        /// <summary>
        /// Same counting rule as MapUpdateSubscriber_SubscriptionMatched, keyed by the live map
        /// topic.
        /// </summary>
        private void LiveMapSubscriber_SubscriptionMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + liveMapSubscriberTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + liveMapSubscriberTopicName + ".");
            }

            if (matchedTopics.ContainsKey(liveMapSubscriberTopicName))
            {
                int currentCountChange = matchedTopics[liveMapSubscriberTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(liveMapSubscriberTopicName, out int value);
                }
                else
                {
                    matchedTopics[liveMapSubscriberTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(liveMapSubscriberTopicName, 1);
            }

            LogGenericMatchedText(liveMapSubscriberTopicName, status);
        }

        private void GeoTransformSubscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(geoTransformSubscriberTopicName, status);
        }

        private void LiveMapSubscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(liveMapSubscriberTopicName, status);
        }

        /// <summary>
        /// Unlike the other readers, this one keeps every sample, up to ten held at once for a
        /// single instance. Under DDS keep-all rules, once ten unread samples are held, new ones
        /// are rejected rather than overwriting old ones, and SampleRejected reports this.
        /// </summary>
        private IDDSSubscriber<LoopUpdate> CreateLoopUpdateSubscriber(IDDSNode node, string topicName)
        {
            EMWCore.Models.EQosSettings dataReaderQos = EMW.DDS.DataReaderQosDefault();
            dataReaderQos.ResourceLimits.AllocatedSamples = 10;
            dataReaderQos.ResourceLimits.MaxSamples = 10;
            dataReaderQos.ResourceLimits.MaxSamplesPerInstance = 10;
            dataReaderQos.ResourceLimits.MaxInstances = 1;
            dataReaderQos.DataRepresentation.Kind = EMWCore.Enums.EDataRepresentationKind.XCDR; // Do this to match ALVETRO.SLAM.dll - normally defaults to XCDR2
            // Volatile durability: samples written before this reader matched are not delivered to
            // it.
            dataReaderQos.Durability.Kind = EMWCore.Enums.EDurabilityKind.Volatile;
            dataReaderQos.History.Kind = EMWCore.Enums.EHistoryKind.KeepAll;

            IDDSSubscriber<LoopUpdate> subscriber = node.CreateSubscriber<LoopUpdate>(topicName, dataReaderQos);
            subscriber.DataAvailable += LoopUpdateSubscriber_DataAvailable;
            subscriber.SubscriptionMatched += LoopUpdateSubscriber_SubscriptionMatched;
            subscriber.RequestedIncompatibleQos += LoopUpdateSubscriber_RequestedIncompatibleQos;
            // Loss and rejection callbacks are wired only for this topic.
            subscriber.SampleLost += LoopUpdateSubscriber_SampleLost;
            subscriber.SampleRejected += LoopUpdateSubscriber_SampleRejected;
            subscriber.StartListening();
            return subscriber;
        }

        /// <summary>
        /// Logs the change since the last report, the running total and the last reason given by
        /// DDS; the rejected sample itself is not recovered.
        /// </summary>
        private void LoopUpdateSubscriber_SampleRejected(IDDSSampleRejectedStatus status)
        {
            ECrashLog.sLogMessage(string.Format("[{0}] Sample rejected for topic: {1}. Rejected samples change: {2}. Rejected total: {3}. Reason: {4}",
                LogHeader, loopUpdateSubscriberTopicName, status.TotalCountChange, status.TotalCount, status.LastReason));
        }

        /// <summary>
        /// Logs how many loop updates DDS reports as lost since the previous report, and in total.
        /// </summary>
        private void LoopUpdateSubscriber_SampleLost(IDDSSampleLostStatus status)
        {
            ECrashLog.sLogMessage(string.Format("[{0}] Sample lost for topic: {1}. Lost samples change: {2}. Lost total: {3}",
                LogHeader, loopUpdateSubscriberTopicName, status.TotalCountChange, status.TotalCount));
        }

        /// <summary>
        /// Queues each loop update for consumers of loopMapProvider.
        /// </summary>
        private void LoopUpdateSubscriber_DataAvailable(LoopUpdate loopUpdate)
        {
            loopMapProvider.Enqueue(loopUpdate);
        }

        private void LoopUpdateSubscriber_SubscriptionMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + loopUpdateSubscriberTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + loopUpdateSubscriberTopicName + ".");
            }

            if (matchedTopics.ContainsKey(loopUpdateSubscriberTopicName))
            {
                int currentCountChange = matchedTopics[loopUpdateSubscriberTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(loopUpdateSubscriberTopicName, out int value);
                }
                else
                {
                    matchedTopics[loopUpdateSubscriberTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(loopUpdateSubscriberTopicName, 1);
            }

            LogGenericMatchedText(loopUpdateSubscriberTopicName, status);
        }

        private void LoopUpdateSubscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(loopUpdateSubscriberTopicName, status);
        }

        /// <summary>
        /// Also sets imageSubscriberTopicName to the same Keyframe name that
        /// InitializeImageSubscriber sets, so the match logs name the topic; the reader subscribes
        /// to the topicName argument.
        /// </summary>
        private IDDSSubscriber<EncodedImage> CreateImageSubscriber(IDDSNode node, EMWCore.Models.EQosSettings qosSettings, string topicName)
        {
            string pcName = Environment.MachineName;
            imageSubscriberTopicName = GetSharedTopicName(pcName) + "Keyframe";

            IDDSSubscriber<EncodedImage> subscriber = node.CreateSubscriber<EncodedImage>(topicName, qosSettings);
            subscriber.DataAvailable += ImageSubscriber_DataAvailable;
            subscriber.SubscriptionMatched += ImageSubscriber_SubscriptionMatched;
            subscriber.RequestedIncompatibleQos += ImageSubscriber_RequestedIncompatibleQos;
            subscriber.StartListening();
            return subscriber;
        }

        private void ImageSubscriber_DataAvailable(EncodedImage dataBytes)
        {
            // Converts the payload with ToArrayCopy and passes it to every handler. When no
            // handler is attached, the null-conditional call also skips the conversion, because
            // its arguments are not evaluated.
            OnImageReceived?.Invoke(dataBytes.data().ToArrayCopy());
        }

        /// <summary>
        /// Same counting rule as MapUpdateSubscriber_SubscriptionMatched, keyed by the keyframe
        /// topic.
        /// </summary>
        private void ImageSubscriber_SubscriptionMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + imageSubscriberTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + imageSubscriberTopicName + ".");
            }

            if (matchedTopics.ContainsKey(imageSubscriberTopicName))
            {
                int currentCountChange = matchedTopics[imageSubscriberTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(imageSubscriberTopicName, out int value);
                }
                else
                {
                    matchedTopics[imageSubscriberTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(imageSubscriberTopicName, 1);
            }

            LogGenericMatchedText(imageSubscriberTopicName, status);
        }

        private void ImageSubscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(imageSubscriberTopicName, status);
        }

        /// <summary>
        /// Writer QoS is reliable and transient-local, so under standard DDS semantics a reader
        /// that matches later still receives recently published states; XCDR matches the
        /// representation set on the readers.
        /// </summary>
        private void CreatePublishers(IDDSNode node, string pcName)
        {
            EMWCore.Models.EQosSettings qos = EMW.DDS.DataReaderQosDefault();
            qos.Durability.Kind = EMWCore.Enums.EDurabilityKind.TransientLocal;
            qos.Reliability.Kind = EMWCore.Enums.EReliabilityKind.Reliable;
            qos.DataRepresentation.Kind = EMWCore.Enums.EDataRepresentationKind.XCDR;

            statusPublisherTopicName = GetSharedTopicName(pcName) + "Status";
            statusPublisher = CreateStatusPublisher(node, qos, statusPublisherTopicName);
        }

        /// <summary>
        /// Unlike the readers, nothing is started here; the writer is used directly by the Publish
        /// calls.
        /// </summary>
        private IDDSPublisher<Status> CreateStatusPublisher(IDDSNode node, EMWCore.Models.EQosSettings qos, string topicName)
        {
            var publisher = node.CreatePublisher<Status>(topicName, qos);
            publisher.PublicationMatched += StatusPublisher_PublicationMatched;
            publisher.OfferedIncompatibleQos += StatusPublisher_OfferedIncompatibleQos1;
            return publisher;
        }

        /// <summary>
        /// Writer matches are counted in the same dictionary as reader matches, so the state writer
        /// also needs a matched reader before IsConnected can be true.
        /// </summary>
        private void StatusPublisher_PublicationMatched(IDDSMatchedStatus status)
        {
            if (status.CurrentCountChange > 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Match: Subscriber: " + statusPublisherTopicName + " successfully matched with a publisher.");
            }
            else if (status.CurrentCountChange < 0)
            {
                ECrashLog.sLogMessage("[" + LogHeader + "] Unmatch: A publisher unmatched with subscriber: " + statusPublisherTopicName + ".");
            }

            if (matchedTopics.ContainsKey(statusPublisherTopicName))
            {
                int currentCountChange = matchedTopics[statusPublisherTopicName];
                currentCountChange += status.CurrentCountChange;
                if (currentCountChange <= 0)
                {
                    matchedTopics.TryRemove(statusPublisherTopicName, out int value);
                }
                else
                {
                    matchedTopics[statusPublisherTopicName] = currentCountChange;
                }
            }
            else
            {
                matchedTopics.TryAdd(statusPublisherTopicName, 1);
            }

            LogGenericMatchedText(statusPublisherTopicName, status);
        }

        /// <summary>
        /// Raised when a reader requests QoS this writer does not offer; the event is only logged.
        /// </summary>
        private void StatusPublisher_OfferedIncompatibleQos1(IDDSIncompatibleQosStatus status)
        {
            LogIncompatibleQos(statusPublisherTopicName, status);
        }

        /// <summary>
        /// Also covers the image reader; if it was never created, its null-conditional calls do
        /// nothing.
        /// </summary>
        private void DisposeSubscribers()
        {
            DisposeLoopUpdateSubscriber();
            DisposeMapUpdateSubscriber();
            DisposeLiveDataSubscriber();
            DisposeDistanceSubscriber();
            DisposeVelocitySubscriber();
            DisposeLiveMapSubscriber();
            DisposeImageSubscriber();
            DisposeGeoTransformSubscriber();
        }

        private void DisposeLoopUpdateSubscriber()
        {
            // StopListening comes before Dispose so that callbacks stop before the reader is
            // released.
            loopUpdateSubscriber?.StopListening();
            loopUpdateSubscriber?.Dispose();
        }

        private void DisposeMapUpdateSubscriber()
        {
            mapUpdateSubscriber?.StopListening();
            mapUpdateSubscriber?.Dispose();
        }

        private void DisposeLiveDataSubscriber()
        {
            liveDataSubscriber?.StopListening();
            liveDataSubscriber?.Dispose();
        }

        private void DisposeDistanceSubscriber()
        {
            distanceSubscriber?.StopListening();
            distanceSubscriber?.Dispose();
        }

        private void DisposeVelocitySubscriber()
        {
            velocitySubscriber?.StopListening();
            velocitySubscriber?.Dispose();
        }

        private void DisposeLiveMapSubscriber()
        {
            liveMapSubscriber?.StopListening();
            liveMapSubscriber?.Dispose();
        }

        private void DisposeImageSubscriber()
        {
            imageSubscriber?.StopListening();
            imageSubscriber?.Dispose();
        }

        private void DisposeGeoTransformSubscriber()
        {
            geoTransformSubscriber?.StopListening();
            geoTransformSubscriber?.Dispose();
        }

        private void DisposePublishers()
        {
            // Nothing was started on the writer, so it is only disposed.
            statusPublisher?.Dispose();
        }

        /// <summary>
        /// Runs after the readers are stopped, so that no callback enqueues into a provider that
        /// has already stopped.
        /// </summary>
        private void DisposeUpdateHandlers()
        {
            mapUpdateProvider?.Stop();
            liveDataProvider?.Stop();
            distanceProvider?.Stop();
            velocityProvider?.Stop();
            liveMapProvider?.Stop();
            loopMapProvider?.Stop();
            geoTransformProvider?.Stop();
        }

        /// <summary>
        /// Scans the non-public instance fields of the runtime type and adds to the existing total,
        /// so it must run only once, as the constructor does.
        /// </summary>
        private void ComputeExpectedMatchCount()
        {
            FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (FieldInfo field in fields)
            {
                if (FieldIsSubOrPub(field))
                {
                    expectedTopicMatchCount++;
                }
            }
        }

        private bool FieldIsSubOrPub(FieldInfo fieldInfo)
        {
            // For a constructed generic, Type.Name is the bare name plus a backtick and the arity,
            // for example IDDSSubscriber`1, so this substring test matches every closed form of
            // the two interfaces.
            if (fieldInfo.FieldType.Name.Contains("IDDSSubscriber`") ||
                fieldInfo.FieldType.Name.Contains("IDDSPublisher`"))
            {
                return true;
            }
            return false;
        }

        private void LogGenericMatchedText(string name, IDDSMatchedStatus status)
        {
            // The first line compares how many topics currently have a match with the number
            // needed; the second line dumps this event's raw DDS counters.
            ECrashLog.sLogMessage(string.Format("[{0}] Match information: Current matches: {1}. Required matches for connection: {2}",
                LogHeader, matchedTopics.Count, expectedTopicMatchCount));

            ECrashLog.sLogMessage("[" + LogHeader + "] Match information for latest match: " + name + ". " +
                string.Format("Total matches count: {0}. ", status.TotalCount) +
                string.Format("Total matches count change: {0}. ", status.TotalCountChange) +
                string.Format("Current matches count: {0}. ", status.CurrentCount) +
                string.Format("Current matches count change: {0}.", status.CurrentCountChange));
        }

        private void LogIncompatibleQos(string topicName, IDDSIncompatibleQosStatus status)
        {
            // LastPolicyId identifies the QoS policy that most recently failed to match.
            ECrashLog.sLogMessage(string.Format("[{0}] {1} encountered an incompatible qos problem: {2}",
                LogHeader, topicName, status.LastPolicyId));
        }

        /// <summary>
        /// Builds the keyframe reader with the same QoS values as CreateSubscribers and on the same
        /// shared participant; only SubscribeImageReceived calls it, when its first handler
        /// arrives.
        /// </summary>
        private void InitializeImageSubscriber()
        {
            EMWCore.Models.EQosSettings qosSettings = EMW.DDS.DataReaderQosDefault();
            qosSettings.ResourceLimits.AllocatedSamples = 1; // Needed for point cloud to speedup matching
            qosSettings.DataRepresentation.Kind = EMWCore.Enums.EDataRepresentationKind.XCDR; // Do this to match ALVETRO.SLAM.dll - normally defaults to XCDR2

            string localPcName = Environment.MachineName;
            imageSubscriberTopicName = GetSharedTopicName(localPcName) + "Keyframe";

            IDDSNode node = CreateNode();
            imageSubscriber = CreateImageSubscriber(node, qosSettings, imageSubscriberTopicName);
        }




        #region ISlamClient

        /// <summary>
        /// The properties return the internal providers themselves, which the DDS callbacks fill.
        /// </summary>
        public IMapUpdateProvider MapUpdateProvider => mapUpdateProvider;
        public ILiveDataProvider LiveDataProvider => liveDataProvider;
        public ILiveDataProvider DistanceProvider => distanceProvider;
        public ILiveDataProvider VelocityProvider => velocityProvider;
        public ILiveMapProvider LiveMapProvider => liveMapProvider;
        public ILoopMapProvider LoopMapProvider => loopMapProvider;
        public IGeoTransformProvider GeoTransformProvider => geoTransformProvider;
        /// <summary>
        /// True only when the number of topics with a live match is at least
        /// expectedTopicMatchCount. With nine counted fields, all eight readers, the image reader
        /// among them, and the writer must each have a match.
        /// </summary>
        public bool IsConnected => matchedTopics?.Count >= expectedTopicMatchCount;

        public void SubscribeImageReceived(Action<byte[]> handler)
        {
            // Post-increment: the test sees the old count, so only the change from 0 to 1 creates
            // the reader. For example, two calls leave the count at 2 with one reader.
            if (imageSubscriberCount++ == 0)
            {
                InitializeImageSubscriber();
            }

            OnImageReceived += handler;
        }

        public void UnsubscribeImageReceived(Action<byte[]> handler)
        {
            // Counterpart of SubscribeImageReceived. The reader is disposed when the count returns
            // to 0, and a later subscribe creates a new one.
            imageSubscriberCount--;
            OnImageReceived -= handler;

            if (imageSubscriberCount == 0)
            {
                DisposeImageSubscriber();
            }
        }

        public void Pause(bool pause)
        {
            // Publishes a Status whose state is PAUSE; with no writer the call does nothing.
            var status = new Status();
            status.state(State_e.PAUSE);
            statusPublisher?.Publish(ref status);
        }

        public void Record(bool record)
        {
            // Publishes a Status whose state is RECORD through the same writer.
            var status = new Status();
            status.state(State_e.RECORD);
            statusPublisher?.Publish(ref status);
        }

        public void Stop()
        {
            // Publishes a Status whose state is STOP through the same writer.
            var status = new Status();
            status.state(State_e.STOP);
            statusPublisher?.Publish(ref status);
        }

        public string GetYMLPublisherName()
        {
            // Returns the log prefix constant.
            return LogHeader;
        }

        public void Dispose()
        {
            // The flag is checked first and set last, so a second call returns without touching
            // objects that are already disposed.
            if (isDisposed)
            {
                return;
            }

            // Dispose all subscribers
            DisposeSubscribers();
            // Dispose all publishers
            DisposePublishers();
            // Dispose all update handlers/providers
            DisposeUpdateHandlers();

            isDisposed = true;
        }
        #endregion ISlamClient
    }
}
