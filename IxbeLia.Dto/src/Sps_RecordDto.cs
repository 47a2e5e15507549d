/*
 * Mutable struct of five public doubles, copied by value on assignment, so changing a copy leaves
 * the original unchanged.
 */
namespace IxbeLia.Dto
{
    public struct Sps_RecordDto
    {
        public double LineNumber;
        public double StationNumber;
        public double Easting;
        public double Northing;
        public double Depth;
    }
}
