/*
 * Holds the acoustic measurements between one source station and one destination station; the
 * observation type is fixed at construction. The reader fills the container through Add, and
 * consumers read it back through ObservationList. That property hands out a time-sorted copy, so
 * the stored order is never changed. Each measurement is a read-only record of timing, range,
 * turnaround, sound velocity and default error, with NaN marking any value that was not supplied.
 * Measurements can be written through the ESerializer scheme field by field and shown as a
 * one-line text row.
 */
namespace Alvetro.GeodeticNetworks.Readers;

using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;

public class GeodeticNetworkFusion1ReaderObservations : IGeodeticNetworkObservations
{
    protected ObservationTypes observationType;
    protected string obsFrom;
    protected string obsTo;

    /// <summary>
    /// Keeps insertion order; sorting happens only when ObservationList is read.
    /// </summary>
    protected List<GeodeticNetworkFusion1ReaderObservationMeasurement> obsMeasurementList;

    public GeodeticNetworkFusion1ReaderObservations(
        ObservationTypes observationType,
        string obsFrom,
        string obsTo)
    {
        this.obsMeasurementList = new List<GeodeticNetworkFusion1ReaderObservationMeasurement>();
        this.obsTo = obsTo;
        this.obsFrom = obsFrom;
        this.observationType = observationType;
    }

    public ObservationTypes ObservationType
    {
        get
        {
            return this.observationType;
        }
    }

    public string ObservationFrom
    {
        get
        {
            return this.obsFrom;
        }
    }

    public string ObservationTo
    {
        get
        {
            return this.obsTo;
        }
    }

    public List<IGeodeticNetworkObservationMeasurement> ObservationList
    {
        get
        {
            // The list is copied before sorting, so each call returns a new list and edits to it
            // never reach the stored measurements. OrderBy is stable, so measurements with equal
            // timestamps keep their insertion order.
            return new List<IGeodeticNetworkObservationMeasurement>(this.obsMeasurementList).OrderBy(x => x.TimeStampUtc).ToList();
        }
    }

    public void Clear()
    {
        this.obsMeasurementList.Clear();
    }

    public int Count()
    {
        return this.obsMeasurementList.Count();
    }

    /// <summary>
    /// Has no duplicate or null check; every call appends one entry.
    /// </summary>
    public void Add(GeodeticNetworkFusion1ReaderObservationMeasurement obsMeasurement)
    {
        this.obsMeasurementList.Add(obsMeasurement);
    }
}

[Serializable]
public class GeodeticNetworkFusion1ReaderObservationMeasurement : Alvetro.Common.ESerializer.ESerializable, IGeodeticNetworkObservationMeasurement
{
    protected DateTime timeStampUtc;
    protected double obsRawOwt_s;
    protected double obsTATCorrectedOwt_s;
    protected double obsRange_m;
    protected double turnaroundTime_ms;
    protected double soundVelocity_mps;
    protected double defaultError_m;
    /// <summary>
    /// Each value starts as NaN and the timestamp as DateTime.MinValue, so a measurement built this
    /// way reports both HasTravelTime and HasRange as false.
    /// </summary>
    public GeodeticNetworkFusion1ReaderObservationMeasurement()
        : base()
    {
        this.timeStampUtc = DateTime.MinValue;
        this.obsRawOwt_s = double.NaN;
        this.obsTATCorrectedOwt_s = double.NaN;
        this.obsRange_m = double.NaN;
        this.turnaroundTime_ms = double.NaN;
        this.soundVelocity_mps = double.NaN;
        this.defaultError_m = double.NaN;
    }

    /// <summary>
    /// Chaining to the parameterless constructor sets the defaults first and then overwrites each
    /// field, so passing NaN for a value keeps that value marked as missing.
    /// </summary>
    public GeodeticNetworkFusion1ReaderObservationMeasurement(
        DateTime timeStampUtc,
        double obsRawOwt_s,
        double obsTATCorrectedOwt_s,
        double obsRange_m,
        double turnaroundTime_ms,
        double soundVelocity_mps,
        double defaultError_m)
        : this()
    {
        this.timeStampUtc = timeStampUtc;
        this.obsRawOwt_s = obsRawOwt_s;
        this.obsTATCorrectedOwt_s = obsTATCorrectedOwt_s;
        this.obsRange_m = obsRange_m;
        this.turnaroundTime_ms = turnaroundTime_ms;
        this.soundVelocity_mps = soundVelocity_mps;
        this.defaultError_m = defaultError_m;
    }

    public bool HasTravelTime
    {
        get
        {
            // True only when both the raw and the turnaround-corrected one-way times are present;
            // a NaN in either one makes it false.
            return !(double.IsNaN(this.obsRawOwt_s) || double.IsNaN(this.obsTATCorrectedOwt_s));
        }
    }
    public bool HasRange
    {
        get
        {
            return !double.IsNaN(this.obsRange_m);
        }
    }
    public double GetObservationRawOwt_s()
    {
        return this.obsRawOwt_s;
    }

    public double GetObservationTATCorrectedOwt_s()
    {
        return this.obsTATCorrectedOwt_s;
    }

    public DateTime TimeStampUtc
    {
        get
        {
            return this.timeStampUtc;
        }
    }

    public double ObservationRaw_s
    {
        get
        {
            return this.obsRawOwt_s;
        }
    }

    public double ObservationTATCorrected_s
    {
        get
        {
            return this.obsTATCorrectedOwt_s;
        }
    }

    public double ObservationRange_m
    {
        get
        {
            return this.obsRange_m;
        }
    }

    /// <summary>
    /// Returns milliseconds, unlike the travel times, which are in seconds.
    /// </summary>
    public double TurnaroundTime
    {
        get
        {
            return this.turnaroundTime_ms;
        }
    }

    public double SoundVelocity_mps
    {
        get
        {
            return this.soundVelocity_mps;
        }
    }

    public double DefaultError_m
    {
        get
        {
            return this.defaultError_m;
        }
    }

    public void Serialize(ESerializer ser)
    {
        // Each field is passed by ref under a fixed key, which lets the serializer assign the
        // field directly. The keys pair one to one with the fields, and the key names are part of
        // the stored form.
        ser.SerializeDateTime(ref this.timeStampUtc, "ObsDateTime");
        ser.SerializeDouble(ref this.obsRawOwt_s, "ObsCorrectedRaw");
        ser.SerializeDouble(ref this.obsTATCorrectedOwt_s, "ObsCorrectedTAT");
        ser.SerializeDouble(ref this.obsRange_m, "ObsRange");
        ser.SerializeDouble(ref this.turnaroundTime_ms, "ObsTurnAroundTime");
        ser.SerializeDouble(ref this.soundVelocity_mps, "ObsSoundVelocity");
        ser.SerializeDouble(ref this.defaultError_m, "ObsDefaultError");
    }

    public void SerializeList(
        string sListName, 
        List<Alvetro.Common.ESerializer.ESerializable>? v, 
        bool bSaving)
    {
    }

    public string GetTypeName()
    {
        return s_GetTypeName();
    }

    /// <summary>
    /// Static so the type name can be read without an instance; GetTypeName on an instance returns
    /// the same constant.
    /// </summary>
    public static string s_GetTypeName()
    {
        return "GeodeticNetworkFusion1ReaderObservationMeasurement";
    }

    public override string ToString()
    {
        List<string> headerList = new List<string>();
        headerList.Add("Date Time");
        headerList.Add("Observation Time [OWT s]");
        headerList.Add("TAT [ms]");
        headerList.Add("S.V. [m/s]");
        List<string> columnList = new List<string>();
        string separator = " | ";
        // The timestamp uses invariant culture with millisecond precision. The numeric columns
        // below use the current culture's number formatting.
        columnList.Add(this.TimeStampUtc.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
        columnList.Add(this.GetObservationTATCorrectedOwt_s().ToString("F8") + "s");
        columnList.Add(this.TurnaroundTime.ToString("F0") + "ms");
        columnList.Add(this.SoundVelocity_mps.ToString("F2") + "m/s");
        // Joins the four columns with " | ". For example, a corrected time of 0.12345678, a
        // turnaround of 250.4 and a velocity of 1500 end in "| 0.12345678s | 250ms | 1500.00m/s"
        // under a culture that uses a period as the decimal separator.
        return columnList.Aggregate((i, j) => i + separator + j);
    }
}
