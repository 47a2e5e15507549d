/*
 * Publishes samples of one generated data type on one topic and exposes the writer's status
 * callbacks as events. The constructor finds the generated PubSubType for TopicType by reflection
 * and registers it with the participant. It then reuses or creates the topic and creates a
 * publisher and a data writer, with this object as the writer's listener. Each on_* override wraps
 * the native status in a status class and raises the matching event. Dispose deletes the writer
 * and publisher from the participant before releasing the managed proxies.
 */
using System;
using FastDDS;
using EMWCore.Interfaces;
using EMWCore.Models;
using EMWFastDDS.Extensions;

namespace EMWFastDDS
{
    public class Publisher<TopicType> : DataWriterListener, IDDSPublisher<TopicType> where TopicType : IRTPSData
    {
        private readonly DomainParticipant m_Participant;
        private readonly DataWriter m_DataWriter;
        private readonly Publisher m_Publisher;
        private readonly TypeSupport m_TypeSupport;
        private readonly Topic m_Topic;
        private readonly string m_TopicName;

        private bool m_Disposed;

        public event PublicationMatchedDelegate PublicationMatched;
        public event OfferedIncompatibleQosDelegate OfferedIncompatibleQos;
        public event OfferedDeadlineMissedDelegate OfferedDeadlineMissed;
        public event LivelinessLostDelegate LivelinessLost;
        public event UnacknowledgedSampleRemovedDelegate UnacknowledgedSampleRemoved;

        public Publisher(DomainParticipant node, string topicName) : this(node, topicName, FastDDS.fastdds.DATAWRITER_QOS_DEFAULT)
        {
        }

        /// <summary>
        /// The ToDataWriterQos extension converts EQosSettings into a native DataWriterQos before
        /// the main constructor runs.
        /// </summary>
        public Publisher(DomainParticipant node, string topicName, EQosSettings qos) : this(node, topicName, qos.ToDataWriterQos())
        {
        }

        public Publisher(DomainParticipant node, string topicName, DataWriterQos dataWriterQos) : base()
        {
            m_TopicName  = topicName;
            m_Participant = node;

            m_TypeSupport = CreatePubSubTypeSupport<TopicType>();

            // Registration makes the type name known to the participant, and create_topic below
            // refers to the type by that name, so this step must come first.
            var registerType = m_TypeSupport.register_type(node);
            if (FastDDS.fastdds.RETCODE_OK != registerType)
            {
                throw new InvalidOperationException($"Failed to register type '{m_TypeSupport.get_type_name()}' (return code: {registerType})");
            }

            var topicQos = FastDDS.fastdds.TOPIC_QOS_DEFAULT;
            // If find_topic returns a topic within the zero timeout, that topic is used; otherwise
            // a new one is created with the default topic QoS and the registered type name.
            m_Topic = m_Participant.find_topic(topicName, FastDDS.fastdds.c_TimeZero) ??
                      m_Participant.create_topic(topicName, m_TypeSupport.get_type_name(), topicQos);

            var publisherQos = FastDDS.fastdds.PUBLISHER_QOS_DEFAULT;

            // The publisher gets no listener and an empty mask, so every status callback goes to
            // the data writer's listener instead.
            m_Publisher = m_Participant.create_publisher(publisherQos, null, StatusMask.none());
            if (m_Publisher == null)
            {
                throw new InvalidOperationException("Failed to create publisher.");
            }

            // Passing this with StatusMask.all() routes every writer status to the on_* overrides
            // below.
            m_DataWriter = m_Publisher.create_datawriter(m_Topic, dataWriterQos, this, StatusMask.all());
            if (m_DataWriter == null)
            {
                throw new InvalidOperationException("Failed to create data writer.");
            }
        }

        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
 
            base.Dispose();

            // delete_contained_entities removes the data writer first, because delete_publisher
            // fails while the publisher still contains it. The topic is not deleted here; it stays
            // on the participant until the participant's own contained entities are deleted.
            var deleteEntities = m_Publisher.delete_contained_entities();
            if (deleteEntities != FastDDS.fastdds.RETCODE_OK)
            {
                throw new InvalidOperationException($"Failed to delete contained entities for publisher (return code: {deleteEntities})");
            }

            var deletePublisherResult = m_Participant.delete_publisher(m_Publisher);
            if (deletePublisherResult != FastDDS.fastdds.RETCODE_OK)
            {
                throw new InvalidOperationException($"Failed to delete publisher (return code: {deletePublisherResult})");
            }

            m_DataWriter?.Dispose();
            m_Publisher?.Dispose();
            m_TypeSupport?.Dispose();
            m_Topic?.Dispose();
            m_Disposed = true;
        }

        public void Publish(in TopicType data)
        {
            m_DataWriter.write(data);
        }

        public string GetTopicName()
        {
            return m_TopicName;
        }

        public string GetTypeName()
        {
            return m_TypeSupport.get_type_name();
        }

        /// <summary>
        /// Resolves the generated type by naming convention: for T = Demo.Point it looks for
        /// Demo.PointPubSubType in T's own assembly. That type must derive from TopicDataType and
        /// have a public parameterless constructor for Activator.CreateInstance; otherwise the
        /// lookup or the creation step throws.
        /// </summary>
        private static TypeSupport CreatePubSubTypeSupport<T>()
        {
            var callingType = typeof(T);
            var dynamicTopicType = $"{callingType.FullName}PubSubType"; // e.g., EMWDataTypes.FastDDS.HelloWorld.HelloWorldPubSubType

            var dataType = callingType.Assembly.GetType(dynamicTopicType);
            if (dataType == null)
            {
                throw new InvalidOperationException($"Could not find type '{dynamicTopicType}' in assembly '{callingType.Assembly.FullName}'.");
            }

            if (!typeof(TopicDataType).IsAssignableFrom(dataType))
            {
                throw new InvalidOperationException( $"{dynamicTopicType} does not implement TopicDataType.");
            }

            // Step 2: Create an instance of the generated TopicDataType
            var topicDataType = Activator.CreateInstance(dataType) as TopicDataType;
            if (topicDataType == null)
            {
                throw new InvalidOperationException($"Failed to create instance of {dynamicTopicType}.");
            }

            // Step 3: Wrap it in a C++ TypeSupport so we can call register_type()
            // This is how FastDDS wraps these custom types.
            return new TypeSupport(topicDataType);
        }

        /// <summary>
        /// Every callback below calls the base implementation first and then raises its event with
        /// a new status object built from the native status.
        /// </summary>
        public override void on_publication_matched(DataWriter writer, PublicationMatchedStatus info)
        {
            base.on_publication_matched(writer, info);
            PublicationMatched?.Invoke(new PublicationMatched(info));
        }

        public override void on_liveliness_lost(DataWriter writer, BaseStatus status)
        {
            base.on_liveliness_lost(writer, status);
            LivelinessLost?.Invoke(new LivelinessLost(status));

        }

        public override void on_offered_deadline_missed(DataWriter writer, DeadlineMissedStatus status)
        {
            base.on_offered_deadline_missed(writer, status);
            OfferedDeadlineMissed?.Invoke(new OfferedDeadlineMissed(status));

        }

        public override void on_offered_incompatible_qos(DataWriter writer, IncompatibleQosStatus status)
        {
            base.on_offered_incompatible_qos(writer, status);
            OfferedIncompatibleQos?.Invoke(new OfferedIncompatibleQos(status));

        }

        /// <summary>
        /// The instance handle is not passed on, so handlers learn only that a sample was removed.
        /// </summary>
        public override void on_unacknowledged_sample_removed(DataWriter writer, InstanceHandle_t instance)
        {
            base.on_unacknowledged_sample_removed(writer, instance);
            UnacknowledgedSampleRemoved?.Invoke();
        }

        /// <summary>
        /// This explicit interface implementation forwards to the public Publish.
        /// </summary>
        void IDDSPublisher<TopicType>.Publish(in TopicType data)
        {
            Publish(in data);
        }
    }
}
