// MOVE3COMLib cartesian (geocentric X/Y/Z) point interfaces the embedded copies beside this file do
// not hold (see ISurveyDataObject.cs). Members are the ones SurveyPointCartesian calls.
namespace MOVE3COMLib
{
    /// <summary>
    /// A station point given in geocentric cartesian coordinates; one fixed type covers all three
    /// coordinates. The Get* methods write their results into the ref arguments.
    /// </summary>
    public interface ISurveyPointCartesian : ISurveyPoint
    {
        move3DeselectionType Deselection { get; set; }

        double X { get; set; }

        double Y { get; set; }

        double Z { get; set; }

        move3FixedType Fixed { get; set; }

        double SdX { get; set; }

        double SdY { get; set; }

        double SdZ { get; set; }

        double IdealCE { get; set; }

        double IdealHI { get; set; }

        string FeatureCode { get; set; }

        double DeflectionE { get; set; }

        double DeflectionN { get; set; }

        move3FixedType DeflectionFixed { get; set; }

        double GeoidHeight { get; set; }

        double RadiusCriterionCircle { get; }

        double SdAdjustedHeight { get; }

        void GetAdjustedCoordinates(ref double X, ref double Y, ref double Z, ref int Dimension, ref move3StationType Type);

        void GetCovarianceMatrix(ref double Var1, ref double Covar12, ref double Var2, ref double Covar13, ref double Covar23, ref double Var3);

        void GetStandardEllipses(ref double SemiMajorAxis, ref double SemiMinorAxis, ref double Orientation);

        void GetInternalReliability(move3CoordinateType CoordinateType, ref double Mdb, ref double Bnr);

        void GetWTest(move3CoordinateType CoordinateType, ref double WTest, ref double Factor, ref double EstimatedError);

        void GetTTest(ref double TTest, ref double Factor, ref int Dimension, ref double EstimatedErrorX, ref double EstimatedErrorY, ref double EstimatedErrorZ);
    }

    /// <summary>
    /// Second revision of the cartesian point: external reliability.
    /// </summary>
    public interface ISurveyPointCartesian2 : ISurveyPointCartesian
    {
        void GetExternalReliability(ref double ExtX, ref double ExtY, ref double ExtZ);
    }

    /// <summary>
    /// The engine's cartesian point class (default interface ISurveyPointCartesian); engine points
    /// created as move3PointType.cCartesian are cast to it.
    /// </summary>
    public interface SurveyPointCartesian : ISurveyPointCartesian
    {
    }
}
