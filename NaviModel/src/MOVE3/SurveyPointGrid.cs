/*
 * Wraps a grid (easting/northing/height) survey point from the MOVE3 COM library in the same way
 * the geodetic wrapper wraps its point. The constructors create a cGrid COM point from the
 * project's engine and store it in the inherited _surveyPoint field. AddToProject registers that
 * point in the project's survey data collection, keyed by the current object count. Properties
 * pass reads and writes straight to the COM point. The result methods preset their outputs to NaN
 * or -1 before each ref call, so an output the COM call does not fill keeps its preset value.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.GeneralObject;
using MOVE3COMLib;
using System;

namespace NaviModel.MOVE3
{
    public class SurveyPointGrid : SurveyPoint
    {
        /// <summary>
        /// Creates a fresh Move3Project for the point; the name is given only to the base
        /// constructor.
        /// </summary>
        public SurveyPointGrid() : base(new Move3Project(), PointTypes.Grid, "New Survey Point")
        {
            _surveyPoint = GetMove3Project().GetEMOVE3().CreateSurveyPoint(move3PointType.cGrid);
        }

        /// <summary>
        /// Gets the engine through GetMove3Project, which relies on the base constructor having
        /// already stored move3Project. The name is then written into the COM point as well.
        /// </summary>
        public SurveyPointGrid(Move3Project move3Project, string stationName = "New Grid Survey Point") : base(move3Project, PointTypes.Grid, stationName)
        {
            _surveyPoint = GetMove3Project().GetEMOVE3().CreateSurveyPoint(move3PointType.cGrid);
            GetSPGrd().StationName = stationName;
        }

        /// <summary>
        /// Key equals NumberOfSurveyDataObjects at call time: with 5 objects, the point is added
        /// under 5, and 5 is stored and returned.
        /// </summary>
        public override int AddToProject(Move3Project move3Project)
        {
            _iStationPointIndex = move3Project.NumberOfSurveyDataObjects;
            // GetSPGrd yields the same COM object as _surveyPoint, only typed as the grid
            // interface before the cast to SurveyDataObject.
            move3Project.GetSurveyDataObjectCollection().Add(_iStationPointIndex, (SurveyDataObject)GetSPGrd());

            return _iStationPointIndex;
        }

        /// <summary>
        /// Each value is read from spg's COM point and written into this instance's COM point, so
        /// the copy shares no COM object with the source. Adjusted results are not copied.
        /// </summary>
        public void CopyFrom(SurveyPointGrid spg)
        {
            StationName = spg.StationName;
            Deselection = spg.Deselection;
            Easting = spg.Easting;
            Northing = spg.Northing;
            Height = spg.Height;
            FixedPosition = spg.FixedPosition;
            FixedHeight = spg.FixedHeight;
            StdEasting = spg.StdEasting;
            StdNorthing = spg.StdNorthing;
            StdHeight = spg.StdHeight;
            IdealCE = spg.IdealCE;
            IdealHI = spg.IdealHI;
            FeatureCode = spg.FeatureCode;
            DeflectionE = spg.DeflectionE;
            DeflectionN = spg.DeflectionN;
            DeflectionFixed = spg.DeflectionFixed;
            GeoidHeight = spg.GeoidHeight;
        }

        /// <summary>
        /// A COM interface query; it throws InvalidCastException if the point lacks the grid
        /// interface.
        /// </summary>
        private ISurveyPointGrid GetSPGrd()
        {
            return (ISurveyPointGrid)_surveyPoint;
        }


        /// <summary>
        /// Needed only by GetExternalReliability.
        /// </summary>
        private ISurveyPointGrid2 GetSPGrd2()
        {
            return (ISurveyPointGrid2)_surveyPoint;
        }

        /// <summary>
        /// No property caches its value; every get and set is a call into the COM point.
        /// </summary>
        public string StationName { get { return GetSPGrd().StationName; } set { GetSPGrd().StationName = value; } }
        public move3DeselectionType Deselection { get { return GetSPGrd().Deselection; } set { GetSPGrd().Deselection = value; } }
        public double Easting { get { return GetSPGrd().Easting; } set { GetSPGrd().Easting = value; } }
        public double Northing { get { return GetSPGrd().Northing; } set { GetSPGrd().Northing = value; } }
        public double Height { get { return GetSPGrd().Height; } set { GetSPGrd().Height = value; } }
        public move3FixedType FixedPosition { get { return GetSPGrd().FixedPosition; } set { GetSPGrd().FixedPosition = value; } }
        public move3FixedType FixedHeight { get { return GetSPGrd().FixedHeight; } set { GetSPGrd().FixedHeight = value; } }
        /// <summary>
        /// The Std properties map to the COM point's Sd members.
        /// </summary>
        public double StdEasting { get { return GetSPGrd().SdEasting; } set { GetSPGrd().SdEasting = value; } }
        public double StdNorthing { get { return GetSPGrd().SdNorthing; } set { GetSPGrd().SdNorthing = value; } }
        public double StdHeight { get { return GetSPGrd().SdHeight; } set { GetSPGrd().SdHeight = value; } }
        public double IdealCE { get { return GetSPGrd().IdealCE; } set { GetSPGrd().IdealCE = value; } }
        public double IdealHI { get { return GetSPGrd().IdealHI; } set { GetSPGrd().IdealHI = value; } }
        public string FeatureCode { get { return GetSPGrd().FeatureCode; } set { GetSPGrd().FeatureCode = value; } }
        public double DeflectionE { get { return GetSPGrd().DeflectionE; } set { GetSPGrd().DeflectionE = value; } }
        public double DeflectionN { get { return GetSPGrd().DeflectionN; } set { GetSPGrd().DeflectionN = value; } }
        public move3FixedType DeflectionFixed { get { return GetSPGrd().DeflectionFixed; } set { GetSPGrd().DeflectionFixed = value; } }
        public double GeoidHeight { get { return GetSPGrd().GeoidHeight; } set { GetSPGrd().GeoidHeight = value; } }

        /// <summary>
        /// The station type starts as cENH and the coordinates as NaN, and they keep those values
        /// if the COM call does not write them. The return value is what the call puts in
        /// iUndefinedStation, or -1 if it writes nothing.
        /// </summary>
        public int GetAdjustedCoordinates(out double easting, out double northing, out double height, out move3StationType stationType)
        {
            int iUndefinedStation = -1;
            easting = Double.NaN;
            northing = Double.NaN;
            height = Double.NaN;
            stationType = move3StationType.cENH;
            GetSPGrd().GetAdjustedCoordinates(ref easting, ref northing, ref height, ref iUndefinedStation, ref stationType);
            return iUndefinedStation;
        }

        /// <summary>
        /// These are the six unique entries of the symmetric 3x3 east/north/height covariance
        /// matrix, taken row by row from its upper triangle.
        /// </summary>
        public void GetCovarianceMatrix(out double VarEast, out double CovarEastNorth, out double VarNorth, out double CovarEastHeight, out double CovarNorthHeight, out double VarHeight)
        {
            VarEast = Double.NaN;
            CovarEastNorth = Double.NaN;
            VarNorth = Double.NaN;
            CovarEastHeight = Double.NaN;
            CovarNorthHeight = Double.NaN;
            VarHeight = Double.NaN;
            GetSPGrd().GetCovarianceMatrix(ref VarEast, ref CovarEastNorth, ref VarNorth, ref CovarEastHeight, ref CovarNorthHeight, ref VarHeight);
        }

        /// <summary>
        /// Any value the COM call does not set stays NaN.
        /// </summary>
        public void GetStandardEllipses(out double semiMajorAxis, out double semiMinorAxis, out double orientation)
        {
            semiMajorAxis = Double.NaN;
            semiMinorAxis = Double.NaN;
            orientation = Double.NaN;
            GetSPGrd().GetStandardEllipses(ref semiMajorAxis, ref semiMinorAxis, ref orientation);
        }

        /// <summary>
        /// Fetched fresh from the COM point on each call.
        /// </summary>
        public double GetRadiusCriterionCircle()
        {
            return GetSPGrd().RadiusCriterionCircle;
        }

        public double GetSdAdjustedHeight()
        {
            return GetSPGrd().SdAdjustedHeight;
        }

        /// <summary>
        /// The three wrappers below fix the coordinate as easting, northing or height; both outputs
        /// start as NaN.
        /// </summary>
        private void GetInternalReliability(move3CoordinateType coordinateType, out double Mdb, out double Bnr)
        {
            Mdb = Double.NaN;
            Bnr = Double.NaN;
            GetSPGrd().GetInternalReliability(coordinateType, ref Mdb, ref Bnr);
        }

        public void GetInternalReliabilityEasting(out double Mdb, out double Bnr)
        {
            GetInternalReliability(move3CoordinateType.cEasting, out Mdb, out Bnr);
        }

        public void GetInternalReliabilityNorthing(out double Mdb, out double Bnr)
        {
            GetInternalReliability(move3CoordinateType.cNorthing, out Mdb, out Bnr);
        }

        public void GetInternalReliabilityHeight(out double Mdb, out double Bnr)
        {
            GetInternalReliability(move3CoordinateType.cHeight, out Mdb, out Bnr);
        }

        /// <summary>
        /// Works like GetInternalReliability, with one public wrapper per coordinate.
        /// </summary>
        private void GetWTest(move3CoordinateType coordinateType, out double wtest, out double factor, out double estimateError)
        {
            wtest = Double.NaN;
            factor = Double.NaN;
            estimateError = Double.NaN;
            GetSPGrd().GetWTest(coordinateType, ref wtest, ref factor, ref estimateError);
        }

        public void GetWTestEasting(out double wtest, out double factor, out double estimateError)
        {
            GetWTest(move3CoordinateType.cEasting, out wtest, out factor, out estimateError);
        }

        public void GetWTestNorthing(out double wtest, out double factor, out double estimateError)
        {
            GetWTest(move3CoordinateType.cNorthing, out wtest, out factor, out estimateError);
        }

        public void GetWTestHeight(out double wtest, out double factor, out double estimateError)
        {
            GetWTest(move3CoordinateType.cHeight, out wtest, out factor, out estimateError);
        }

        /// <summary>
        /// dimension starts at -1 because NaN does not exist for an int; the other five outputs
        /// start as NaN.
        /// </summary>
        public void GetTTest(out double ttest, out double factor, out int dimension, out double estimateErrorEast, out double estimateErrorNorth, out double estimateErrorHeight)
        {
            ttest = Double.NaN;
            factor = Double.NaN;
            dimension = -1;
            estimateErrorEast = Double.NaN;
            estimateErrorNorth = Double.NaN;
            estimateErrorHeight = Double.NaN;

            GetSPGrd().GetTTest(ref ttest, ref factor, ref dimension, ref estimateErrorEast, ref estimateErrorNorth, ref estimateErrorHeight);
        }

        /// <summary>
        /// Uses the second grid interface, so it throws if the COM point does not expose it; the
        /// outputs start as NaN.
        /// </summary>
        public void GetExternalReliability(out double externalLat, out double externalLon, out double externalHight)
        {
            externalLat = Double.NaN;
            externalLon = Double.NaN;
            externalHight = Double.NaN;

            GetSPGrd2().GetExternalReliability(ref externalLat, ref externalLon, ref externalHight);
        }
        
    }
}
