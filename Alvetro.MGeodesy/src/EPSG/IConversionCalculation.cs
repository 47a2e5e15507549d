/*
 * Contract for a projection calculator: Setup binds an ellipsoid, a conversion and an engine and
 * reports success as a bool, and the other methods convert between easting/northing in metres and
 * longitude/latitude and give meridian convergence and point scale factor.
 */
using System;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using static Alvetro.MGeodesy.Definitions.MethodCode;
using static Alvetro.MGeodesy.Definitions.ParameterCode;

namespace Alvetro.MGeodesy.EPSG
{
    public interface IConversionCalculation
    {
        bool Setup(Ellipsoid myEllipsoid, Conversion myConversion, ComputationEngine requestedEngine);
        EVector2D EN2LonLat_deg(EVector2D en_m);
        EVector3D EN2LonLat_deg(EVector3D en_m);
        EVector2D LonLat2EN_m(EVector2D lonlat_deg);
        EVector3D LonLat2EN_m(EVector3D lonlat_deg);
        Double MeridianConvergence(EVector3D lonLat_deg);
        Double PointScaleFactor(EVector3D lonLat_deg);
        /// <summary>
        /// Going by their parameter names, the unsuffixed overloads take geographic angles in
        /// radians, while the _deg overloads take degrees.
        /// </summary>
        EVector2D EN2LonLat(EVector2D en_m);
        EVector3D EN2LonLat(EVector3D en_m);
        EVector2D LonLat2EN(EVector2D lonlat_rad);
        EVector3D LonLat2EN(EVector3D lonlat_rad);
        Double Convergence(EVector3D lonLat_rad);
        Double ScaleFactor(EVector3D lonLat_rad);
    }
}
