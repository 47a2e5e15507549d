// MOVE3COMLib geodetic point interfaces the embedded copies beside this file do not hold (see
// ISurveyDataObject.cs). Members are the ones SurveyPointGeodetic calls; they follow ISurveyPointGrid
// with latitude/longitude in place of easting/northing.
namespace MOVE3COMLib
{
    /// <summary>
    /// A station point given in geodetic coordinates. The Get* methods write their results into the
    /// ref arguments, so callers initialise them (SurveyPointGeodetic uses NaN).
    /// </summary>
    public interface ISurveyPointGeodetic : ISurveyPoint
    {
        move3DeselectionType Deselection { get; set; }

        double Latitude { get; set; }

        double Longitude { get; set; }

        double Height { get; set; }

        move3FixedType FixedPosition { get; set; }

        move3FixedType FixedHeight { get; set; }

        double SdLatitude { get; set; }

        double SdLongitude { get; set; }

        double SdHeight { get; set; }

        double IdealCE { get; set; }

        double IdealHI { get; set; }

        string FeatureCode { get; set; }

        double DeflectionE { get; set; }

        double DeflectionN { get; set; }

        move3FixedType DeflectionFixed { get; set; }

        double GeoidHeight { get; set; }

        double RadiusCriterionCircle { get; }

        double SdAdjustedHeight { get; }

        void GetAdjustedCoordinates(ref double Latitude, ref double Longitude, ref double Height, ref int Dimension, ref move3StationType Type);

        void GetCovarianceMatrix(ref double Var1, ref double Covar12, ref double Var2, ref double Covar13, ref double Covar23, ref double Var3);

        void GetStandardEllipses(ref double SemiMajorAxis, ref double SemiMinorAxis, ref double Orientation);

        void GetInternalReliability(move3CoordinateType CoordinateType, ref double Mdb, ref double Bnr);

        void GetWTest(move3CoordinateType CoordinateType, ref double WTest, ref double Factor, ref double EstimatedError);

        void GetTTest(ref double TTest, ref double Factor, ref int Dimension, ref double EstimatedErrorLatitude, ref double EstimatedErrorLongitude, ref double EstimatedErrorHeight);
    }

    /// <summary>
    /// Second revision of the geodetic point: external reliability.
    /// </summary>
    public interface ISurveyPointGeodetic2 : ISurveyPointGeodetic
    {
        void GetExternalReliability(ref double ExtLatitude, ref double ExtLongitude, ref double ExtHeight);
    }
}
