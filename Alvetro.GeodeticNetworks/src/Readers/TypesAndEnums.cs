/*
 * Declares the observation measurement kinds and source formats that the geodetic network readers
 * handle.
 */
namespace Alvetro.GeodeticNetworks.Readers
{
    public enum ObservationTypes
    {
        OWT_s,
        TWT_s,
        Range_m
    }

    public enum ReaderTypes
    {
        NotSupported,
        Fusion1Db,
        Fusion2Xml
    }
}
