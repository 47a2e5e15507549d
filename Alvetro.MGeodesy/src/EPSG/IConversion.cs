/*
 * Contract for a projection conversion: its method, parameter list and deprecation flag, with
 * CheckParameters deriving the UTM flag and zone that IsUTM and UTM_Zone expose.
 */
using System;
using System.Collections.Generic;
using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IConversion : IGeodesyObject
    {
        String Source { get; }
        MethodCode Method { get; set; }
        List<ConversionParameter> Parameters { get; set; }
        Boolean Deprecated { get; set; }
        bool IsUTM { get; }
        void CheckParameters();
        byte UTM_Zone { get; }
    }
}
