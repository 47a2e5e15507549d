/*
 * Adapts a Fusion2 XML reader to IGeodeticNetworkGeodesy by reading the network's geodesy and
 * turning its EPSG projected CRS code into WKT text.
 */
using Alvetro.GDAL.CRS;
using Alvetro.GeodeticNetworks.Readers.Fusion2;
using Alvetro.GeodeticNetworks.Readers.Fusion2xml;


namespace Alvetro.GeodeticNetworks.Readers
{
    public class GeodeticNetworkFusion2ReaderGeodesy : IGeodeticNetworkGeodesy
    {
        Fusion2XmlReader reader;
        public GeodeticNetworkFusion2ReaderGeodesy(Fusion2XmlReader reader)
        {
            this.reader = reader;
        }

        public string GetCrsInfoString()
        {
            // Geodesy is read again from the reader on every call, since nothing is cached.
            F2Geodesy geodesy = reader.GetGeodesy();
            CRSReference crs = new CRSReference(geodesy.GeodesyAsEPSG.GeodesyCode);
            string wkt1 = crs.ToWkt();
            // Returned WKT comes from the projected CRS code.
            return new CRSReference(geodesy.GeodesyAsEPSG.ProjectedCRSCode).ToWktPretty(false);
        }
    }
}
