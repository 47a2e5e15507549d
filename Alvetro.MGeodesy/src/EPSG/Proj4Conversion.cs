/*
 * Supplies the conversion-calculator overrides without computing anything. Setup returns false,
 * every point conversion in both the degree-suffixed and the plain-named forms returns null, and
 * convergence and scale-factor queries return 0. Both constructors simply forward their inputs to
 * Setup.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Geometry;

namespace Alvetro.MGeodesy.EPSG
{
    public class Proj4Conversion : ConversionCalculation
    {
        /// <summary>
        /// Takes the ellipsoid from the base CRS and the conversion from this CRS itself. Setup's
        /// return value is discarded.
        /// </summary>
        public Proj4Conversion(CoordinateReferenceSystem myCRS)
        {
            Setup(myCRS.BaseCRS.Ellipsoid, myCRS.Conversion);
        }

        public Proj4Conversion(Ellipsoid myEllipsoid, Conversion myConversion)
        {
            Setup(myEllipsoid, myConversion);
        }

        /// <summary>
        /// Returns false whatever ellipsoid, conversion or engine is passed, so a caller checking
        /// the result always sees a failed setup.
        /// </summary>
        public override bool Setup(Ellipsoid myEllipsoid, Conversion myConversion, Definitions.ComputationEngine requestedEngine = Definitions.ComputationEngine.MGeodesy)
        {
            return false;
        }

        public override EVector2D EN2LonLat_deg(EVector2D en_m)
        {
            return null;
        }
        public override EVector3D EN2LonLat_deg(EVector3D en_m)
        {
            return null;
        }
        public override EVector2D LonLat2EN_m(EVector2D lonlat_deg)
        {
            return null;
        }
        public override EVector3D LonLat2EN_m(EVector3D lonlat_deg)
        {
            return null;
        }
        public override double MeridianConvergence(EVector3D lonlat_deg)
        {
            return 0;
        }
        public override double PointScaleFactor(EVector3D lonlat_deg)
        {
            return 0;
        }

        public override EVector2D EN2LonLat(EVector2D en_m)
        {
            return null;
        }
        public override EVector3D EN2LonLat(EVector3D en_m)
        {
            return null;
        }
        public override EVector2D LonLat2EN(EVector2D lonlat_deg)
        {
            return null;
        }
        public override EVector3D LonLat2EN(EVector3D lonlat_deg)
        {
            return null;
        }
        public override double Convergence(EVector3D lonlat_deg)
        {
            return 0;
        }
        public override double ScaleFactor(EVector3D lonlat_deg)
        {
            return 0;
        }
    }
}
