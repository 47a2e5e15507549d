/*
 * Enumerations that class coordinate reference systems as cartesian or geographic and name the
 * axis directions.
 */
namespace Alvetro.MGeodesy
{
    public enum CRSType : int
    {
        cartesian = 0,
        geographic = 1
    }

    public enum AxisOrientation : int
    {
        east = 0,
        north = 1,
        x = 2,
        y = 3,
        up = 4,
        down = 5,
    }
}
