/*
 * Contract for a prime meridian: its longitude from Greenwich, its source description, and a unit
 * typed as the IUnit interface.
 */
using System;
using Tuple = System.ValueTuple;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IPrimeMeridian
    {
        Double GreenwichLongitude { get; set; }

        String Source { get; }
        IUnit Unit { get; set; }
    }
}
