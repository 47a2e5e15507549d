/*
 * Prefix kinds for special GUIDs, numbered from 1, so zero is not a named prefix.
 */
namespace NaviModel
{
    public enum SpecialGuidPrefix
    {
        NavipacConnectionObject = 1,
        Anchor = 2,
        IntendedPosition = 3,
        AISObject = 4,
        ProposedAnchor = 5,
        NaviScanVehicle = 6,
        VesselSimulator = 7,
    }
}
