/*
 * Adapts a Fusion 1 database file to the generic geodetic network reader interface by walking the
 * named sections that the underlying FusionReader exposes. The constructor opens and initializes
 * that reader once, and every query method reads from the same open instance, so Close has to come
 * last because it nulls the reader. Stations come from a project's "Array" section, whose
 * subsections name the stations; their coordinates come from the matching "Reference" sections.
 * Observations, distinct observation triples and the coordinate reference text are passed through
 * from FusionReader. The sound velocity is a single value taken from the first "Environmental"
 * section.
 */
namespace Alvetro.GeodeticNetworks.Readers;

using System;
using System.Collections.Generic;
using System.Linq;

public class GeodeticNetworkFusion1Reader : IGeodeticNetworkReader
{
    protected SonarDyneFusion.FusionReader? fusionReader;
    /// <summary>
    /// Holds the result of Initialize. Only GetGeodesy checks it, returning null when it is false,
    /// and Close resets it.
    /// </summary>
    protected bool fusionReaderIsInitialized;
    protected GeodeticNetworkFusion1ReaderSettings fusionReaderSetting;
    /// <summary>
    /// Created on the first GetGeodesy call made while initialized, then reused on later calls.
    /// </summary>
    protected GeodeticNetworkFusion1ReaderGeodesy? fusionReaderGeodesy;

    public GeodeticNetworkFusion1Reader(string readerSource)
    {
        // Throws ArgumentException before any reader is created, so a missing path never leaves a
        // half-opened FusionReader behind.
        if (!System.IO.File.Exists(readerSource))
        {
            throw new ArgumentException("Reader source " + readerSource + " does not exists.");
        }

        // Records the path that was actually opened, so the settings form shows it.
        fusionReaderSetting = new GeodeticNetworkFusion1ReaderSettings()
        {
            ReaderSource = readerSource
        };
        fusionReader = new SonarDyneFusion.FusionReader();
        fusionReader.Open(readerSource);
        // Open must run before Initialize. A false result is stored rather than thrown, so
        // construction still succeeds when initialization fails.
        fusionReaderIsInitialized = fusionReader.Initialize();
    }

    public IGeodeticNetworkReaderSettings GetAutoHostUISettings()
    {
        return fusionReaderSetting;
    }

    public IGeodeticNetworkGeodesy? GetGeodesy()
    {
        if (!fusionReaderIsInitialized)
        {
            return null;
        }

        if (fusionReaderGeodesy == null)
        {
            fusionReaderGeodesy = new GeodeticNetworkFusion1ReaderGeodesy(fusionReader);
        }

        return fusionReaderGeodesy;
    }

    public List<IGeodeticNetworkStation> GetNetworkStationList(string projectName)
    {
        // Each "Array" section holds one project, and its subsections list station names. Empty
        // "Reference" sections are dropped, so only stations that carry values can match below.
        List<SonarDyneFusion.GenericSectionExtract> sectionArray = fusionReader.SectionList.FindAll(x => x.SectionName == "Array");
        List<SonarDyneFusion.GenericSectionExtract> sectionReference = fusionReader.SectionList.FindAll(x => x.SectionName == "Reference" && x.Count() > 0);

        // Find returns the first section whose value equals the project name, compared
        // case-sensitively.
        SonarDyneFusion.GenericSectionExtract sectionArrayProject = sectionArray.Find(x => x.SectionValue == projectName);

        int iStationCount = sectionArrayProject.CountSubsections();
        List<string> stationStringList = new List<string>();
        for (int i = 0; i < iStationCount; i++)
        {
            stationStringList.Add(sectionArrayProject[i].SectionValue);
        }

        List<IGeodeticNetworkStation> stationList = new List<IGeodeticNetworkStation>();
        foreach (string stationName in stationStringList)
        {
            SonarDyneFusion.GenericSectionExtract stationSection = sectionReference.Find(x => x.SectionValue == stationName);

            // Invariant culture makes a stored value such as "1234.5" parse as 1234.5 whatever the
            // machine's locale is.
            double x = Convert.ToDouble(stationSection.GetValueString("PositionX"), System.Globalization.CultureInfo.InvariantCulture);
            double y = Convert.ToDouble(stationSection.GetValueString("PositionY"), System.Globalization.CultureInfo.InvariantCulture);
            double z = Convert.ToDouble(stationSection.GetValueString("PositionZ"), System.Globalization.CultureInfo.InvariantCulture);

            stationList.Add(new GeodeticNetworkStationFusion1ReaderStation(stationName, new Alvetro.Common.MGeometry.EVector3D(x, y, z)));
        }

        return stationList;
    }

    public IGeodeticNetworkObservations GetNetworkObservations(string sourceStation, string destinationStation)
    {
        // Measurements are added in the order FusionReader returns them; ObservationList sorts
        // them by time only when it is read.
        List<SonarDyneFusion.FusionReader.FusionObservationMeasureOwt> owts = fusionReader.GetObservationsAsOWTFor(sourceStation, destinationStation);
        GeodeticNetworkFusion1ReaderObservations acousticMeasurements = new GeodeticNetworkFusion1ReaderObservations(ObservationTypes.OWT_s, sourceStation, destinationStation);

        foreach (SonarDyneFusion.FusionReader.FusionObservationMeasureOwt owtMeasurement in owts)
        {
            acousticMeasurements.Add(owtMeasurement.toGeodeticNetworkFusion1ReaderObservationMeasurement());
        }

        return acousticMeasurements;
    }

    public IGeodeticNetworkSoundVelocityModel GetSoundVelocityModel(string projectName,Alvetro.Common.MGeometry.EVector3D profilePosition)
    {
        // projectName and profilePosition are not used, so every call returns the same velocity.
        // First throws InvalidOperationException when there is no "Environmental" section.
        List<SonarDyneFusion.GenericSectionExtract> sectionListEnv = fusionReader.SectionList.FindAll(x => x.SectionName == "Environmental");
        SonarDyneFusion.GenericSectionExtract firstSectionEnv = sectionListEnv.First();
        double dSoundVelocity = Convert.ToDouble(firstSectionEnv.GetValueString("SVValue"), System.Globalization.CultureInfo.InvariantCulture);
        return new GeodeticNetworkFusion1ReaderSoundVelocityModel(dSoundVelocity);
    }

    public void Close()
    {
        // The flag is cleared first, so GetGeodesy returns null from here on. The null-conditional
        // calls make a second Close harmless.
        fusionReaderIsInitialized = false;
        fusionReader?.Close();
        fusionReader?.Dispose();
        fusionReader = null;
    }

    public List<string> GetProjectList()
    {
        List<string> projectList = new List<string>();
        // Collects the subsection values of every "Arrays" section in order, keeping duplicates
        // when several sections list the same project.
        List<SonarDyneFusion.GenericSectionExtract> sectionArrays = fusionReader.SectionList.FindAll(x => x.SectionName == "Arrays");
        foreach (SonarDyneFusion.GenericSectionExtract sectionArrayItem in sectionArrays)
        {
            int iProjectCount = sectionArrayItem.CountSubsections();
            for (int i = 0; i < iProjectCount; i++)
            {
                string sProjectName = sectionArrayItem[i].SectionValue;
                projectList.Add(sProjectName);
            }
        }
        return projectList;
    }

    /// <summary>
    /// Passes the project name straight through to FusionReader and returns its list unchanged.
    /// </summary>
    public List<(string, string, string)> GetDistinctObservationsFrom(string projectName) => fusionReader.GetDistinctObservations(projectName);

}
