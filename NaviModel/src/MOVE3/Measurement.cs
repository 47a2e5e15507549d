/*
 * Represents one observation both as a range and as a one-way travel time, tied together by a
 * sound velocity: the corrected one-way time is range divided by sound velocity, and the raw time
 * adds the turnaround time, converted from milliseconds to seconds. A Measurement is built empty
 * with NaN fields, copied from any IGeodeticNetworkObservationMeasurement, or derived from a
 * total-station distance through a sound-velocity converter. Setting the range, turnaround time or
 * sound velocity recomputes both times, and ExposeGui lets a Handler edit the range and its error
 * through the same setters. Serialize stores every field by name; MeasurementDistance changes only
 * what ExposeGui shows and applies, and MeasurementTravelTime keeps the base behaviour.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.GeodeticNetworks.Readers;
using NaviModel.MOVE3.SoundVelocity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NaviModel.MOVE3
{

    public class Measurement : Host, IGeodeticNetworkObservationMeasurement, ESerializable
    {
        /// <summary>
        /// DateTime.MinValue until set; copying, the total-station constructor and accepted GUI
        /// edits set it.
        /// </summary>
        protected DateTime timeStampUtc;
        /// <summary>
        /// Raw one-way travel time in seconds, including the turnaround time.
        /// </summary>
        protected Double observationRaw_s;
        /// <summary>
        /// One-way travel time in seconds without the turnaround time; this is the value the
        /// containers pass on as the travel time.
        /// </summary>
        protected Double observationTATCorrected_s;
        protected Double observationRange_m;
        /// <summary>
        /// Turnaround time in milliseconds, unlike the times, which are in seconds; it starts at 0,
        /// so an unset value leaves the raw time equal to the corrected time.
        /// </summary>
        protected Double turnaroundTime_ms;
        protected Double soundVelocity_mps;

        // Only fill with measurement error standard deviation (EN) or (XYZ)
        protected Double defaultError_m;

        /// <summary>
        /// Every value starts as NaN and the time stamp as MinValue, so HasRange and HasTravelTime
        /// report false until values are filled in.
        /// </summary>
        public Measurement(): base()
        {
            timeStampUtc = DateTime.MinValue;
            observationRaw_s = Double.NaN;
            observationTATCorrected_s = Double.NaN;
            observationRange_m = Double.NaN;
            turnaroundTime_ms = 0;
            soundVelocity_mps = Double.NaN;
            defaultError_m = Double.NaN;
        }

        /// <summary>
        /// Copies every field through the interface without recomputing, so the times stay as the
        /// source holds them even when they do not match range and sound velocity.
        /// </summary>
        public Measurement(IGeodeticNetworkObservationMeasurement measurement) : this()
        {
            this.timeStampUtc = measurement.TimeStampUtc;
            this.observationRaw_s = measurement.GetObservationRawOwt_s();
            this.observationTATCorrected_s = measurement.GetObservationTATCorrectedOwt_s();
            this.observationRange_m = measurement.ObservationRange_m;
            this.turnaroundTime_ms = measurement.TurnaroundTime;
            this.soundVelocity_mps = measurement.SoundVelocity_mps;
            this.defaultError_m = measurement.DefaultError_m;
        }

        /// <summary>
        /// The time stamp is the current UTC time and the reading distance becomes the range;
        /// without a converter the times and the sound velocity stay NaN.
        /// </summary>
        public Measurement(TPSTotalStationObservation measurement, ISoundVelocityConverter svConverter, EVector3D posFrom, EVector3D posTo): this()
        {
            timeStampUtc = DateTime.Now.ToUniversalTime();
            Double tempRange = measurement.ReadingDistance;
            Double tempRawOwt = Double.NaN;
            if (svConverter != null)
            {
                tempRawOwt = svConverter.CalcOwtFromRange(posFrom, posTo, tempRange);
            }
            this.observationRaw_s = tempRawOwt;
            // The turnaround time is 0 here, so the raw and corrected times are equal.
            observationTATCorrected_s = tempRawOwt;
            observationRange_m = tempRange;
            turnaroundTime_ms = 0.0;
            soundVelocity_mps = Double.NaN;
            // The sound velocity is derived back from range and time, e.g. 15 m over 0.01 s gives
            // 1500 m/s; a NaN time leaves it NaN.
            if (!Double.IsNaN(tempRawOwt))
            {
                soundVelocity_mps = tempRange / tempRawOwt;
            }
            this.defaultError_m = measurement.SdAbsDistance;
        }

        public void SetTimeStampUtc(DateTime newTime)
        {
            this.timeStampUtc = newTime;
        }

        public void SetDefaultError(Double newSdError_m)
        {
            this.defaultError_m = newSdError_m;
        }

        /// <summary>
        /// Changing the range recomputes both travel times but never the sound velocity.
        /// </summary>
        public void SetRange(Double newRange_m)
        {
            this.observationRange_m = newRange_m;
            UpdateTraveltimeObservations();
        }

        public void SetTurnAroundTime(Double newTat_ms)
        {
            this.turnaroundTime_ms = newTat_ms;
            UpdateTraveltimeObservations();
        }

        public void SetSoundVelocity(Double newSoundVelocity_mps)
        {
            this.soundVelocity_mps = newSoundVelocity_mps;
            UpdateTraveltimeObservations();
        }

        /// <summary>
        /// Corrected time = range / sound velocity; raw time = corrected + turnaround_ms * 0.001.
        /// Example: 30 m at 1500 m/s gives 0.02 s, and 4 ms turnaround gives 0.024 s raw. A NaN
        /// sound velocity makes both times NaN, and zero makes them infinite by floating-point
        /// division.
        /// </summary>
        private void UpdateTraveltimeObservations()
        {
            this.observationTATCorrected_s = observationRange_m / soundVelocity_mps;
            this.observationRaw_s = observationTATCorrected_s + turnaroundTime_ms * 0.001;
        }

        /// <summary>
        /// Edits go to local copies; only the range and its standard deviation are written back,
        /// and only when the handler reports a change. Date, sound velocity and turnaround time are
        /// shown, but edits to them are discarded.
        /// </summary>
        public virtual void ExposeGui(Handler v)
        {
            // Update observation        
            var rangeParam = this.observationRange_m;
            var sdParam = this.defaultError_m;
            v.DoubleWithXYUnit("Range", ref rangeParam);
            v.DoubleWithXYUnit("Range SD", ref sdParam);

            // Expose parameter, and it is read only
            var obsDate = this.timeStampUtc.ToString(@"MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
            v.String("Date and Time", ref obsDate, expanded: true); 

            var soundVelParam = this.soundVelocity_mps;
            v.DoubleWithTravelTimeUnit("Sound Velocity", ref soundVelParam, expanded: false);

            var tatParam = this.turnaroundTime_ms;
            v.Double("Turn Around Time", ref tatParam, "ms", expanded: false);

            if (v.varsChanged())
            {
                // Any accepted edit stamps the measurement with the current UTC time, replacing
                // the earlier stamp.
                SetTimeStampUtc(DateTime.Now.ToUniversalTime());
                SetRange(rangeParam);
                SetDefaultError(sdParam);
            }
        }

        public Boolean HasTravelTime
        {
            get
            {
                // Both times must be non-NaN; an infinite time from a zero sound velocity still
                // counts as present.
                return !Double.IsNaN(this.observationRaw_s) && !Double.IsNaN(this.observationTATCorrected_s);
            }
        }

        public Boolean HasRange
        {
            get
            {
                return !Double.IsNaN(observationRange_m);
            }
        }

        public double GetObservationRawOwt_s()
        {
            return observationRaw_s;
        }
        public double GetObservationTATCorrectedOwt_s()
        {
            return observationTATCorrected_s;
        }

        public DateTime TimeStampUtc
        {
            get { return timeStampUtc; }
        }

        public double ObservationRaw_s
        {
            get { return observationRaw_s; }
        }

        public double ObservationTATCorrected_s
        {
            get { return observationTATCorrected_s; }
        }

        public double ObservationRange_m
        {
            get { return observationRange_m; }
        }

        public double TurnaroundTime
        {
            get { return turnaroundTime_ms; }
        }

        public double SoundVelocity_mps
        {
            get { return soundVelocity_mps; }
        }

        public double DefaultError_m
        {
            get { return defaultError_m; }
        }

        #region "Serialization"

        /// <summary>
        /// Returns the values joined by " | ": the time stamp, the corrected one-way time with
        /// eight decimals and "s", the turnaround time rounded to whole milliseconds, and the sound
        /// velocity with two decimals.
        /// </summary>
        public override string ToString()
        {
            var headersList = new List<String>();
            headersList.Add("Date Time");
            headersList.Add("Observation Time [OWT s]");
            headersList.Add("TAT [ms]");
            headersList.Add("S.V. [m/s]");

            var dataValuesList = new List<String>();

            String dataSeparator = " | ";
            dataValuesList.Add(TimeStampUtc.ToString("yyyy/MM/dd hh:mm:ss.fff", CultureInfo.InvariantCulture));
            dataValuesList.Add(GetObservationTATCorrectedOwt_s().ToString("F8") + "s");
            dataValuesList.Add(TurnaroundTime.ToString("F0") + "ms");
            dataValuesList.Add(SoundVelocity_mps.ToString("F2") + "m/s");
            
            String resultString = dataValuesList.Aggregate((i, j) => i + dataSeparator + j);

            return resultString;

        }

        /// <summary>
        /// The same calls save and load, in this fixed order, each value under its own key; the
        /// turnaround time gets NaN as its default here, unlike the constructor's 0.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeDateTime(ref timeStampUtc, "MeasurementDateTime", DateTime.MinValue);
            ser.SerializeDouble(ref observationRaw_s, "MeasurementCorrectedRaw", Double.NaN);
            ser.SerializeDouble(ref observationTATCorrected_s, "MeasurementCorrectedTAT", Double.NaN);
            ser.SerializeDouble(ref observationRange_m, "MeasurementRange", Double.NaN);
            ser.SerializeDouble(ref turnaroundTime_ms, "MeasurementTurnAroundTime", Double.NaN);
            ser.SerializeDouble(ref soundVelocity_mps, "MeasurementSoundVelocity", Double.NaN);
            ser.SerializeDouble(ref defaultError_m, "MeasurementDefaultError", Double.NaN);
        }

        public void SerializeList(string sListname, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "Measurement";
        }

        #endregion
    }

    /// <summary>
    /// A Measurement whose GUI shows the date first and lets the user change only the range.
    /// </summary>
    public class MeasurementDistance : Measurement
    {
        public MeasurementDistance() : base()
        {
        }

        public MeasurementDistance(IGeodeticNetworkObservationMeasurement measurement) : base(measurement)
        {
        }

        public MeasurementDistance(TPSTotalStationObservation measurement, ISoundVelocityConverter svConverter, EVector3D posFrom, EVector3D posTo) : base(measurement, svConverter, posFrom, posTo)
        {
        }

        /// <summary>
        /// Unlike the base, an accepted edit changes only the range and the time stamp; the
        /// standard deviation is shown, but its edited value is not applied.
        /// </summary>
        public override void ExposeGui(Handler v)
        {
            // Expose parameter, and it is read only
            var obsDate = this.timeStampUtc.ToString(@"MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
            v.String("Date and Time", ref obsDate, expanded: true);

            // Update observation        
            var rangeParam = this.observationRange_m;
            var sdParam = this.defaultError_m;
            v.DoubleWithXYUnit("Range", ref rangeParam);
            v.DoubleWithXYUnit("Range SD", ref sdParam, 1.0, null, false);

            if (v.varsChanged())
            {
                SetTimeStampUtc(DateTime.Now.ToUniversalTime());
                SetRange(rangeParam);
            }
        }
    }

    /// <summary>
    /// Behaves as Measurement; its ExposeGui only forwards to the base.
    /// </summary>
    public class MeasurementTravelTime : Measurement 
    {
        public MeasurementTravelTime() : base()
        {
        }

        public MeasurementTravelTime(IGeodeticNetworkObservationMeasurement measurement) : base(measurement)
        {    
        }

        public MeasurementTravelTime(TPSTotalStationObservation measurement, ISoundVelocityConverter svConverter, EVector3D posFrom, EVector3D posTo) : base(measurement, svConverter, posFrom, posTo)
        {    
        }

        public override void ExposeGui(Handler v)
        {
            base.ExposeGui(v);
        }
    }
}
