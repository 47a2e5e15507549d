namespace EMWCore.Enums
{
    // The values follow the DDS order of each policy kind, so the DDS layer can cast them straight
    // to its own policy enums.

    public enum EReliabilityKind
    {
        BestEffort = 1,
        Reliable = 2,
    }

    public enum EDurabilityKind
    {
        Volatile,
        TransientLocal,
        Transient,
        Persistent,
    }

    public enum EHistoryKind
    {
        KeepLast,
        KeepAll,
    }

    public enum ELivelinessKind
    {
        Automatic,
        ManualByParticipant,
        ManualByTopic,
    }

    public enum EOwnershipKind
    {
        Shared,
        Exclusive,
    }

    public enum EDataRepresentationKind
    {
        XCDR,
        XML,
        XCDR2,
    }

    /// <summary>
    /// Which QoS policy two endpoints disagreed on, by its DDS policy id.
    /// </summary>
    public enum EQosPolicyId
    {
        Invalid = 0,
        UserData = 1,
        Durability = 2,
        Presentation = 3,
        Deadline = 4,
        LatencyBudget = 5,
        Ownership = 6,
        OwnershipStrength = 7,
        Liveliness = 8,
        TimeBasedFilter = 9,
        Partition = 10,
        Reliability = 11,
        DestinationOrder = 12,
        History = 13,
        ResourceLimits = 14,
        EntityFactory = 15,
        WriterDataLifecycle = 16,
        ReaderDataLifecycle = 17,
        TopicData = 18,
        GroupData = 19,
        TransportPriority = 20,
        Lifespan = 21,
        DurabilityService = 22,
        DataRepresentation = 23,
    }

    public enum ESampleRejectedKind
    {
        NotRejected,
        RejectedByInstancesLimit,
        RejectedBySamplesLimit,
        RejectedBySamplesPerInstanceLimit,
    }
}
