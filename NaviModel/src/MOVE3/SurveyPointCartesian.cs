/*
 * Wraps a MOVE3 Cartesian survey point. A constructor creates the engine point through the
 * project's engine, and every property then reads or writes that COM object live, with no local
 * copy. Input values (coordinates, standard deviations, fixing, deflections, geoid height) are
 * get/set properties. Adjustment results come back through methods that seed their out values with
 * NaN or -1 before the engine fills them through ref parameters. AddToProject appends the engine
 * point to a project's survey data collection and keeps the index it was stored at.
 */
using MOVE3COMLib;

namespace NaviModel.MOVE3
{
    public class SurveyPointCartesian : SurveyPoint
    {
        #region Constructors

        /// <summary>
        /// Builds its own new Move3Project, so the point belongs to a separate engine rather than
        /// to any project the caller already has.
        /// </summary>
        public SurveyPointCartesian()
            : base(new Move3Project(), PointTypes.Cartesian)
        {
            _surveyPoint = GetMove3Project().GetEMOVE3().CreateSurveyPoint(move3PointType.cCartesian);
        }

        /// <summary>
        /// stationName is applied to the engine point once it has been created.
        /// </summary>
        public SurveyPointCartesian(Move3Project move3Project, string stationName = "New Cartesian Survey Point")
            : base(move3Project, PointTypes.Cartesian, stationName)
        {
            // The engine point comes from the given project's engine; the name is then written
            // directly to it, without the base class's blank-name check.
            _surveyPoint = this.GetMove3Project().GetEMOVE3().CreateSurveyPoint(move3PointType.cCartesian);
            GetSPCar().StationName = stationName;
        }
        #endregion

        #region Methods

        public override int AddToProject(Move3Project move3Project)
        {
            // The index is the current object count, so the point is appended after the existing
            // objects; each call overwrites the stored index with the latest one.
            _iStationPointIndex = move3Project.NumberOfSurveyDataObjects;
            // Adds to the project passed in, which need not be the project whose engine created
            // the point.
            move3Project.GetSurveyDataObjectCollection().Add(_iStationPointIndex, (SurveyDataObject)this._surveyPoint);
            return _iStationPointIndex;
        }

        /// <summary>
        /// Copies only input values through the properties below; adjustment results are not copied
        /// because they are only read from the engine. The name goes first, through this class's
        /// StationName, so a blank source name is copied as is.
        /// </summary>
        public void CopyFrom(SurveyPointCartesian spc)
        {
            this.StationName = spc.StationName;
            this.Deselection = spc.Deselection;
            this.X = spc.X;
            this.Y = spc.Y;
            this.Z = spc.Z;
            this.Fixed = spc.Fixed;
            this.SdX = spc.SdX;
            this.SdY = spc.SdY;
            this.SdZ = spc.SdZ;
            this.IdealCE = spc.IdealCE;
            this.IdealHI = spc.IdealHI;
            this.FeatureCode = spc.FeatureCode;
            this.DeflectionE = spc.DeflectionE;
            this.DeflectionN = spc.DeflectionN;
            this.DeflectionFixed = spc.DeflectionFixed;
            this.GeoidHeight = spc.GeoidHeight;
        }

        /// <summary>
        /// Direct cast, so an engine object of any other point kind throws InvalidCastException;
        /// every property and result method goes through here.
        /// </summary>
        private MOVE3COMLib.SurveyPointCartesian GetSPCar()
        {
            return ((MOVE3COMLib.SurveyPointCartesian)(_surveyPoint));
        }

        /// <summary>
        /// Second COM interface on the same engine object; only GetExternalReliability needs it.
        /// </summary>
        private ISurveyPointCartesian2 GetSPCar2()
        {
            return ((ISurveyPointCartesian2)(_surveyPoint));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Hides the base StationName. Through a SurveyPointCartesian reference the name is written
        /// without the blank-name check, while a SurveyPoint-typed reference still uses the base
        /// setter.
        /// </summary>
        public string StationName
        {
            get { return GetSPCar().StationName; }
            set { GetSPCar().StationName = value; }
        }

        public move3DeselectionType Deselection
        {
            get { return GetSPCar().Deselection; }
            set { GetSPCar().Deselection = value; }
        }

        public double X
        {
            get { return GetSPCar().X; }
            set { GetSPCar().X = value; }
        }

        public double Y
        {
            get { return GetSPCar().Y; }
            set { GetSPCar().Y = value; }
        }

        public double Z
        {
            get { return GetSPCar().Z; }
            set { GetSPCar().Z = value; }
        }

        public move3FixedType Fixed
        {
            get { return GetSPCar().Fixed; }
            set { GetSPCar().Fixed = value; }
        }

        public double SdX
        {
            get { return GetSPCar().SdX; }
            set { GetSPCar().SdX = value; }
        }

        public double SdY
        {
            get { return GetSPCar().SdY; }
            set { GetSPCar().SdY = value; }
        }

        public double SdZ
        {
            get { return GetSPCar().SdZ; }
            set { GetSPCar().SdZ = value; }
        }

        public double IdealCE
        {
            get { return GetSPCar().IdealCE; }
            set { GetSPCar().IdealCE = value; }
        }

        public double IdealHI
        {
            get { return GetSPCar().IdealHI; }
            set { GetSPCar().IdealHI = value; }
        }

        public string FeatureCode
        {
            get { return GetSPCar().FeatureCode; }
            set { GetSPCar().FeatureCode = value; }
        }

        public double DeflectionE
        {
            get { return GetSPCar().DeflectionE; }
            set { GetSPCar().DeflectionE = value; }
        }

        public double DeflectionN
        {
            get { return GetSPCar().DeflectionN; }
            set { GetSPCar().DeflectionN = value; }
        }

        public move3FixedType DeflectionFixed
        {
            get { return GetSPCar().DeflectionFixed; }
            set { GetSPCar().DeflectionFixed = value; }
        }

        public double GeoidHeight
        {
            get { return GetSPCar().GeoidHeight; }
            set { GetSPCar().GeoidHeight = value; }
        }

        /// <summary>
        /// Outputs are seeded with NaN, -1 and cXYZ because the COM call takes them by ref. The
        /// returned int is the adjustment dimension: for example 3 means easting, northing and
        /// height were adjusted, which AdjustmentDimToString turns into text.
        /// </summary>
        public int GetAdjustedCoordinates(out double x, out double y, out double z, out move3StationType stationType)
        {
            int iAdjDim = -1;
            x = double.NaN;
            y = double.NaN;
            z = double.NaN;
            stationType = move3StationType.cXYZ;
            GetSPCar().GetAdjustedCoordinates(ref x, ref y, ref z, ref iAdjDim, ref stationType);
            return iAdjDim;
        }

        /// <summary>
        /// Returns the six distinct entries of the symmetric 3x3 covariance matrix in the order
        /// east, east-north, north, east-height, north-height, height; all start as NaN before the
        /// engine call.
        /// </summary>
        public void GetCovarianceMatrix(out double VarEast, out double CovarEastNorth, out double VarNorth, out double CovarEastHeight, out double CovarNorthHeight, out double VarHeight)
        {
            VarEast = double.NaN;
            CovarEastNorth = double.NaN;
            VarNorth = double.NaN;
            CovarEastHeight = double.NaN;
            CovarNorthHeight = double.NaN;
            VarHeight = double.NaN;
            GetSPCar().GetCovarianceMatrix(ref VarEast, ref CovarEastNorth, ref VarNorth, ref CovarEastHeight, ref CovarNorthHeight, ref VarHeight);
        }

        /// <summary>
        /// Fills the standard ellipse's semi-major axis, semi-minor axis and orientation from the
        /// engine, starting from NaN.
        /// </summary>
        public void GetStandardEllipses(out double semiMajorAxis, out double semiMinorAxis, out double orientation)
        {
            semiMajorAxis = double.NaN;
            semiMinorAxis = double.NaN;
            orientation = double.NaN;
            GetSPCar().GetStandardEllipses(ref semiMajorAxis, ref semiMinorAxis, ref orientation);
        }

        public double GetRadiusCriterionCircle()
        {
            return GetSPCar().RadiusCriterionCircle;
        }

        public double GetSdAdjustedHeight()
        {
            return GetSPCar().SdAdjustedHeight;
        }

        /// <summary>
        /// Shared worker for the X, Y and Z wrappers below: the coordinate type picks the
        /// geocentric axis, and the engine writes that axis's Mdb and Bnr values over the NaN
        /// seeds.
        /// </summary>
        private void GetInternalReliability(move3CoordinateType coordinateType, out double Mdb, out double Bnr)
        {
            Mdb = double.NaN;
            Bnr = double.NaN;
            GetSPCar().GetInternalReliability(coordinateType, ref Mdb, ref Bnr);
        }

        public void GetInternalReliabilityX(out double Mdb, out double Bnr)
        {
            this.GetInternalReliability(move3CoordinateType.cXGeocentric, out Mdb, out Bnr);
        }

        public void GetInternalReliabilityY(out double Mdb, out double Bnr)
        {
            this.GetInternalReliability(move3CoordinateType.cYGeocentric, out Mdb, out Bnr);
        }

        public void GetInternalReliabilityZ(out double Mdb, out double Bnr)
        {
            this.GetInternalReliability(move3CoordinateType.cZGeocentric, out Mdb, out Bnr);
        }

        /// <summary>
        /// Shared worker for the per-axis W-test wrappers: the coordinate type picks the axis, and
        /// the engine fills the test value, its factor and the estimated error.
        /// </summary>
        private void GetWTest(move3CoordinateType coordinateType, out double wtest, out double factor, out double estimateError)
        {
            wtest = double.NaN;
            factor = double.NaN;
            estimateError = double.NaN;
            GetSPCar().GetWTest(coordinateType, ref wtest, ref factor, ref estimateError);
        }

        public void GetWTestX(out double wtest, out double factor, out double estimateError)
        {
            this.GetWTest(move3CoordinateType.cXGeocentric, out wtest, out factor, out estimateError);
        }

        public void GetWTestY(out double wtest, out double factor, out double estimateError)
        {
            this.GetWTest(move3CoordinateType.cYGeocentric, out wtest, out factor, out estimateError);
        }

        public void GetWTestZ(out double wtest, out double factor, out double estimateError)
        {
            this.GetWTest(move3CoordinateType.cZGeocentric, out wtest, out factor, out estimateError);
        }

        /// <summary>
        /// One call for the combined point test: the engine fills the test value, its factor, the
        /// dimension (seeded -1) and an estimated error per axis.
        /// </summary>
        public void GetTTest(out double ttest, out double factor, out int dimension, out double estimateErrorX, out double estimateErrorY, out double estimateErrorZ)
        {
            ttest = double.NaN;
            factor = double.NaN;
            dimension = -1;
            estimateErrorX = double.NaN;
            estimateErrorY = double.NaN;
            estimateErrorZ = double.NaN;
            GetSPCar().GetTTest(ref ttest, ref factor, ref dimension, ref estimateErrorX, ref estimateErrorY, ref estimateErrorZ);
        }

        /// <summary>
        /// Uses the second interface, so the cast throws if the engine object does not implement
        /// it.
        /// </summary>
        public void GetExternalReliability(out double externalX, out double externalY, out double externalZ)
        {
            externalX = double.NaN;
            externalY = double.NaN;
            externalZ = double.NaN;
            GetSPCar2().GetExternalReliability(ref externalX, ref externalY, ref externalZ);
        }
        #endregion
    }
}
