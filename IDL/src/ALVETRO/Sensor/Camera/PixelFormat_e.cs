/*
 * Camera pixel orderings; zero, the enum default, marks an unknown format.
 */
namespace IDL.ALVETRO.Sensor.Camera
{
    public enum PixelFormat_e
    {
        PIXELFORMAT_UNKNOWN = 0,
        RGB = 1,
        BGR = 2
    }
}
