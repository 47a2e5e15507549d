namespace Alvetro.GeodeticNetworks.Readers.Fusion2;

using Alvetro.Common.MGeometry;

/// <summary>
/// The stations (beacons) of a Fusion 2 network export.
/// </summary>
public class F2Stations
{
    /// <summary>
    /// Calibration state of a beacon in Fusion 2; the fixed states say which part of its position
    /// the network holds fixed.
    /// </summary>
    public enum StationState
    {
        Uncalibrated,
        UncalibratedFixedPosition,
        UncalibratedFixedDepth,
        Calibrated,
    }

    public class F2Station
    {
        public F2Station(string beaconName, EVector3D position, StationState state)
        {
            BeaconName = beaconName;
            Position = position;
            State = state;
        }

        public string BeaconName { get; }

        /// <summary>Easting, northing and depth in metres.</summary>
        public EVector3D Position { get; }

        public StationState State { get; }
    }
}
