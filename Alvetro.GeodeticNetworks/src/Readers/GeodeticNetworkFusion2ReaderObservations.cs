/*
 * Collects Fusion 2 measurements for a station pair. The XML reader fills it through Add, and
 * callers read the result back through the interface members, which wrap the stored list without
 * exposing it.
 */
namespace Alvetro.GeodeticNetworks.Readers;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Measurements for one ordered station pair. observationType is never assigned, so it keeps the
/// default value of the enum.
/// </summary>
public class GeodeticNetworkFusion2ReaderObservations : IGeodeticNetworkObservations
{
    protected ObservationTypes observationType;
    protected string obsFrom;
    protected string obsTo;

    protected List<GeodeticNetworkFusion2ReaderObservationMeasurement> obsMeasurementList;

    public GeodeticNetworkFusion2ReaderObservations(
        string obsFrom,
        string obsTo)
    {
        // The list is created empty and never replaced, so Add, Clear and Count always act on the
        // same list, and Count starts at zero.
        this.obsMeasurementList = new List<GeodeticNetworkFusion2ReaderObservationMeasurement>();
        this.obsTo = obsTo;
        this.obsFrom = obsFrom;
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
            // Each call returns a new copy sorted by timestamp.
            return new List<IGeodeticNetworkObservationMeasurement>(this.obsMeasurementList).OrderBy(x => x.TimeStampUtc).ToList();
        }
    }

    /// <summary>
    /// Clear empties only the stored list, and lists already returned by ObservationList keep their
    /// entries.
    /// </summary>
    public void Clear()
    {
        this.obsMeasurementList.Clear();
    }

    /// <summary>
    /// This equals the length of ObservationList, because that copy keeps every stored entry.
    /// </summary>
    public int Count()
    {
        return this.obsMeasurementList.Count();
    }

    public void Add(GeodeticNetworkFusion2ReaderObservationMeasurement obsMeasurement)
    {
        this.obsMeasurementList.Add(obsMeasurement);
    }
}
