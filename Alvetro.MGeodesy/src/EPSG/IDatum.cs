/*
 * Contract for a datum giving its source description, realisation epoch and type.
 */
using System;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IDatum
    {
        String Source { get; }
        DateTime RealisationEpoch { get; set; }
        GeodeticObject Type { get; set; }
    }
}
