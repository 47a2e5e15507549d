/*
 * Contract for a data source that exposes only its description text.
 */
using System;

namespace Alvetro.MGeodesy.EPSG

{
    public interface ISource
    {
        String Description { get; set; }
    }
}
