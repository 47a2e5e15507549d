namespace Alvetro.GeodeticNetworks.Readers.Fusion2;

using Alvetro.Common.MGeometry;
using Alvetro.GeodeticNetworks.Readers.Fusion2xml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Reads a Sonardyne Fusion 2 network export (XML). No file in the project shows the export's
/// layout, so the one read here is the program's own:
/// <code>
/// &lt;Fusion2Export&gt;
///   &lt;Geodesy GeodeticCRS="4326" ProjectedCRS="32631"/&gt;
///   &lt;Stations&gt;
///     &lt;Station Name="B1" Easting="..." Northing="..." Depth="..." State="UncalibratedFixedPosition"/&gt;
///   &lt;/Stations&gt;
///   &lt;Observations&gt;
///     &lt;Observation Name="..." Source="B1" Destination="B2" Time="2021-03-04T05:06:07.089Z"
///       RawTwt_s="..." TatCorrectedTwt_s="..." Range_m="..." TurnaroundTime_ms="..."
///       SoundVelocity_mps="..." Estimate_m="..."/&gt;
///   &lt;/Observations&gt;
/// &lt;/Fusion2Export&gt;
/// </code>
/// Numbers use the invariant culture; a missing attribute reads as NaN (or an empty name).
/// </summary>
public class Fusion2XmlReader
{
    readonly List<F2Stations.F2Station> stations;
    readonly List<F2Observations.F2Observation> observations;
    readonly F2Geodesy geodesy;

    public Fusion2XmlReader(string fileName)
    {
        XElement root = XDocument.Load(fileName).Root;

        XElement g = root.Element("Geodesy");
        geodesy = new F2Geodesy(new F2GeodesyEPSG((int)Number(g, "GeodeticCRS", 0), (int)Number(g, "ProjectedCRS", 0)));

        stations = root.Elements("Stations").Elements("Station").Select(s => new F2Stations.F2Station(
            Text(s, "Name"),
            new EVector3D(Number(s, "Easting"), Number(s, "Northing"), Number(s, "Depth")),
            Enum.TryParse(Text(s, "State"), out F2Stations.StationState state) ? state : F2Stations.StationState.Uncalibrated)).ToList();

        observations = root.Elements("Observations").Elements("Observation").Select(o => new F2Observations.F2Observation(
            Text(o, "Name"), Text(o, "Source"), Text(o, "Destination"),
            DateTime.TryParse(Text(o, "Time"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime time) ? time : DateTime.MinValue,
            Number(o, "RawTwt_s"), Number(o, "TatCorrectedTwt_s"), Number(o, "Range_m"), Number(o, "TurnaroundTime_ms"),
            Number(o, "SoundVelocity_mps"), Number(o, "Estimate_m"))).ToList();
    }

    static string Text(XElement e, string attribute)
    {
        return (string)e?.Attribute(attribute) ?? string.Empty;
    }

    static double Number(XElement e, string attribute, double missing = double.NaN)
    {
        return double.TryParse(Text(e, attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : missing;
    }

    public List<F2Stations.F2Station> GetStationList() { return stations; }

    public List<F2Observations.F2Observation> GetObservationList() { return observations; }

    public F2Geodesy GetGeodesy() { return geodesy; }
}
