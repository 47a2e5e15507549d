/*
 * Holds the Fusion2 range observation record: the two station names, a UTC time and the measured
 * values, which Fusion2XmlReader fills. When an attribute is missing, the reader supplies NaN, an
 * empty name or DateTime.MinValue. The record is turned into a
 * GeodeticNetworkFusion2ReaderObservationMeasurement for the network code.
 */
namespace Alvetro.GeodeticNetworks.Readers.Fusion2;

using System;

/// <summary>
/// The range observations between beacons of a Fusion 2 network export.
/// </summary>
public class F2Observations
{
    public class F2Observation
    {
        /// <summary>
        /// Seven doubles are passed by position with no check, so two arguments can be swapped and
        /// the code still compiles.
        /// </summary>
        public F2Observation(string name, string stationSource, string stationDestination, DateTime timeStampUtc,
            double rawTwt_s, double tatCorrectedTwt_s, double range_m, double turnaroundTime_ms, double soundVelocity_mps, double estimate_m)
        {
            Name = name;
            StationSource = stationSource;
            StationDestination = stationDestination;
            TimeStampUtc = timeStampUtc;
            RawTwt_s = rawTwt_s;
            TatCorrectedTwt_s = tatCorrectedTwt_s;
            Range_m = range_m;
            TurnaroundTime_ms = turnaroundTime_ms;
            SoundVelocity_mps = soundVelocity_mps;
            Estimate_m = estimate_m;
        }

        public string Name { get; }
        public string StationSource { get; }
        public string StationDestination { get; }
        public DateTime TimeStampUtc { get; }
        /// <summary>Two-way travel times in seconds, as measured and corrected for the turnaround time.</summary>
        public double RawTwt_s { get; }
        public double TatCorrectedTwt_s { get; }
        public double Range_m { get; }
        public double TurnaroundTime_ms { get; }
        public double SoundVelocity_mps { get; }
        /// <summary>The observation's estimated error in metres.</summary>
        public double Estimate_m { get; }

        /// <summary>
        /// Drops Name, StationSource and StationDestination, so the measurement alone does not say
        /// which station pair it came from. It passes the values in the same order as this
        /// constructor.
        /// </summary>
        public GeodeticNetworkFusion2ReaderObservationMeasurement toGeodeticNetworkFusion2ReaderObservationMeasurement()
        {
            return new GeodeticNetworkFusion2ReaderObservationMeasurement(TimeStampUtc, RawTwt_s, TatCorrectedTwt_s, Range_m, TurnaroundTime_ms, SoundVelocity_mps, Estimate_m);
        }
    }
}
