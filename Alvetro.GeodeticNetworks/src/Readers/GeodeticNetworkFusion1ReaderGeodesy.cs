/*
 * Returns the coordinate reference system text of a Fusion 1 reader, or null when either the
 * reader or its CRS object is null.
 */
namespace Alvetro.GeodeticNetworks.Readers;

public class GeodeticNetworkFusion1ReaderGeodesy : IGeodeticNetworkGeodesy
{
    private readonly SonarDyneFusion.FusionReader? fusionReader;

    public GeodeticNetworkFusion1ReaderGeodesy(SonarDyneFusion.FusionReader? fusionReader)
    {
        this.fusionReader = fusionReader;
    }

    public string? GetCrsInfoString()
    {
        return this.fusionReader?.GetCRS()?.ToString();
    }
}
