/*
 * Represents a Fusion 1 station as a name and a 3D position, reporting x, y and z as east, north
 * and vertical. Every station is reported as horizontally free and vertically fixed, whatever its
 * data.
 */
namespace Alvetro.GeodeticNetworks.Readers;

using Alvetro.Common.MGeometry;

public class GeodeticNetworkStationFusion1ReaderStation : IGeodeticNetworkStation
{
    readonly string stationName;

    readonly EVector3D position;

    public GeodeticNetworkStationFusion1ReaderStation(string stationName, EVector3D position)
    {
        // Stores a new EVector3D built from the argument rather than keeping the caller's
        // instance.
        this.position = new EVector3D(position);
        this.stationName = stationName;
    }

    public string StationName
    {
        get
        {
            return this.stationName;
        }
    }

    public double StationPositionEast
    {
        get
        {
            return this.position.x;
        }
    }
    public double StationPositionNorth
    {
        get
        {
            return this.position.y;
        }
    }
    public double StationPositionVertical
    {
        get
        {
            return this.position.z;
        }
    }

    public bool StationPositionFixed
    {
        get
        {
            return false;
        }
    }

    public bool StationVerticalFixed
    {
        get
        {
            return true;
        }
    }
}
