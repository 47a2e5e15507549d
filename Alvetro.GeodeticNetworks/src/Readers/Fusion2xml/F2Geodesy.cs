namespace Alvetro.GeodeticNetworks.Readers.Fusion2xml;

/// <summary>
/// The Geodesy element of a Fusion 2 network export: the export's coordinate reference systems as
/// EPSG codes.
/// </summary>
public class F2Geodesy
{
    public F2Geodesy(F2GeodesyEPSG geodesyAsEPSG)
    {
        GeodesyAsEPSG = geodesyAsEPSG;
    }

    public F2GeodesyEPSG GeodesyAsEPSG { get; }
}

public class F2GeodesyEPSG
{
    public F2GeodesyEPSG(int geodesyCode, int projectedCRSCode)
    {
        GeodesyCode = geodesyCode;
        ProjectedCRSCode = projectedCRSCode;
    }

    /// <summary>EPSG code of the geodetic (geographic) system.</summary>
    public int GeodesyCode { get; }

    /// <summary>EPSG code of the projected system the station positions are given in.</summary>
    public int ProjectedCRSCode { get; }
}
