// MOVE3COMLib adjustment interfaces the embedded copies beside this file do not hold (see
// ISurveyDataObject.cs): the engine's data container, its configuration and the progress bar
// handed to the adjustment. Members are the ones Move3Project, Move3Config, Move3Statistics and
// NmSurveyObservation call.
namespace MOVE3COMLib
{
    /// <summary>
    /// The engine's data of one project: configuration, the survey data collection and the
    /// statistics of the last adjustment.
    /// </summary>
    public interface IAdjustmentDataContainer
    {
        IAdjustmentConfig AdjustmentConfig { get; }

        ISurveyDataObjectCollection SurveyDataObjectCollection { get; }

        IStatistics Statistics { get; }
    }

    /// <summary>
    /// Adjustment configuration: projection, ellipsoid, local transformation and the indexed
    /// additional parameters (scale factors, refraction coefficients, azimuth offsets, GPS
    /// transformation). The Get* methods write into the ref arguments, so callers initialise them.
    /// </summary>
    public interface IAdjustmentConfig
    {
        move3LocalTrfType LocalTrfType { get; set; }

        move3ProjectionType Projection { get; set; }

        double FalseEasting { get; set; }

        double FalseNorthing { get; set; }

        double OriginLatitude { get; set; }

        double OriginLongitude { get; set; }

        double ProjectionScaleFactor { get; set; }

        double StandardParallel1 { get; set; }

        double StandardParallel2 { get; set; }

        move3EllipsoidType Ellipsoid { get; set; }

        double InverseFlattening { get; set; }

        double SemiMajorAxis { get; set; }

        string EllipsoidName { get; set; }

        void GetScaleFactors(int Index, ref double ScaleFactor, ref move3FixedType Fixed);

        void SetScaleFactors(int Index, double ScaleFactor, move3FixedType Fixed);

        void GetRefractionCoefficients(int Index, ref double RefractionCoefficient, ref move3FixedType Fixed);

        void SetRefractionCoefficients(int Index, double RefractionCoefficient, move3FixedType Fixed);

        void GetAzimuthOffsets(int Index, ref double AzimuthOffset, ref move3FixedType Fixed);

        void SetAzimuthOffsets(int Index, double AzimuthOffset, move3FixedType Fixed);

        void GetGPSTrfPars(move3IndexGPSTrf Index, ref double Value, ref double Sd, ref move3GPSPars Pars);

        void SetGPSTrfPars(move3IndexGPSTrf Index, double Value, double Sd, move3GPSPars Pars);

        void GetAdjustedScaleFactors(int Index, ref double ScaleFactor, ref double Sd, ref move3ComputationType ComputationType);

        void SetAdjustedScaleFactors(int Index, double ScaleFactor, double Sd, move3ComputationType ComputationType);

        void GetAdjustedRefractionCoefficients(int Index, ref double RefractionCoefficient, ref double Sd, ref move3ComputationType ComputationType);

        void SetAdjustedRefractionCoefficients(int Index, double RefractionCoefficient, double Sd, move3ComputationType ComputationType);

        void GetAdjustedAzimuthOffsets(int Index, ref double AzimuthOffset, ref double Sd, ref move3ComputationType ComputationType);

        void SetAdjustedAzimuthOffsets(int Index, double AzimuthOffset, double Sd, move3ComputationType ComputationType);

        void GetAdjustedGPSTrfPars(move3IndexGPSTrf Index, ref double Value, ref double Sd, ref move3ComputationType ComputationType);

        void SetAdjustedGPSTrfPars(move3IndexGPSTrf Index, double Value, double Sd, move3ComputationType ComputationType);

        void GetAdjustedLocalTrfPars(move3IndexLocalTrf Index, ref double Value, ref double Sd, ref move3ComputationType ComputationType);

        void SetAdjustedLocalTrfPars(move3IndexLocalTrf Index, double Value, double Sd, move3ComputationType ComputationType);
    }

    /// <summary>
    /// Second revision of the configuration; Move3Config reaches it by casting the configuration,
    /// which gives null when the engine object does not implement it.
    /// </summary>
    public interface IAdjustmentConfig2 : IAdjustmentConfig
    {
        string UserProjectionName { get; set; }
    }

    /// <summary>
    /// Progress bar object the engine reports to while it adjusts; Move3Project creates one per run
    /// through the COM factory and passes it to the engine.
    /// </summary>
    public interface IMOVE3ProgressBar
    {
    }
}
