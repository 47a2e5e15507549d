/*
 * Contract for one conversion parameter: its parameter code, unit and numeric value.
 */
using System;
using Tuple = System.ValueTuple;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IParameter
    {
        ParameterCode Code { get; set; }
        Unit Unit { get; set; }
        Double Value { get; set; }
    }
}
