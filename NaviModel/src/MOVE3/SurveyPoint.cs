/*
 * Abstract base for a survey point backed by a MOVE3 COM engine object. It holds the owning
 * project, the point type and the engine point. A subclass must create the engine point and assign
 * it before StationName is used. Subclasses implement AddToProject, which appends the engine point
 * to a project and records its position in _iStationPointIndex.
 */
using MOVE3COMLib;

namespace NaviModel.MOVE3
{
    public abstract class SurveyPoint
    {
        public enum PointTypes { Grid, Geodetic, Cartesian };

        protected Move3Project _move3Project = null;
        protected PointTypes _pointType;
        protected ISurveyPoint _surveyPoint = null;

        #region methods
        protected SurveyPoint(Move3Project move3Project, PointTypes pointType, string stationName = "New Survey Point")
        {
            _move3Project = move3Project;
            _pointType = pointType;
        }

        public Move3Project GetMove3Project()
        {
            return _move3Project;
        }

        public void SetMove3Project(Move3Project project)
        {
            _move3Project = project;
        }

        public PointTypes GetPointType()
        {
            return _pointType;
        }

        public ISurveyPoint GetSurveyPoint()
        {
            return _surveyPoint;
        }

        public string StationName
        {
            // Reads straight from the engine point, so this throws while _surveyPoint is still
            // null.
            get { return _surveyPoint.StationName; }
            set { 
                // Empty or whitespace-only names are ignored, so the point keeps its current name;
                // an accepted name is stored untrimmed.
                if(!string.IsNullOrEmpty(value.Trim()))
                {
                    _surveyPoint.StationName = value; 
                }
            }
        }

        /// <summary>
        /// Turns an adjustment dimension, such as the one GetAdjustedCoordinates returns, into
        /// text; for example 2 means only easting and northing were adjusted, and a value outside
        /// 0..3 throws.
        /// </summary>
        public static string AdjustmentDimToString(int adjustmentDimension)
        {
            switch (adjustmentDimension)
            {
                case 0: { return "Point not adjusted."; }
                case 1: { return "Height adjusted."; }
                case 2: { return "Easting and Northing adjusted."; }
                case 3: { return "Easting, Northing and Height adjusted."; }
                default: { throw new System.ArgumentOutOfRangeException("adjustmentDimension", "Only values of [0..3] are accepted."); }
            }
        }

        public abstract int AddToProject(Move3Project move3Project);
        #endregion

        #region properties
        public int StationPointIndex
        {
            get { return _iStationPointIndex; }
        }

        /// <summary>
        /// Stays -1 until AddToProject records where the point sits in a project's survey data
        /// collection.
        /// </summary>
        protected int _iStationPointIndex = -1;
        #endregion

    }
}
