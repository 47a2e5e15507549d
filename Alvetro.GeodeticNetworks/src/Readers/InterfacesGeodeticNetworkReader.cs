using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoForm;

namespace Alvetro.GeodeticNetworks.Readers
{
    public interface IGeodeticNetworkAbstractReaderFactory
    {
        /// <summary>
        /// On failure, errorMessage carries the reason.
        /// </summary>
        IGeodeticNetworkReader CreateGeodeticNetworkReader(ReaderTypes readerType, string readerSource, out string errorMessage);

        /// <summary>
        /// ReaderTypes.NotSupported is the result for sources that are not recognised.
        /// </summary>
        ReaderTypes GetReaderTypeFromSource(string readerSource, out string errorStr);
    }

    public interface IGeodeticNetworkGeodesy
    {
        string GetCrsInfoString();
    }

    public interface IGeodeticNetworkObservationMeasurement
    {
        #region Properties
        /// <summary>
        /// The _s suffix means seconds. Raw one-way time still includes the turn-around time.
        /// </summary>
        double GetObservationRawOwt_s();

        double GetObservationTATCorrectedOwt_s();

        // For display and filtering in host UI.

        /// <summary>
        /// Get the timestamp to show for this observation. Used for sorting the observation listing in the adjust network UI.
        /// </summary>
        DateTime TimeStampUtc { get; }

        /// <summary>
        /// The raw measurement value including the Turn Around Time.
        /// </summary>
        double ObservationRaw_s { get; }

        /// <summary>
        /// TOWT measurement - Travel Only Time ie. raw measurement minus TA, Turn Around.
        /// </summary>
        double ObservationTATCorrected_s { get; }

        /// <summary>
        /// Range measurement in metres.
        /// </summary>
        double ObservationRange_m { get; }

        /// <summary>
        /// Instrument turn around time estimated during the field survey.
        /// </summary>
        double TurnaroundTime { get; }

        /// <summary>
        /// Sound velocity associated with this measurement.
        /// </summary>
        double SoundVelocity_mps { get; }

        /// <summary>
        /// Preliminary sigma value associated with this measurement.
        /// </summary>
        double DefaultError_m { get; }

        /// <summary>
        /// Together with HasRange, this says which of the measurement values this observation
        /// really carries.
        /// </summary>
        bool HasTravelTime { get; }

        bool HasRange { get; }
        #endregion Properties
    }

    public interface IGeodeticNetworkObservations
    {
        #region Properties

        ObservationTypes ObservationType { get; }

        string ObservationFrom { get; }

        string ObservationTo { get; }

        List<IGeodeticNetworkObservationMeasurement> ObservationList { get; }
        #endregion Properties
    }

    public interface IGeodeticNetworkReader
    {
        /// <summary>
        /// Gets the Info about the reader that can be used to display in the loader form.
        /// </summary>
        /// <returns></returns>
        IGeodeticNetworkReaderSettings GetAutoHostUISettings();

        /// <summary>
        /// Get information about the geodesy used in the project.
        /// </summary>
        /// <returns></returns>
        IGeodeticNetworkGeodesy GetGeodesy();

        List<IGeodeticNetworkStation> GetNetworkStationList(string projectName);

        IGeodeticNetworkObservations GetNetworkObservations(string sourceStation, string destinationStation);

        /// <summary>
        /// Sound velocity is resolved for a given position because it may vary across the project.
        /// </summary>
        IGeodeticNetworkSoundVelocityModel GetSoundVelocityModel(string projectName, EVector3D profilePosition);

        void Close();

        List<string> GetProjectList();

        /// <summary>
        /// Query the Observations table to find the distinct values for From, To and type.
        /// </summary>
        List<(string ObservationFrom, string ObservationTo, string ObservationType)> GetDistinctObservationsFrom(string projectName);
    }

    public interface IGeodeticNetworkReaderSettings
    {
        Host GetAutoFormHostSettings();

        /// <summary>
        /// Get the name to use as a caption for the UI instance that must be created to represent the reader.
        /// </summary>
        /// <returns></returns>
        string GetAutoFormHostCaption();

        string ReaderSource { get; set; }

        /// <summary>
        /// These default standard deviations are applied when a source gives none for a station or
        /// observation.
        /// </summary>
        double DefaultSdEasting { get; set; }

        double DefaultSdNorthing { get; set; }

        double DefaultSdVertical { get; set; }

        double DefaultSdTravelTime { get; set; }
    }

    public interface IGeodeticNetworkSoundVelocityModel
    {
        double SoundVelocity_mps { get; }
    }

    public interface IGeodeticNetworkStation
    {
        #region Properties
        string StationName { get; }

        double StationPositionEast { get; }

        double StationPositionNorth { get; }

        double StationPositionVertical { get; }

        bool StationPositionFixed { get; }

        bool StationVerticalFixed { get; }
        #endregion Properties
    }
}
