/*
 * Coordinate source choices with distinct bit values 1 to 16, so they can be ORed into a mask,
 * e.g. Runlines|Tracks = 12.
 */
namespace NaviModel
{
    public enum CoordinateSelection
    {
        Coordinates = 1,
        Target = 2,
        Runlines = 4,
        Tracks = 8,
        Waypoints = 16,
    }
}
