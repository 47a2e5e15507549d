/*
 * Adapts a Fusion 2 XML export to the generic reader interface through a Fusion2XmlReader built
 * once from the file path. Stations and observations are fetched from that reader on every call
 * and then filtered or averaged here. The project list is just the single name held in the
 * settings. Geodesy is created on first request and cached, and distinct observation triples are
 * deduplicated by observation name alone.
 */
namespace Alvetro.GeodeticNetworks.Readers;

using System;
using System.Collections.Generic;
using System.Linq;

public class GeodeticNetworkFusion2ReaderXml : IGeodeticNetworkReader
{
    private GeodeticNetworkFusion2ReaderGeodesy readerGeodesy;
    private GeodeticNetworkFusion2ReaderXmlSettings readerSettings;

    Readers.Fusion2.Fusion2XmlReader reader;

    public GeodeticNetworkFusion2ReaderXml(string readerSource)
    {
        // Throws ArgumentException before the XML reader is built.
        if (!System.IO.File.Exists(readerSource))
        {
            throw new ArgumentException("Reader source " + readerSource + " does not exists.");
        }

        readerSettings = new GeodeticNetworkFusion2ReaderXmlSettings();
        readerSettings.ReaderSource = readerSource;
        reader = new Readers.Fusion2.Fusion2XmlReader(readerSource);
    }

    public IGeodeticNetworkReaderSettings GetAutoHostUISettings()
    {
        return readerSettings;
    }

    public IGeodeticNetworkGeodesy GetGeodesy()
    {
        if (readerGeodesy == null)
        {
            readerGeodesy = new GeodeticNetworkFusion2ReaderGeodesy(reader);
        }

        return readerGeodesy;
    }

    public List<IGeodeticNetworkStation> GetNetworkStationList(string projectName)
    {
        List<Readers.Fusion2.F2Stations.F2Station> stations = reader.GetStationList();
        List<IGeodeticNetworkStation> networkStations = new List<IGeodeticNetworkStation>();
        foreach (Readers.Fusion2.F2Stations.F2Station station in stations)
        {
            GeodeticNetworkFusion2ReaderStation f2ReaderStation = new GeodeticNetworkFusion2ReaderStation(station);
            networkStations.Add(f2ReaderStation);
        }

        return networkStations;
    }

    public IGeodeticNetworkObservations GetNetworkObservations(string sourceStation, string destinationStation)
    {
        List<Readers.Fusion2.F2Observations.F2Observation> allObservations = reader.GetObservationList();
        GeodeticNetworkFusion2ReaderObservations observations = new GeodeticNetworkFusion2ReaderObservations(sourceStation, destinationStation);
        foreach (Readers.Fusion2.F2Observations.F2Observation observation in allObservations)
        {
            // The match is ordinal and depends on direction, so asking for A to B does not include
            // observations from B to A.
            if (string.Compare(observation.StationSource, sourceStation, StringComparison.Ordinal) == 0 && string.Compare(observation.StationDestination, destinationStation, StringComparison.Ordinal) == 0)
            {
                observations.Add(observation.toGeodeticNetworkFusion2ReaderObservationMeasurement());
            }
        }
        return observations;
    }

    public IGeodeticNetworkSoundVelocityModel GetSoundVelocityModel(
        string projectName, Alvetro.Common.MGeometry.EVector3D profilePosition)
    {
        // Averages the velocity over every observation and ignores projectName and
        // profilePosition; for example, 1500 and 1502 m/s give 1501. With no observations the
        // division is 0.0 / 0, which yields NaN rather than throwing.
        double averageSoundVelocity = 0;
        int count = 0;
        List<Readers.Fusion2.F2Observations.F2Observation> allObservations = reader.GetObservationList();
        foreach (Readers.Fusion2.F2Observations.F2Observation observation in allObservations)
        {
            averageSoundVelocity += observation.SoundVelocity_mps;
            count++;
        }

        return new GeodeticNetworkFusion2ReaderSoundVelocityModel(averageSoundVelocity / count);
    }

    public void Close()
    {
        this.reader = null;
    }

    public List<string> GetProjectList()
    {
        // The configured project name is the only project this reader reports.
        return new List<string> { readerSettings.ProjectName };
    }

    public List<(string, string, string)> GetDistinctObservationsFrom(string projectName)
    {
        List<Readers.Fusion2.F2Observations.F2Observation> obs = this.reader.GetObservationList();
        List<(string, string, string)> list = new();
        foreach (Readers.Fusion2.F2Observations.F2Observation ob in obs)
        {
            list.Add((ob.StationSource, ob.StationDestination, ob.Name));
        }

        // Distinct keeps the first tuple seen for each name, so a later observation with the same
        // name but different stations is dropped.
        return list.Distinct(new ObservationComparer()).ToList();
    }

    private class ObservationComparer : IEqualityComparer<(string, string, string)>
    {
        /// <summary>
        /// Only Item3, the observation name, is compared; the two station fields are ignored.
        /// GetHashCode also uses only Item3, so tuples with equal names share a hash.
        /// </summary>
        public bool Equals((string, string, string) x, (string, string, string) y)
            => string.Compare(x.Item3, y.Item3, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CompareOptions.None) == 0;

        public int GetHashCode((string, string, string) obj)
            => obj.Item3.GetHashCode();
    }
}
