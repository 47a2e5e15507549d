/*
 * Adapts a Fusion 2 station record to the network station interface by copying its name and
 * position and deriving the two fixed flags from its state. The parameterless constructor leaves a
 * nameless station with NaN coordinates and nothing fixed, and the mapping constructor overwrites
 * those defaults.
 */
namespace Alvetro.GeodeticNetworks.Readers;
public class GeodeticNetworkFusion2ReaderStation : IGeodeticNetworkStation
{
    protected string stationName;
    protected double stationPositionEast;
    protected double stationPositionNorth;
    protected double stationPositionVertical;
    protected bool stationPositionFixed;
    protected bool stationVerticalFixed;

    public GeodeticNetworkFusion2ReaderStation()
    {
        this.stationName = string.Empty;
        this.stationPositionEast = double.NaN;
        this.stationPositionNorth = double.NaN;
        this.stationPositionVertical = double.NaN;
        this.stationPositionFixed = false;
        this.stationVerticalFixed = false;
    }

    public GeodeticNetworkFusion2ReaderStation(Readers.Fusion2.F2Stations.F2Station station)
        : this()
    {
        this.stationName = station.BeaconName;
        // Position x, y and z map to east, north and vertical, in that order.
        this.stationPositionEast = station.Position.x;
        this.stationPositionNorth = station.Position.y;
        this.stationPositionVertical = station.Position.z;
        // Each flag is true for exactly one state, so at most one can be set. Any other state
        // leaves the station free both horizontally and vertically.
        this.stationPositionFixed = station.State == Readers.Fusion2.F2Stations.StationState.UncalibratedFixedPosition;
        this.stationVerticalFixed = station.State == Readers.Fusion2.F2Stations.StationState.UncalibratedFixedDepth;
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
            return this.stationPositionEast;
        }
    }

    public double StationPositionNorth
    {
        get
        {
            return this.stationPositionNorth;
        }
    }

    public double StationPositionVertical
    {
        get
        {
            return this.stationPositionVertical;
        }
    }

    public bool StationPositionFixed
    {
        get
        {
            return this.stationPositionFixed;
        }
    }

    public bool StationVerticalFixed
    {
        get
        {
            return this.stationVerticalFixed;
        }
    }
}
