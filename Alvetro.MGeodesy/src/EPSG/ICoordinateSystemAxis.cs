/*
 * Contract for one coordinate system axis: abbreviation, place in the coordinate order,
 * orientation text and unit.
 */
using System;
using Alvetro.MGeodesy.Definitions;


namespace Alvetro.MGeodesy.EPSG
{
    public interface ICoordinateSystemAxis
    {
        String Abbreviation { get; set; }

        Int32 CoordinateOrder { get; set; }

        String Orientation { get; set; }

        Unit Unit { get; set; }
    }
}
