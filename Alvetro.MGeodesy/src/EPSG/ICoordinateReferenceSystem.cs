/*
 * Contract for a coordinate reference system that links its datum, ellipsoid, prime meridian,
 * coordinate system and conversion, and that can point to a base CRS or to horizontal and vertical
 * component CRSs.
 */
using System;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public interface ICoordinateReferenceSystem : IGeodesyObject
    {
        String Source { get; }
        CoordinateReferenceSystem BaseCRS { get; set; }
        Conversion Conversion { get; set; }
        CoordinateSystem CoordinateSystem { get; set; }
        Datum Datum { get; set; }
        Boolean Deprecated { get; set; }
        Ellipsoid Ellipsoid { get; set; }
        CoordinateReferenceSystem HorizontalCRS { get; set; }
        PrimeMeridian PrimeMeridian { get; set; }
        GeodeticObject Type { get; set; }
        CoordinateReferenceSystem VerticalCRS { get; set; }
    }
}
