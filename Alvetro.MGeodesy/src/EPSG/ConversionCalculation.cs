using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Base for projection calculators. Each instance is bound to one ellipsoid and conversion
    /// through Setup. The _deg and _m members work in degrees and metres; the unsuffixed members
    /// work in radians.
    /// </summary>
    public abstract class ConversionCalculation : IConversionCalculation
    {
        /// <summary>
        /// local algorithm for conversion between geographic and project coordinates
        /// </summary>
        protected ConversionCalculation() {}
        /// <summary>
        /// Setup the environment for a specific conversion object.
        /// </summary>
        /// <param name="myEllipsoid">Ellipsoid used for geographic coordinates</param>
        /// <param name="myConversion">Concrete setup parameters</param>
        /// <param name="requestedEngine">invitation to use this computation engine if specified</param>
        public abstract bool Setup(Ellipsoid myEllipsoid, Conversion myConversion, ComputationEngine requestedEngine);
        /// <summary>
        /// Evaluate the 2D direct coordinate conversion
        /// </summary>
        /// <param name="en_m">Projection coordinates</param>
        /// <returns>2D Geographic coordinates in the order {lon, lat}</returns>
        public abstract EVector2D EN2LonLat_deg(EVector2D en_m) ;
        /// <summary>
        /// Evaluate the 3D direct coordinate conversion
        /// </summary>
        /// <param name="en_m">Projection coordinates</param>
        /// <returns>3D Geographic coordinates in the order {lon, lat, h}</returns>
        public abstract EVector3D EN2LonLat_deg(EVector3D en_m);
        /// <summary>
        /// Evaluate the 2D reverse coordinate conversion
        /// </summary>
        /// <param name="lonlat_deg">Geographic coordinates in the order {lon, lat}</param>
        /// <returns>2D Projection coordinates</returns>
        public abstract EVector2D LonLat2EN_m(EVector2D lonlat_deg);
        /// <summary>
        /// Evaluate the 3D reverse coordinate conversion
        /// </summary>
        /// <param name="lonlat_deg">Geographic coordinates in the order {lon, lat, h}</param>
        /// <returns>3D Projection coordinates</returns>
        public abstract EVector3D LonLat2EN_m(EVector3D lonlat_deg);
        /// <summary>
        /// Evaluate the meridian convergence in this position
        /// </summary>
        /// <param name="lonLat_deg">lon/lat vector in radians</param>
        /// <returns>meridian convergence in this position given in radians</returns>
        public abstract double MeridianConvergence(EVector3D lonLat_deg);
        /// <summary>
        /// Evaluate the point scale factor in this position
        /// </summary>
        /// <param name="lonLat_deg">lon/lat vector in radians</param>
        /// <returns>point scale factor in this position given in normal scalar</returns>
        public abstract double PointScaleFactor(EVector3D lonLat_deg);
        /// <summary>
        /// Evaluate the 2D direct coordinate conversion
        /// </summary>
        /// <param name="en_m">Projection coordinates</param>
        /// <returns>2D Geographic coordinates in the order {lon, lat}</returns>
        public abstract EVector2D EN2LonLat(EVector2D en_m);
        /// <summary>
        /// Evaluate the 3D direct coordinate conversion
        /// </summary>
        /// <param name="en_m">Projection coordinates</param>
        /// <returns>3D Geographic coordinates in the order {lon, lat, h}</returns>
        public abstract EVector3D EN2LonLat(EVector3D en_m);
        /// <summary>
        /// Evaluate the 2D reverse coordinate conversion
        /// </summary>
        /// <param name="lonlat_rad">Geographic coordinates in the order {lon, lat}</param>
        /// <returns>2D Projection coordinates</returns>
        public abstract EVector2D LonLat2EN(EVector2D lonlat_rad) ;
        /// <summary>
        /// Evaluate the 3D reverse coordinate conversion
        /// </summary>
        /// <param name="lonlat_rad">Geographic coordinates in the order {lon, lat, h}</param>
        /// <returns>3D Projection coordinates</returns>
        public abstract EVector3D LonLat2EN(EVector3D lonlat_rad);
        /// <summary>
        /// Evaluate the meridian convergence in this position
        /// </summary>
        /// <param name="lonLat_rad">lon/lat vector in radians</param>
        /// <returns>meridian convergence in this position given in radians</returns>
        public abstract double Convergence(EVector3D lonLat_rad);
        /// <summary>
        /// Evaluate the point scale factor in this position
        /// </summary>
        /// <param name="lonLat_rad">lon/lat vector in radians</param>
        /// <returns>point scale factor in this position given in normal scalar</returns>
        public abstract double ScaleFactor(EVector3D lonLat_rad);
    }
}
