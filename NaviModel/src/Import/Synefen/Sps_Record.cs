/*
 * Plain value record of line, station, easting, northing and depth, all doubles.
 */
namespace NaviModel.Import.Synefen
{
    public struct Sps_Record
    {
        public double LineNumber;
        public double StationNumber;
        public double Easting;
        public double Northing;
        public double Depth;
    }
}
