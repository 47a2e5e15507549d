/*
 * Wraps a geodetic survey point object from the MOVE3 COM library so the rest of the model can
 * create, copy and query it. A constructor creates the COM point through the project's engine and
 * keeps it in the inherited _surveyPoint field. AddToProject then registers it in the project's
 * survey data collection at an index equal to the current object count. Input properties read and
 * write straight through to the COM point, so this class holds none of those values itself. The
 * result methods preset every output to NaN (or -1) and pass it by ref, so an output the COM call
 * does not write keeps that preset value.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.GeneralObject;
using MOVE3COMLib;
using System;

namespace NaviModel.MOVE3
{
    public class SurveyPointGeodetic : SurveyPoint
    {
        /// <summary>
        /// Builds its own new Move3Project, so the point belongs to a fresh project and not to any
        /// caller's; the name reaches only the base constructor here.
        /// </summary>
        public SurveyPointGeodetic(): base(new Move3Project(), PointTypes.Geodetic, "New Survey Point")
        {
            _surveyPoint = GetMove3Project().GetEMOVE3().CreateSurveyPoint(move3PointType.cGeodetic);
        }

        /// <summary>
        /// Creates the COM point from the given project's engine and also writes stationName into
        /// that COM point, so the base and the COM object carry the same name.
        /// </summary>
        public SurveyPointGeodetic(Move3Project move3Project, string stationName = "New Geodetic Survey Point"): base(move3Project, PointTypes.Geodetic, stationName)
        {
            _surveyPoint = move3Project.GetEMOVE3().CreateSurveyPoint(move3PointType.cGeodetic);
            GetSPGeo().StationName = stationName;
        }

        /// <summary>
        /// The current object count becomes the key, so the point lands after the existing objects.
        /// With 3 objects present, it is added under 3, and 3 is both stored in _iStationPointIndex
        /// and returned.
        /// </summary>
        public override int AddToProject(Move3Project move3Project)
        {
            _iStationPointIndex = move3Project.NumberOfSurveyDataObjects;
            move3Project.GetSurveyDataObjectCollection().Add(_iStationPointIndex, (SurveyDataObject)_surveyPoint);

            return _iStationPointIndex;
        }

        /// <summary>
        /// Copies each input value from spg's COM point into this instance's own COM point through
        /// the properties, so the two remain separate COM objects. Adjusted results and test values
        /// come only from methods and are not copied.
        /// </summary>
        public void CopyFrom(SurveyPointGeodetic spg)
        {
            StationName = spg.StationName;
            Deselection = spg.Deselection;
            Latitude = spg.Latitude;
            Longitude = spg.Longitude;
            Height = spg.Height;
            FixedPosition = spg.FixedPosition;
            FixedHeight = spg.FixedHeight;
            SdLatitude = spg.SdLatitude;
            SdLongitude = spg.SdLongitude;
            SdHeight = spg.SdHeight;
            IdealCE = spg.IdealCE;
            IdealHI = spg.IdealHI;
            FeatureCode = spg.FeatureCode;
            DeflectionE = spg.DeflectionE;
            DeflectionN = spg.DeflectionN;
            DeflectionFixed = spg.DeflectionFixed;
            GeoidHeight = spg.GeoidHeight;
        }

        /// <summary>
        /// For a COM object this cast is an interface query, and it throws InvalidCastException if
        /// the object does not expose the interface.
        /// </summary>
        private ISurveyPointGeodetic GetSPGeo()
        {
            return (ISurveyPointGeodetic)_surveyPoint;
        }

        /// <summary>
        /// Used here only by GetExternalReliability.
        /// </summary>
        private ISurveyPointGeodetic2 GetSPGeo2()
        {
            return (ISurveyPointGeodetic2)_surveyPoint;
        }

        /// <summary>
        /// Each property touches the COM point on every access with no caching, so the values live
        /// only in the COM object.
        /// </summary>
        public string StationName { get { return GetSPGeo().StationName; } set { GetSPGeo().StationName = value; } }
        public move3DeselectionType Deselection { get { return GetSPGeo().Deselection; } set { GetSPGeo().Deselection = value; } }
        public double Latitude { get { return GetSPGeo().Latitude; } set { GetSPGeo().Latitude = value; } }
        public double Longitude { get { return GetSPGeo().Longitude; } set { GetSPGeo().Longitude = value; } }
        public double Height { get { return GetSPGeo().Height; } set { GetSPGeo().Height = value; } }
        public move3FixedType FixedPosition { get { return GetSPGeo().FixedPosition; } set { GetSPGeo().FixedPosition = value; } }
        public move3FixedType FixedHeight { get { return GetSPGeo().FixedHeight; } set { GetSPGeo().FixedHeight = value; } }
        public double SdLatitude { get { return GetSPGeo().SdLatitude; } set { GetSPGeo().SdLatitude = value; } }
        public double SdLongitude { get { return GetSPGeo().SdLongitude; } set { GetSPGeo().SdLongitude = value; } }
        public double SdHeight { get { return GetSPGeo().SdHeight; } set { GetSPGeo().SdHeight = value; } }
        public double IdealCE { get { return GetSPGeo().IdealCE; } set { GetSPGeo().IdealCE = value; } }
        public double IdealHI { get { return GetSPGeo().IdealHI; } set { GetSPGeo().IdealHI = value; } }
        public string FeatureCode { get { return GetSPGeo().FeatureCode; } set { GetSPGeo().FeatureCode = value; } }
        public double DeflectionE { get { return GetSPGeo().DeflectionE; } set { GetSPGeo().DeflectionE = value; } }
        public double DeflectionN { get { return GetSPGeo().DeflectionN; } set { GetSPGeo().DeflectionN = value; } }
        public move3FixedType DeflectionFixed { get { return GetSPGeo().DeflectionFixed; } set { GetSPGeo().DeflectionFixed = value; } }
        public double GeoidHeight { get { return GetSPGeo().GeoidHeight; } set { GetSPGeo().GeoidHeight = value; } }

        /// <summary>
        /// The preset values (NaN coordinates, cELL station type) reach the caller unchanged for
        /// any output the COM call leaves alone. The int returned is whatever the call writes into
        /// iUndefinedStation, or -1 if it writes nothing.
        /// </summary>
        public int GetAdjustedCoordinates(out double latitude, out double longitude, out double height, out move3StationType stationType)
        {
            int iUndefinedStation = -1;
            latitude = Double.NaN;
            longitude = Double.NaN;
            height = Double.NaN;
            stationType = move3StationType.cELL;
            GetSPGeo().GetAdjustedCoordinates(ref latitude, ref longitude, ref height, ref iUndefinedStation, ref stationType);
            return iUndefinedStation;
        }

        /// <summary>
        /// The six outputs are the distinct entries of the symmetric 3x3 latitude/longitude/height
        /// covariance matrix, given row by row along its upper triangle.
        /// </summary>
        public void GetCovarianceMatrix(out double VarLat, out double CovarLatLon, out double VarLon, out double CovarLatHeight, out double CovarLonHeight, out double VarHeight)
        {
            VarLat = Double.NaN;
            CovarLatLon = Double.NaN;
            VarLon = Double.NaN;
            CovarLatHeight = Double.NaN;
            CovarLonHeight = Double.NaN;
            VarHeight = Double.NaN;
            GetSPGeo().GetCovarianceMatrix(ref VarLat, ref CovarLatLon, ref VarLon, ref CovarLatHeight, ref CovarLonHeight, ref VarHeight);
        }

        /// <summary>
        /// NaN marks any axis or orientation the COM call does not set.
        /// </summary>
        public void GetStandardEllipses(out double semiMajorAxis, out double semiMinorAxis, out double orientation)
        {
            semiMajorAxis = Double.NaN;
            semiMinorAxis = Double.NaN;
            orientation = Double.NaN;
            GetSPGeo().GetStandardEllipses(ref semiMajorAxis, ref semiMinorAxis, ref orientation);
        }

        /// <summary>
        /// Read from the COM point on each call, not cached.
        /// </summary>
        public double GetRadiusCriterionCircle()
        {
            return GetSPGeo().RadiusCriterionCircle;
        }

        public double GetSdAdjustedHeight()
        {
            return GetSPGeo().SdAdjustedHeight;
        }

        /// <summary>
        /// Shared by the three public wrappers below, which differ only in the move3CoordinateType
        /// they pass.
        /// </summary>
        private void GetInternalReliability(move3CoordinateType coordinateType, out double Mdb, out double Bnr)
        {
            Mdb = Double.NaN;
            Bnr = Double.NaN;
            GetSPGeo().GetInternalReliability(coordinateType, ref Mdb, ref Bnr);
        }

        public void GetInternalReliabilityLatitude(out double Mdb, out double Bnr)
        {
            GetInternalReliability(move3CoordinateType.cLatitude, out Mdb, out Bnr);
        }

        public void GetInternalReliabilityLongitude(out double Mdb, out double Bnr)
        {
            GetInternalReliability(move3CoordinateType.cLongitude, out Mdb, out Bnr);
        }

        public void GetInternalReliabilityHeight(out double Mdb, out double Bnr)
        {
            GetInternalReliability(move3CoordinateType.cHeight, out Mdb, out Bnr);
        }

        /// <summary>
        /// The wrappers below choose latitude, longitude or height; all three outputs start as NaN.
        /// </summary>
        private void GetWTest(move3CoordinateType coordinateType, out double wtest, out double factor, out double estimateError)
        {
            wtest = Double.NaN;
            factor = Double.NaN;
            estimateError = Double.NaN;
            GetSPGeo().GetWTest(coordinateType, ref wtest, ref factor, ref estimateError);
        }

        public void GetWTestLatitude(out double wtest, out double factor, out double estimateError)
        {
            GetWTest(move3CoordinateType.cLatitude, out wtest, out factor, out estimateError);
        }

        public void GetWTestLongitude(out double wtest, out double factor, out double estimateError)
        {
            GetWTest(move3CoordinateType.cLongitude, out wtest, out factor, out estimateError);
        }

        public void GetWTestHeight(out double wtest, out double factor, out double estimateError)
        {
            GetWTest(move3CoordinateType.cHeight, out wtest, out factor, out estimateError);
        }

        /// <summary>
        /// dimension is an int, so it starts at -1 instead of NaN; -1 is what the caller sees if
        /// the COM method leaves it unwritten.
        /// </summary>
        public void GetTTest(out double ttest, out double factor, out int dimension, out double estimateErrorLat, out double estimateErrorLon, out double estimateErrorHeight)
        {
            ttest = Double.NaN;
            factor = Double.NaN;
            dimension = -1;
            estimateErrorLat = Double.NaN;
            estimateErrorLon = Double.NaN;
            estimateErrorHeight = Double.NaN;

            GetSPGeo().GetTTest(ref ttest, ref factor, ref dimension, ref estimateErrorLat, ref estimateErrorLon, ref estimateErrorHeight);
        }

        /// <summary>
        /// Goes through the second geodetic interface, so this call throws if the COM point does
        /// not expose that interface.
        /// </summary>
        public void GetExternalReliability(out double externalLat, out double externalLon, out double externalHight)
        {
            externalLat = Double.NaN;
            externalLon = Double.NaN;
            externalHight = Double.NaN;

            GetSPGeo2().GetExternalReliability(ref externalLat, ref externalLon, ref externalHight);
        }
        
    }
}
