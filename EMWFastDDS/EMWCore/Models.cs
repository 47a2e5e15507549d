/*
 * Holds the middleware-neutral QoS model. EQosSettings bundles one object per DDS policy, each
 * created with DDS-style defaults. The two factory methods start from those defaults and set only
 * the reliability kind. The info classes are plain records that discovery fills in and passes to
 * its events and lists. All types have public setters, so settings are shaped in place before
 * being handed to CreatePublisher or CreateSubscriber.
 */
using System;
using EMWCore.Enums;

namespace EMWCore.Models
{
    /// <summary>
    /// A DDS duration: whole seconds plus nanoseconds.
    /// </summary>
    public class EDuration
    {
        public int Seconds { get; set; }
        public uint Nanoseconds { get; set; }

        /// <summary>
        /// A new object on each read, so changing one default duration of Lifespan, Deadline or
        /// Liveliness never alters another; the maximum field values act as the infinite marker.
        /// </summary>
        public static EDuration Infinite => new EDuration { Seconds = int.MaxValue, Nanoseconds = uint.MaxValue };
    }

    public class EReliabilityQos
    {
        public EReliabilityKind Kind { get; set; }
        /// <summary>
        /// 100000000 nanoseconds with zero seconds is a 0.1 second blocking limit.
        /// </summary>
        public EDuration MaxBlockingTime { get; set; } = new EDuration { Nanoseconds = 100000000 };
    }

    public class EDurabilityQos
    {
        public EDurabilityKind Kind { get; set; }
    }

    public class EHistoryQos
    {
        public EHistoryKind Kind { get; set; }
        /// <summary>
        /// A depth of 1 keeps only the newest sample per instance when the history kind keeps the
        /// last samples.
        /// </summary>
        public uint Depth { get; set; } = 1;
    }

    public class ELifespanQos
    {
        public EDuration Duration { get; set; } = EDuration.Infinite;
    }

    public class EDeadlineQos
    {
        public EDuration Period { get; set; } = EDuration.Infinite;
    }

    public class ELivelinessQos
    {
        public ELivelinessKind Kind { get; set; }
        public EDuration AnnouncementPeriod { get; set; } = EDuration.Infinite;
        public EDuration LeaseDuration { get; set; } = EDuration.Infinite;
    }

    public class EOwnershipQos
    {
        public EOwnershipKind Kind { get; set; }
    }

    public class EOwnershipStrengthQos
    {
        public uint Value { get; set; }
    }

    /// <summary>
    /// -1 means no limit, as in DDS.
    /// </summary>
    public class EResourceLimitsQos
    {
        /// <summary>
        /// Code reading these three values must treat -1 as unbounded rather than as a count.
        /// </summary>
        public int MaxSamples { get; set; } = -1;
        public int MaxInstances { get; set; } = -1;
        public int MaxSamplesPerInstance { get; set; } = -1;
        public int AllocatedSamples { get; set; } = 100;
        public int ExtraSamples { get; set; } = 1;
    }

    public class EDataRepresentationQos
    {
        public EDataRepresentationKind Kind { get; set; }
    }

    /// <summary>
    /// Middleware-neutral QoS for one writer or reader; the DDS layer maps it policy by policy.
    /// </summary>
    public class EQosSettings
    {
        /// <summary>
        /// None of these properties has a setter, so each policy object belongs to its EQosSettings
        /// and is edited through it; two settings objects never share a policy object.
        /// </summary>
        public EReliabilityQos Reliability { get; } = new EReliabilityQos();
        public EDurabilityQos Durability { get; } = new EDurabilityQos();
        public EHistoryQos History { get; } = new EHistoryQos();
        public ELifespanQos Lifespan { get; } = new ELifespanQos();
        public EDeadlineQos Deadline { get; } = new EDeadlineQos();
        public ELivelinessQos Liveliness { get; } = new ELivelinessQos();
        public EOwnershipQos Ownership { get; } = new EOwnershipQos();
        public EOwnershipStrengthQos OwnershipStrength { get; } = new EOwnershipStrengthQos();
        public EResourceLimitsQos ResourceLimits { get; } = new EResourceLimitsQos();
        public EDataRepresentationQos DataRepresentation { get; } = new EDataRepresentationQos();

        /// <summary>
        /// DDS defaults for a writer: reliable, volatile, keep last 1.
        /// </summary>
        public static EQosSettings DataWriterQos()
        {
            var qos = new EQosSettings();
            // Only Reliability is changed; every other policy keeps the defaults set by its own
            // initializers and enum zero values.
            qos.Reliability.Kind = EReliabilityKind.Reliable;
            return qos;
        }

        /// <summary>
        /// DDS defaults for a reader: best effort, volatile, keep last 1.
        /// </summary>
        public static EQosSettings DataReaderQos()
        {
            var qos = new EQosSettings();
            // Same defaults as DataWriterQos except reliability, so a writer and a reader made by
            // the two factories differ only there.
            qos.Reliability.Kind = EReliabilityKind.BestEffort;
            return qos;
        }
    }

    /// <summary>
    /// Identity and name of one domain participant as discovery reports it.
    /// </summary>
    public class EParticipantInfo
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The writer and reader records have the same shape; keeping them as separate classes lets the
    /// discovery events and lists be typed by role.
    /// </summary>
    public class EDataWriterInfo
    {
        public Guid Guid { get; set; }
        public string TopicType { get; set; }
        public string TopicName { get; set; }
    }

    public class EDataReaderInfo
    {
        public Guid Guid { get; set; }
        public string TopicType { get; set; }
        public string TopicName { get; set; }
    }
}
