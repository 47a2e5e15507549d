/*
 * Named integer codes for AIS message fields such as position status, station and ship type,
 * reporting interval, fixing device, transmit mode and synchronisation state. Every enum starts at
 * 0. Where a member has no written value it is one more than the member before, so the order of
 * members is part of the encoding and inserting or removing one shifts every later code. Casting a
 * decoded integer to one of these types never throws; a number with no member gives an unnamed
 * value. The default of any field of these types is its 0 member.
 */
namespace Alvetro.Utils.AIS
{
    public enum GNSSPositionStatus
    {
        GNSSPosition = 0,
        NoGNSSPosition
    }

    public enum OffPositionIndicator
    {
        OnPosition = 0,
        OffPosition
    }

    /// <summary>
    /// Both values are written out, so reordering these two members would leave their codes
    /// unchanged.
    /// </summary>
    public enum Message22Flag
    {
        CannotAcceptChannelAssignmentViaMessage22 = 0,
        CanAcceptChannelAssignmentViaMessage22 = 1
    }

    /// <summary>
    /// Values run 0 to 15 by position: AllTypesOfMobiles is 0, Reserved1 is 1,
    /// AidToNavigationStation is 4 and ClassBShipborneMobilaStation is 5. The four
    /// RegionalUseAndInlandWaterways members are 6 to 9, and Reserved2 to Reserved7 are 10 to 15.
    /// </summary>
    public enum StationType
    {
        AllTypesOfMobiles = 0,
        Reserved1,
        AllTypesOfClassBMobileStations,
        SARAirborneMobulaStation,
        AidToNavigationStation,
        ClassBShipborneMobilaStation,
        RegionalUseAndInlandWaterways1,
        RegionalUseAndInlandWaterways2,
        RegionalUseAndInlandWaterways3,
        RegionalUseAndInlandWaterways4,
        Reserved2,
        Reserved3,
        Reserved4,
        Reserved5,
        Reserved6,
        Reserved7
    }

    /// <summary>
    /// Values are positional, so NotAvailable is 0, ReservedForFutureUse1 to 19 are 1 to 19 and
    /// WingInGroundAllShipsOfThisType is 20. Fishing is 30, HighSpeedCraftAllShipsOfThisType 40,
    /// PilotVessel 50, PassengerAllShipsOfThisType 60, CargoAllShipsOfThisType 70,
    /// TankerAllShipsOfThisType 80 and OtherTypeNoAdditionalInformation 99. The digit suffix in
    /// names such as WingInGroundReservedForFutureUse1 is not the member's value, which here is 26.
    /// Codes above 99 have no member.
    /// </summary>
    public enum ShipType
    {
        NotAvailable = 0,
        ReservedForFutureUse1,
        ReservedForFutureUse2,
        ReservedForFutureUse3,
        ReservedForFutureUse4,
        ReservedForFutureUse5,
        ReservedForFutureUse6,
        ReservedForFutureUse7,
        ReservedForFutureUse8,
        ReservedForFutureUse9,
        ReservedForFutureUse10,
        ReservedForFutureUse11,
        ReservedForFutureUse12,
        ReservedForFutureUse13,
        ReservedForFutureUse14,
        ReservedForFutureUse15,
        ReservedForFutureUse16,
        ReservedForFutureUse17,
        ReservedForFutureUse18,
        ReservedForFutureUse19,
        WingInGroundAllShipsOfThisType,
        WingInGroundHazardousCategoryA,
        WingInGroundHazardousCategoryB,
        WingInGroundHazardousCategoryC,
        WingInGroundHazardousCategoryD,
        WingInGroundReservedForFutureUse,
        WingInGroundReservedForFutureUse1,
        WingInGroundReservedForFutureUse2,
        WingInGroundReservedForFutureUse3,
        WingInGroundReservedForFutureUse4,
        Fishing,
        Towing,
        TowingLengthExceeds200mOrBreadthExceeds25m,
        DredgingOrUnderwaterOps,
        DivingOps,
        MilitaryOps,
        Sailing,
        PleasureCraft,
        Reserved,
        Reserved1,
        HighSpeedCraftAllShipsOfThisType,
        HighSpeedCraftHazardousCategoryA,
        HighSpeedCraftHazardousCategoryB,
        HighSpeedCraftHazardousCategoryC,
        HighSpeedCraftHazardousCategoryD,
        HighSpeedCraftReservedForFutureUse,
        HighSpeedCraftReservedForFutureUse1,
        HighSpeedCraftReservedForFutureUse2,
        HighSpeedCraftReservedForFutureUse3,
        HighSpeedCraftNoAdditionalInformation,
        PilotVessel,
        SearchAndRescueVessel,
        Tug,
        PortTender,
        AntipollutionEquipment,
        LawEnforcement,
        SpareLocalVessel,
        SpareLocalVessel1,
        MedicalTransport,
        NoncombatantShipAccordingToRRResolutionNo18,
        PassengerAllShipsOfThisType,
        PassengerHazardousCategoryA,
        PassengerHazardousCategoryB,
        PassengerHazardousCategoryC,
        PassengerHazardousCategoryD,
        PassengerReservedForFutureUse,
        PassengerReservedForFutureUse1,
        PassengerReservedForFutureUse2,
        PassengerReservedForFutureUse3,
        PassengerNoAdditionalInformation,
        CargoAllShipsOfThisType,
        CargoHazardousCategoryA,
        CargoHazardousCategoryB,
        CargoHazardousCategoryC,
        CargoHazardousCategoryD,
        CargoReservedForFutureUse,
        CargoReservedForFutureUse1,
        CargoReservedForFutureUse2,
        CargoReservedForFutureUse3,
        CargoNoAdditionalInformation,
        TankerAllShipsOfThisType,
        TankerHazardousCategoryA,
        TankerHazardousCategoryB,
        TankerHazardousCategoryC,
        TankerHazardousCategoryD,
        TankerReservedForFutureUse,
        TankerReservedForFutureUse1,
        TankerReservedForFutureUse2,
        TankerReservedForFutureUse3,
        TankerNoAdditionalInformation,
        OtherTypeAllShipsOfThisType,
        OtherTypeHazardousCategoryA,
        OtherTypeHazardousCategoryB,
        OtherTypeHazardousCategoryC,
        OtherTypeHazardousCategoryD,
        OtherTypeReservedForFutureUse,
        OtherTypeReservedForFutureUse1,
        OtherTypeReservedForFutureUse2,
        OtherTypeReservedForFutureUse3,
        OtherTypeNoAdditionalInformation,
    }

    /// <summary>
    /// GivenByAutonomousMode is 0, Minutes10 is 1 and Seconds5 is 8. NextShorterReportingInterval
    /// is 9, NextLongerReportingInterval is 10, and Reserved1 to Reserved5 are 11 to 15. The number
    /// in a name such as Minutes10 is a duration, not the code.
    /// </summary>
    public enum ReportInterval
    {
        GivenByAutonomousMode = 0,
        Minutes10,
        Minutes6,
        Minutes3,
        Minuites1,
        Seconds30,
        Seconds15,
        Seconds10,
        Seconds5,
        NextShorterReportingInterval,
        NextLongerReportingInterval,
        Reserved1,
        Reserved2,
        Reserved3,
        Reserved4,
        Reserved5
    }

    public enum PositionAccuracy
    {
        Low = 0,
        High = 1
    }

    /// <summary>
    /// This has the same members and values as PositionAccuracy but is a separate type, so one
    /// cannot be passed where the other is expected without a cast.
    /// </summary>
    public enum Power
    {
        Low = 0,
        High = 1
    }

    /// <summary>
    /// Undefined is 0, GPS is 1 and Galileo is 8. NotUsed1 to NotUsed6 are 9 to 14, and
    /// InternalGNNS is 15.
    /// </summary>
    public enum PositionFixingDevice
    {
        Undefined = 0,
        GPS,
        GLONASS,
        GPSAndGLONASS,
        LoranC,
        Chayka,
        INS,
        Surveyed,
        Galileo,
        NotUsed1,
        NotUsed2,
        NotUsed3,
        NotUsed4,
        NotUsed5,
        NotUsed6,
        InternalGNNS
    }

    /// <summary>
    /// TxA_TxB_RxA_RxB is 0, TxA_RxA_RxB is 1, TxB_RxA_RxB is 2 and Reserved is 3.
    /// </summary>
    public enum TransmitMode
    {
        TxA_TxB_RxA_RxB = 0,
        TxA_RxA_RxB,
        TxB_RxA_RxB,
        Reserved
    }

    public enum RetransmitFlag
    {
        NoRetransmit = 0,
        Retransmit = 1
    }

    /// <summary>
    /// Because 0 is NotAvailable, an unassigned field reads as no information rather than as
    /// NotEngaged, which is 1.
    /// </summary>
    public enum SpecialManeuvreIndicator
    {
        NotAvailable = 0,
        NotEngaged,
        Engaged
    }

    public enum VirtualAtoNFlag
    {
        RealAtoN = 0,
        VirtualAtoN = 1
    }

    public enum RAIMFlag
    {
        NotInUse = 0,
        InUse = 1
    }

    /// <summary>
    /// UTCDirect is 0, UTCIndirect is 1, SyncedToBaseStation is 2 and SyncedToAnotherStation is 3.
    /// </summary>
    public enum SyncState
    {
        UTCDirect = 0,
        UTCIndirect,
        SyncedToBaseStation,
        SyncedToAnotherStation
    }
}
