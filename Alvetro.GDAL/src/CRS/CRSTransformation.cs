/*
 * Builds an OSR coordinate transformation between a source and a target spatial reference, each
 * created from WKT that a CRSReference produces, and keeps the transformer and both references as
 * fields.
 */
using OSGeo.OSR;
using System.Linq;

namespace Alvetro.GDAL.CRS
{
    public class CRSTransformation
    {
        OSGeo.OSR.CoordinateTransformation transformer;
        OSGeo.OSR.SpatialReference from;
        OSGeo.OSR.SpatialReference to;

        public CRSTransformation()
        {
            // GDAL and OGR are configured before any OSR object is created here; the WKT
            // constructor does not do this itself.
            GdalConfiguration.ConfigureGdal();
            GdalConfiguration.ConfigureOgr();
            from = new OSGeo.OSR.SpatialReference(string.Empty);
            to = new OSGeo.OSR.SpatialReference(string.Empty);
            transformer = new CoordinateTransformation(from, to);
        }

        public CRSTransformation(CRSReference fromCRS, CRSReference toCRS)
        {
            from = new OSGeo.OSR.SpatialReference(fromCRS.ToWkt());
            to = new OSGeo.OSR.SpatialReference(toCRS.ToWkt());
            transformer = new CoordinateTransformation(from, to);
        }

        public static bool Transform()
        {
            return true;
        }
    }
}
