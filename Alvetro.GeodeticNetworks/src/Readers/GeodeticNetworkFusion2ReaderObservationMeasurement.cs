using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Alvetro.GeodeticNetworks.Readers
{
    ///<inheritdoc/>
    [Serializable]
    public class GeodeticNetworkFusion2ReaderObservationMeasurement : ESerializable, IGeodeticNetworkObservationMeasurement
    {
        /// <summary>
        /// Creates an instance of the <see cref="IGeodeticNetworkObservationMeasurement"/> using the Fusion 2 xml file source.
        /// </summary>
        public GeodeticNetworkFusion2ReaderObservationMeasurement() : base()
        {
            // NaN marks a value the export did not supply; HasTravelTime and HasRange test for it,
            // so use NaN rather than zero for missing numbers.
            timeStampUtc = DateTime.MinValue;
            obsRawTwt_s = double.NaN;
            obsTATCorrectedTwt_s = double.NaN;
            obsRange_m = double.NaN;
            turnaroundTime_ms = double.NaN;
            soundVelocity_mps = double.NaN;
            defaultError_m = double.NaN;
        }

        /// <summary>
        /// Creates an instance of the <see cref="IGeodeticNetworkObservationMeasurement"/> using parameters.
        /// </summary>
        public GeodeticNetworkFusion2ReaderObservationMeasurement(
            DateTime timeStampUtc,
            double obsRawTwt_s,
            double obsTATCorrectedTwt_s,
            double obsRange_m,
            double turnaroundTime_ms,
            double soundVelocity_mps,
            double defaultError_m) : this()
        {
            // Values are stored as given, with no range or NaN checks; a NaN argument makes the
            // matching Has* property false.
            this.timeStampUtc = timeStampUtc;
            this.obsRawTwt_s = obsRawTwt_s;
            this.obsTATCorrectedTwt_s = obsTATCorrectedTwt_s;
            this.obsRange_m = obsRange_m;
            this.turnaroundTime_ms = turnaroundTime_ms;
            this.soundVelocity_mps = soundVelocity_mps;
            this.defaultError_m = defaultError_m;
        }

        ///<inheritdoc/>
        public bool HasTravelTime
        {
            // Both two-way times must be present; one NaN is enough to report no travel time.
            get { return !double.IsNaN(obsRawTwt_s) && !double.IsNaN(obsTATCorrectedTwt_s); }
        }

        ///<inheritdoc/>
        public bool HasRange
        {
            get { return !double.IsNaN(obsRange_m); }
        }

        ///<summary>Returns the estimated observation travel time in [OWT s]. </summary>
        public double GetObservationRawOwt_s()
        {
            // Stored times are two-way, so halving gives one-way: a 0.2 s two-way time returns 0.1
            // s. NaN stays NaN.
            return obsRawTwt_s * 0.5;
        }

        ///<summary>Returns the estimated observation TAT corrected travel time in [OWT s]. </summary>
        public double GetObservationTATCorrectedOwt_s()
        {
            return obsTATCorrectedTwt_s * 0.5;
        }

        //From Fusion 2 software. Obs Residual.
        protected DateTime timeStampUtc = DateTime.MinValue;

        ///<inheritdoc/>
        public DateTime TimeStampUtc { get { return timeStampUtc; } }

        //From Fusion 2 software. Obs Residual.
        protected double obsRawTwt_s = double.NaN;

        ///<inheritdoc/>
        public double ObservationRaw_s { get { return obsRawTwt_s; } }

        //From Fusion 2 software. Estimated
        protected double obsTATCorrectedTwt_s = double.NaN;

        ///<inheritdoc/>
        public double ObservationTATCorrected_s { get { return obsTATCorrectedTwt_s; } }

        //From Fusion 2 software. V * OWT. (~V * TWT * 0.5)
        protected double obsRange_m = double.NaN;

        ///<inheritdoc/>
        public double ObservationRange_m { get { return obsRange_m; } }

        //From Fusion 2 software. Assumed Turnaround Time
        protected double turnaroundTime_ms = double.NaN;

        ///<inheritdoc/>
        public double TurnaroundTime { get { return turnaroundTime_ms; } }

        //From Fusion 2 software. Nb: For some reason this is reference sound velocity in the observation export.
        protected double soundVelocity_mps = double.NaN;

        ///<inheritdoc/>
        public double SoundVelocity_mps { get { return soundVelocity_mps; } }

        //From Fusion 2 software. Obs Estimate
        protected double defaultError_m = double.NaN;

        ///<inheritdoc/>
        public double DefaultError_m { get { return defaultError_m; } }

        #region ESerializable

        ///<inheritdoc/>
        public void Serialize(ESerializer ser)
        {
            // The tag names and NaN or MinValue defaults form the saved format; renaming a tag
            // stops older saved data from loading into that field.
            ser.SerializeDateTime(ref timeStampUtc, "ObsDateTime", DateTime.MinValue);
            ser.SerializeDouble(ref obsRawTwt_s, "ObsCorrectedRaw", double.NaN);
            ser.SerializeDouble(ref obsTATCorrectedTwt_s, "ObsCorrectedTAT", double.NaN);
            ser.SerializeDouble(ref obsRange_m, "ObsRange", double.NaN);
            ser.SerializeDouble(ref turnaroundTime_ms, "ObsTurnAroundTime", double.NaN);
            ser.SerializeDouble(ref soundVelocity_mps, "ObsSoundVelocity", double.NaN);
            ser.SerializeDouble(ref defaultError_m, "ObsDefaultError", double.NaN);
        }
        ///<inheritdoc/>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        ///<inheritdoc/>
        public string GetTypeName()
        {
            return s_GetTypeName();
        }
        ///<inheritdoc/>
        public static string s_GetTypeName()
        {
            // Kept as a literal rather than nameof so that renaming the class does not change the
            // type name written with saved data.
            return "GeodeticNetworkFusion2ReaderObservationMeasurement";
        }
        #endregion

        public override string ToString()
        {
            // The header list is built but not returned; only the values are joined below.
            List<string> headerItems = new List<string>() { "Date Time", "Observation Time [OWT s]", "TAT [ms]", "S.V. [m/s]" };

            // "hh" is the 12-hour clock with no AM/PM marker, so 13:05 prints as 01:05. The
            // numeric formats use the current culture, so the decimal separator can vary by
            // machine.
            List<string> values = new List<string>() { TimeStampUtc.ToString("yyyy/MM/dd hh:mm:ss.fff", CultureInfo.InvariantCulture), GetObservationTATCorrectedOwt_s().ToString("F8") + "s", TurnaroundTime.ToString("F0") + "ms", SoundVelocity_mps.ToString("F2") + "m/s" };

            string separator = " | ";
            // Aggregate joins the four values with " | " and needs a non-empty list, which is
            // always the case here.
            return values.Aggregate((i, j) => i + separator + j);
        }
    }
}
