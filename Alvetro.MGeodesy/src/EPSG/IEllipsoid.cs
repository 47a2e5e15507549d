/*
 * Contract for an ellipsoid whose semi-major axis can be set, while inverse flattening and
 * semi-minor axis are read-only.
 */
using System;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IEllipsoid
    {
        String Source { get; }
        String Name { get; set; }
        Byte Definition { get; set; }
        Double InverseFlattening { get; }
        Double SemiMajor { get; set; }
        Double SemiMinor { get; }
        GeodeticObject Type { get; set; }
        Unit Unit { get; set; }
    }
}
