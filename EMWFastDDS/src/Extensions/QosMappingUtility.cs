/*
 * Maps the library-neutral EQosSettings onto Fast DDS writer and reader QoS objects. Both methods
 * start from a newly constructed QoS, so any policy not written here keeps its Fast DDS default.
 * Each policy is then copied field by field through the QoS accessors. Most enum kinds are
 * converted by a numeric cast and so rely on the EMWCore enums using the Fast DDS numbering;
 * reliability and data representation use explicit switches instead.
 */
using EMWCore.Enums;
using EMWCore.Models;
using FastDDS;
using static FastDDS.fastdds;

namespace EMWFastDDS.Extensions
{
    internal static class QosMappingUtility
    {
        /// <summary>
        /// Builds the QoS for a data writer; this is the only mapping that carries
        /// OwnershipStrength, a writer-side policy.
        /// </summary>
        internal static DataWriterQos ToDataWriterQos(this EQosSettings qos)
        {
            var fastQos = new DataWriterQos();

            // Only the two known kinds are handled; any other value leaves the default reliability
            // kind in place.
            switch (qos.Reliability.Kind)
            {
                case EReliabilityKind.BestEffort:
                    fastQos.reliability().kind = ReliabilityQosPolicyKind.BEST_EFFORT_RELIABILITY_QOS; break;
                case EReliabilityKind.Reliable:
                    fastQos.reliability().kind = ReliabilityQosPolicyKind.RELIABLE_RELIABILITY_QOS; break;
            }
            // Durations are copied as separate seconds and nanoseconds parts with no
            // normalisation, so a 1.5 s blocking time must already arrive as 1 second and
            // 500000000 nanoseconds.
            fastQos.reliability().max_blocking_time.seconds = qos.Reliability.MaxBlockingTime.Seconds;
            fastQos.reliability().max_blocking_time.nanosec = qos.Reliability.MaxBlockingTime.Nanoseconds;

            // The kind is narrowed to byte before the cast and passed through without a check, so
            // EMWCore and Fast DDS must agree on every durability value.
            fastQos.durability().kind = (DurabilityQosPolicyKind_t)(byte)qos.Durability.Kind;

            /// History
            fastQos.history().kind = (HistoryQosPolicyKind)qos.History.Kind;
            // Depth is narrowed to int by an explicit cast and is copied whatever the history kind
            // is.
            fastQos.history().depth = (int)qos.History.Depth;

            /// Lifespan
            fastQos.lifespan().duration.seconds = qos.Lifespan.Duration.Seconds;
            fastQos.lifespan().duration.nanosec = qos.Lifespan.Duration.Nanoseconds;


            // QoS Deadline
            fastQos.deadline().period.seconds = qos.Deadline.Period.Seconds;
            fastQos.deadline().period.nanosec = qos.Deadline.Period.Nanoseconds;

            /// Liveliness
            fastQos.liveliness().kind = (LivelinessQosPolicyKind)qos.Liveliness.Kind;
            fastQos.liveliness().announcement_period.seconds = qos.Liveliness.AnnouncementPeriod.Seconds;
            fastQos.liveliness().announcement_period.nanosec = qos.Liveliness.AnnouncementPeriod.Nanoseconds;
            fastQos.liveliness().lease_duration.seconds = qos.Liveliness.LeaseDuration.Seconds;
            fastQos.liveliness().lease_duration.nanosec = qos.Liveliness.LeaseDuration.Nanoseconds;

            /// Ownership
            fastQos.ownership().kind = (OwnershipQosPolicyKind)qos.Ownership.Kind;
            fastQos.ownership_strength().value = qos.OwnershipStrength.Value;

            /// Resource Limits
            fastQos.resource_limits().allocated_samples = qos.ResourceLimits.AllocatedSamples;
            fastQos.resource_limits().extra_samples = qos.ResourceLimits.ExtraSamples;
            fastQos.resource_limits().max_instances = qos.ResourceLimits.MaxInstances;
            fastQos.resource_limits().max_samples = qos.ResourceLimits.MaxSamples;
            fastQos.resource_limits().max_samples_per_instance = qos.ResourceLimits.MaxSamplesPerInstance;

            /// Data Representation kind
            switch (qos.DataRepresentation.Kind)
            {
                case EDataRepresentationKind.XCDR:
                    // Add appends to the representation list the new QoS already holds; a kind
                    // other than XCDR or XCDR2 appends nothing.
                    fastQos.representation().m_value.Add(DataRepresentationId_t.XCDR_DATA_REPRESENTATION);
                    break;
                case EDataRepresentationKind.XCDR2:
                    fastQos.representation().m_value.Add(DataRepresentationId_t.XCDR2_DATA_REPRESENTATION);
                    break;
            }

            return fastQos;
        }

        /// <summary>
        /// Builds the reader QoS with the same steps as ToDataWriterQos, except ownership strength,
        /// which readers do not carry. A change to one mapping usually needs the same change in the
        /// other.
        /// </summary>
        public static DataReaderQos ToDataReaderQos(this EQosSettings qos)
        {
            var fastQos = new DataReaderQos();

            switch (qos.Reliability.Kind)
            {
                case EReliabilityKind.BestEffort:
                    fastQos.reliability().kind = ReliabilityQosPolicyKind.BEST_EFFORT_RELIABILITY_QOS; break;
                case EReliabilityKind.Reliable:
                    fastQos.reliability().kind = ReliabilityQosPolicyKind.RELIABLE_RELIABILITY_QOS; break;
            }
            fastQos.reliability().max_blocking_time.seconds = qos.Reliability.MaxBlockingTime.Seconds;
            fastQos.reliability().max_blocking_time.nanosec = qos.Reliability.MaxBlockingTime.Nanoseconds;

            // Same unchecked cast through byte as in the writer mapping.
            fastQos.durability().kind = (DurabilityQosPolicyKind_t)(byte)qos.Durability.Kind;

            /// History
            fastQos.history().kind = (HistoryQosPolicyKind)qos.History.Kind;
            fastQos.history().depth = (int)qos.History.Depth;

            /// Lifespan
            fastQos.lifespan().duration.seconds = qos.Lifespan.Duration.Seconds;
            fastQos.lifespan().duration.nanosec = qos.Lifespan.Duration.Nanoseconds;


            // QoS Deadline
            fastQos.deadline().period.seconds = qos.Deadline.Period.Seconds;
            fastQos.deadline().period.nanosec = qos.Deadline.Period.Nanoseconds;

            /// Liveliness
            fastQos.liveliness().kind = (LivelinessQosPolicyKind)qos.Liveliness.Kind;
            fastQos.liveliness().announcement_period.seconds = qos.Liveliness.AnnouncementPeriod.Seconds;
            fastQos.liveliness().announcement_period.nanosec = qos.Liveliness.AnnouncementPeriod.Nanoseconds;
            fastQos.liveliness().lease_duration.seconds = qos.Liveliness.LeaseDuration.Seconds;
            fastQos.liveliness().lease_duration.nanosec = qos.Liveliness.LeaseDuration.Nanoseconds;

            /// Ownership
            fastQos.ownership().kind = (OwnershipQosPolicyKind)qos.Ownership.Kind;

            /// Resource Limits
            fastQos.resource_limits().allocated_samples = qos.ResourceLimits.AllocatedSamples;
            fastQos.resource_limits().extra_samples = qos.ResourceLimits.ExtraSamples;
            fastQos.resource_limits().max_instances = qos.ResourceLimits.MaxInstances;
            fastQos.resource_limits().max_samples = qos.ResourceLimits.MaxSamples;
            fastQos.resource_limits().max_samples_per_instance = qos.ResourceLimits.MaxSamplesPerInstance;

            /// Data Representation kind
            switch (qos.DataRepresentation.Kind)
            {
                // As for writers, only XCDR and XCDR2 add an entry.
                case EDataRepresentationKind.XCDR:
                    fastQos.representation().m_value.Add(DataRepresentationId_t.XCDR_DATA_REPRESENTATION);
                    break;
                case EDataRepresentationKind.XCDR2:
                    fastQos.representation().m_value.Add(DataRepresentationId_t.XCDR2_DATA_REPRESENTATION);
                    break;
            }

            // The Subscriber constructor that takes EQosSettings passes this result directly to
            // create_datareader.
            return fastQos;
        }
    }
}
