/*
 * Code and name that every interface extending this one shares.
 */
using System;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IGeodesyObject
    {
        Int32 Code { get; set; }
        String Name { get; set; }
    }
}
