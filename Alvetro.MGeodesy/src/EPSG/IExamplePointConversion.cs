/*
 * Contract for a named, numbered example conversion whose coordinates are value tuples, because
 * Tuple is aliased to System.ValueTuple here.
 */
using System;
using System.Collections.Generic;
using Tuple = System.ValueTuple;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IExamplePointConversion
    {
        List<Tuple<Int32, Double, Double, Double>> Coordinates { get; set; }
        String Name { get; set; }
        Int32 Number { get; set; }

    }
}
