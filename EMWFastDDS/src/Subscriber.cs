/*
 * Wraps a Fast DDS data reader for one topic type and turns its status changes into .NET events.
 * The constructor registers the generated PubSubType for TopicType and finds or creates the topic.
 * It then creates a subscriber and a reader with no listener and attaches the reader's status
 * condition and a terminate guard condition to a wait set. StartListening runs Listen on a
 * background task that blocks on the wait set and calls the matching on_ method for each changed
 * status; StopListening sets the stop flag and fires the guard condition to end that task.
 */
using EMWCore.Interfaces;
using FastDDS;
using System;
using System.Threading.Tasks;

namespace EMWFastDDS
{
    #region Subscriber
    /// <summary>
    /// TopicType needs a parameterless constructor because on_data_available allocates a new
    /// instance for each sample it takes.
    /// </summary>
    public class Subscriber<TopicType> : IDDSSubscriber<TopicType>, IDisposable where TopicType : IDisposable, IRTPSData, new()
    {
        /// <summary>
        /// All events are raised on the background listening task. An exception thrown by a handler
        /// ends Listen, and StopListening's Wait rethrows it wrapped in an AggregateException.
        /// </summary>
        public event DataAvailableDelegate<TopicType> DataAvailable;
        public event SubscriptionMatchedDelegate SubscriptionMatched;
        public event RequestedIncompatibleQosDelegate RequestedIncompatibleQos;
        public event RequestedDeadlineMissedDelegate RequestedDeadlineMissed;
        public event SampleLostDelegate SampleLost;
        public event SampleRejectedDelegate SampleRejected;
        public event LivelinessChangedDelegate LivelinessChanged;

        readonly FastDDS.Subscriber m_Subscriber;
        readonly DomainParticipant m_Participant;
        readonly DataReader m_DataReader;
        readonly TypeSupport m_TypeSupport;
        readonly Topic m_Topic;
        readonly WaitSet m_Waitset;
        /// <summary>
        /// Triggered only to wake a blocked wait during a stop; it is reset to false before each
        /// new listening run.
        /// </summary>
        readonly GuardCondition m_TerminateCondition;
        readonly string m_TopicName;
        /// <summary>
        /// Never null. It starts as a completed task, and its IsCompleted state is how
        /// StartListening and StopListening tell whether a listener is running.
        /// </summary>
        Task m_Task;
        /// <summary>
        /// Read by the listener loops between waits and between samples; it is set before the guard
        /// condition fires so the woken loop sees it.
        /// </summary>
        bool m_StopFlag;
        bool m_Disposed;

        #region Initialisation
        public Subscriber(DomainParticipant node, string topicName) : this(node, topicName, fastdds.DATAREADER_QOS_DEFAULT) { }
        public Subscriber(DomainParticipant node, string topicName, EMWCore.Models.EQosSettings qos) : this(node, topicName, Extensions.QosMappingUtility.ToDataReaderQos(qos)) { }

        public Subscriber(DomainParticipant node, string topicName, DataReaderQos dataReaderQos)
        {
            this.m_TopicName = topicName;
            this.m_Participant = node;

            this.m_TypeSupport = CreatePubSubTypeSupport<TopicType>();

            // Registration must come before topic creation because create_topic refers to the type
            // by its registered name; a failing return code is raised as
            // InvalidOperationException.
            int err = m_TypeSupport.register_type(node);
            if (fastdds.RETCODE_OK != err)
            {
                throw new InvalidOperationException($"Failed to register type '{m_TypeSupport.get_type_name()}' (return code: {err})");
            }

            TopicQos tQos = fastdds.TOPIC_QOS_DEFAULT;
            // A zero-timeout find_topic reuses a topic of this name already on the participant; a
            // new topic is created only when it returns null.
            this.m_Topic = m_Participant.find_topic(topicName, fastdds.c_TimeZero) ?? m_Participant.create_topic(topicName, m_TypeSupport.get_type_name(), tQos);
            FastDDS.SubscriberQos qos = fastdds.SUBSCRIBER_QOS_DEFAULT;
            // With StatusMask.none and no listener, Fast DDS makes no callbacks, and statuses are
            // picked up only through the wait set in Listen.
            this.m_Subscriber = m_Participant.create_subscriber(qos, null, StatusMask.none());
            if (null == this.m_Subscriber)
            {
                throw new InvalidOperationException("Failed to create subscriber.");
            }

            this.m_DataReader = m_Subscriber.create_datareader(m_Topic, dataReaderQos, null, StatusMask.none());
            if (null == this.m_DataReader)
            {
                throw new InvalidOperationException("Failed to create data reader.");
            }

            this.m_Waitset = new WaitSet();
            m_Waitset.attach_condition(m_DataReader.statuscondition);

            this.m_TerminateCondition = new GuardCondition();
            this.m_TerminateCondition.set_trigger_value(false);
            m_Waitset.attach_condition(m_TerminateCondition);

            // A completed task marks the subscriber as not listening, so the first StartListening
            // call goes ahead.
            this.m_Task = Task.CompletedTask;
        }

        /// <summary>
        /// Repeat calls do nothing because of m_Disposed. The listener is stopped first so that no
        /// thread is waiting on or taking from the reader while native entities are deleted, before
        /// their wrappers are disposed.
        /// </summary>
        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }

            this.StopListening();
            m_DataReader?.delete_contained_entities();
            m_Subscriber?.delete_contained_entities();
            m_Participant?.delete_subscriber(this.m_Subscriber);
            m_TerminateCondition?.Dispose();
            m_Waitset?.Dispose();
            m_Topic?.Dispose();
            m_DataReader?.Dispose();
            m_Subscriber?.Dispose();
            m_TypeSupport?.Dispose();

            m_Disposed = true;
        }

        public void StartListening()
        {
            // Does nothing while a listener task is still running, so repeated calls never start a
            // second loop.
            if (!m_Task.IsCompleted)
            {
                return;
            }

            // Both the flag and the guard condition are cleared, because a previous StopListening
            // left them set.
            m_StopFlag = false;
            m_TerminateCondition.set_trigger_value(false);
            m_Task = Task.Run(new Action(this.Listen));
        }

        public void StopListening()
        {
            if (m_Task.IsCompleted)
            {
                return;
            }

            // The flag must be set before the trigger, because the woken loop checks is_stopped
            // straight after wait returns.
            m_StopFlag = true;
            m_TerminateCondition.set_trigger_value(true);
            // Blocks until Listen has returned, including any handler still running. It must
            // therefore not be called from an event handler, which runs on that same task.
            m_Task.Wait();
            m_Task.Dispose();
            m_Task = Task.CompletedTask;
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
        /// Finds the generated serialisation type by naming convention. For a TopicType of Demo.Msg
        /// it looks up Demo.MsgPubSubType in the same assembly, which must derive from
        /// TopicDataType and be constructible with no arguments.
        /// </summary>
        static TypeSupport CreatePubSubTypeSupport<T>()
        {
            Type type = typeof(T);
            string ddsTypeName = type.FullName + "PubSubType";

            Type ddsPubSubType = type.Assembly.GetType(ddsTypeName);
            if (null == ddsPubSubType)
            {
                throw new InvalidOperationException($"Could not find type '{ddsTypeName}' in assembly '{type.Assembly.FullName}'.");
            }

            if (!typeof(FastDDS.TopicDataType).IsAssignableFrom(ddsPubSubType))
            {
                throw new InvalidOperationException($"{ddsTypeName} does not implement TopicDataType.");
            }

            FastDDS.TopicDataType instance = Activator.CreateInstance(ddsPubSubType) as FastDDS.TopicDataType;
            if (null == instance)
            {
                throw new InvalidOperationException($"Failed to create instance of {ddsTypeName}.");
            }

            return new TypeSupport(instance);
        }

        #endregion

        #region Implementation
        private void Listen()
        {
            m_TerminateCondition.set_trigger_value(false);
            while (!is_stopped())
            {
                ConditionSeq condSeq = new ConditionSeq();

                // Wait for at least 1 trigger to occur
                m_Waitset.wait(condSeq, fastdds.c_TimeInfinite);
                // The terminate guard condition fails to_status_condition and is skipped; its only
                // job is to make wait return so the loop checks the flag again.
                foreach (Condition condition in condSeq)
                {
                    StatusCondition statCondition;
                    try
                    {
                        statCondition = condition.to_status_condition();
                    }
                    catch (InvalidCastException)
                    {
                        // Ignore if not a status condition
                        continue;
                    }

                    // Which status changed?
                    StatusMask statusMask = statCondition.entity.status_changes;
                    // Each status bit is tested separately, so one wake-up can raise several
                    // events, in this fixed order with data first.
                    if (statusMask.is_active(StatusMask.data_available()))
                    {
                        this.on_data_available();
                    }

                    if (statusMask.is_active(StatusMask.subscription_matched()))
                    {
                        this.on_subscription_matched();
                    }

                    if (statusMask.is_active(StatusMask.requested_deadline_missed()))
                    {
                        this.on_requested_deadline_missed();
                    }

                    if (statusMask.is_active(StatusMask.liveliness_changed()))
                    {
                        this.on_liveliness_changed();
                    }

                    if (statusMask.is_active(StatusMask.requested_incompatible_qos()))
                    {
                        this.on_requested_incompatible_qos();
                    }

                    if (statusMask.is_active(StatusMask.sample_lost()))
                    {
                        this.on_sample_lost();
                    }

                    if (statusMask.is_active(StatusMask.sample_rejected()))
                    {
                        this.on_sample_rejected();
                    }
                }
            }
        }

        bool is_stopped()
        {
            return m_StopFlag;
        }

        void on_data_available()
        {
            // Drains every queued sample in one call, stopping when take_next_sample returns
            // anything but OK or when a stop is requested mid-drain. Take removes each sample from
            // the reader, so it is delivered at most once.
            while (!is_stopped())
            {
                TopicType data = new TopicType();
                SampleInfo info = new SampleInfo();

                if (m_DataReader.take_next_sample(data, info) != fastdds.RETCODE_OK)
                {
                    break;
                }

                if (info.instance_state == InstanceStateKind.ALIVE_INSTANCE_STATE
                    || info.valid_data)
                {
                    DataAvailable?.Invoke(data);
                }
            }
        }

        /// <summary>
        /// Every on_ method follows the same pattern: fill a new status object from the reader,
        /// then raise the event with a wrapper built from it; an event with no handlers skips only
        /// the raise.
        /// </summary>
        void on_subscription_matched()
        {
            SubscriptionMatchedStatus status = new SubscriptionMatchedStatus();
            m_DataReader.get_subscription_matched_status(status);

            SubscriptionMatched?.Invoke(new SubscriptionMatched(status));
        }

        void on_requested_deadline_missed()
        {
            RequestedDeadlineMissedStatus status = new RequestedDeadlineMissedStatus();
            m_DataReader.get_requested_deadline_missed_status(status);

            RequestedDeadlineMissed?.Invoke(new RequestedDeadlineMissed(status));
        }

        void on_liveliness_changed()
        {
            LivelinessChangedStatus status = new LivelinessChangedStatus();
            m_DataReader.get_liveliness_changed_status(status);

            LivelinessChanged?.Invoke(new LivelinessChanged(status));
        }

        void on_requested_incompatible_qos()
        {
            IncompatibleQosStatus status = new IncompatibleQosStatus();
            m_DataReader.get_requested_incompatible_qos_status(status);

            RequestedIncompatibleQos?.Invoke(new RequestedIncompatibleQos(status));
        }

        void on_sample_lost()
        {
            SampleLostStatus status = new SampleLostStatus();
            m_DataReader.get_sample_lost_status(status);

            SampleLost?.Invoke(new SampleLost(status));
        }

        void on_sample_rejected()
        {
            SampleRejectedStatus status = new SampleRejectedStatus();

            m_DataReader.get_sample_rejected_status(status);
            SampleRejected?.Invoke(new SampleRejected(status));
        }

        #endregion
    }
    #endregion

    // Subscriber Matched
    internal class SubscriptionMatched : IDDSMatchedStatus, IDDSBaseStatus
    {
        /// <summary>
        /// Copies the four counters out of the native status when constructed, so the event
        /// argument holds no reference to the native object.
        /// </summary>
        public SubscriptionMatched(SubscriptionMatchedStatus status)
        {
            TotalCount = status.total_count;
            TotalCountChange = status.total_count_change;
            CurrentCount = status.current_count;
            CurrentCountChange = status.current_count_change;
        }

        public int TotalCount { get; }

        public int TotalCountChange { get; }

        public int CurrentCount { get; }

        public int CurrentCountChange { get; }
    }
}
