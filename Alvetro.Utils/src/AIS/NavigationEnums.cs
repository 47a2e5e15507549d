/*
 * Names the codes of two AIS message fields: navigational status (4 bits, 0 to 15) and
 * aid-to-navigation type (5 bits, 0 to 31). Each member's value is the transmitted code, so a
 * decoded integer casts straight to the enum and back.
 */
namespace Alvetro.Utils.AIS
{
    /// <summary>
    /// Navigational status of a position report (4 bits, ITU-R M.1371): the value is the code.
    /// </summary>
    public enum NavigationalStatus
    {
        /// <summary>
        /// Value 0 is also default(NavigationalStatus), so a status field that was never set reads
        /// as under way rather than NotDefined.
        /// </summary>
        UnderWayUsingEngine = 0,
        AtAnchor = 1,
        NotUnderCommand = 2,
        RestrictedManoeuverability = 3,
        ConstrainedByHerDraught = 4,
        Moored = 5,
        Aground = 6,
        EngagedInFishing = 7,
        UnderWaySailing = 8,
        ReservedForHighSpeedCraft = 9,
        ReservedForWingInGround = 10,
        PowerDrivenVesselTowingAstern = 11,
        PowerDrivenVesselPushingAheadOrTowingAlongside = 12,
        Reserved = 13,
        AisSartActive = 14,
        /// <summary>
        /// 15 is the largest 4-bit value, so the members cover every possible code.
        /// </summary>
        NotDefined = 15
    }

    /// <summary>
    /// Type of an aid to navigation (message 21, 5 bits, ITU-R M.1371): the value is the code.
    /// </summary>
    public enum TypeOfAtoN
    {
        NotSpecified = 0,
        ReferencePoint = 1,
        Racon = 2,
        FixedStructureOffShore = 3,
        Spare = 4,
        LightWithoutSectors = 5,
        LightWithSectors = 6,
        LeadingLightFront = 7,
        LeadingLightRear = 8,
        BeaconCardinalN = 9,
        BeaconCardinalE = 10,
        BeaconCardinalS = 11,
        BeaconCardinalW = 12,
        BeaconPortHand = 13,
        BeaconStarboardHand = 14,
        BeaconPreferredChannelPortHand = 15,
        BeaconPreferredChannelStarboardHand = 16,
        BeaconIsolatedDanger = 17,
        BeaconSafeWater = 18,
        BeaconSpecialMark = 19,
        CardinalMarkN = 20,
        CardinalMarkE = 21,
        CardinalMarkS = 22,
        CardinalMarkW = 23,
        PortHandMark = 24,
        StarboardHandMark = 25,
        PreferredChannelPortHand = 26,
        PreferredChannelStarboardHand = 27,
        IsolatedDanger = 28,
        SafeWater = 29,
        SpecialMark = 30,
        /// <summary>
        /// 31 is the largest 5-bit value, so the members cover every possible code, with 4 named
        /// Spare.
        /// </summary>
        LightVesselLanbyRigs = 31
    }
}
