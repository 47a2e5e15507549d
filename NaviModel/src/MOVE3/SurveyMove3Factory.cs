/*
 * Creates MOVE3 observation and point objects from a type value and binds each new object to the
 * project given to the constructor. Callers such as NmSurveyPointManager take the point this
 * returns and wrap it in a tree node. Types outside the handled cases throw instead of returning
 * null.
 */
using System;

using MOVE3COMLib;

namespace NaviModel.MOVE3
{
	/// <summary>
	/// It is the SurveyMove3Factory that provides a set of methods
	/// for creation of observation and point types.
	/// </summary>
	public class SurveyMove3Factory
	{
		private Move3Project _m3Project;

		public SurveyMove3Factory(Move3Project project)
		{
			_m3Project = project;
		}

		
		/// <summary>
		/// Only the three listed observation types are built; any other value throws
		/// NotSupportedException.
		/// </summary>
		public SurveyObservation CreateMove3Observation(SurveyObservation.ObservationType observationType)
		{
			switch (observationType)
			{
				case SurveyObservation.ObservationType.TPSTotalStation:
					return new TPSTotalStationObservation(_m3Project);
				case SurveyObservation.ObservationType.LBLDistance:
					return new AlvetroLblDistanceObservation(_m3Project);
				case SurveyObservation.ObservationType.LBLTravelTime:
					return new AlvetroLblTravelTimeObservation(_m3Project);
				default:
					throw new NotSupportedException("Observation type " + observationType.ToString() + " if not supported.");
			}
		}

		/// <summary>
		/// The names passed here are placeholders; callers overwrite StationName right after
		/// creation.
		/// </summary>
		public SurveyPoint CreateMove3Point(SurveyPoint.PointTypes move3PointType)
		{
			SurveyPoint move3Point = null;

			switch (move3PointType)
			{
				case SurveyPoint.PointTypes.Cartesian:
					move3Point = new SurveyPointCartesian(_m3Project, "New Cartesian Survey Point");
					break;
				case SurveyPoint.PointTypes.Geodetic:
					move3Point = new SurveyPointGeodetic(_m3Project, "New Geodetic Survey Point");
					break;
				case SurveyPoint.PointTypes.Grid:
					move3Point = new SurveyPointGrid(_m3Project, "New Grid Survey Point");
					break;
				default:
					throw new ArgumentException("Invalid survey point type specified", "move3PointType");
			}
            return move3Point;
		}
	}
}
