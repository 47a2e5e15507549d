/*
 * Contract for a coordinate system: its axes, number of dimensions, unit, type and data source.
 */
using System;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public interface ICoordinateSystem : IGeodesyObject
    {
        CoordinateSystemAxis[] Axis { get; set; }
        Int32 Dimensions { get; set; }
        Source Source { get; set; }
        GeodeticObject Type { get; set; }
        Unit Unit { get; set; }
    }
}
