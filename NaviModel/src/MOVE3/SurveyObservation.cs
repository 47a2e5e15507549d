/*
 * Declares the abstract base for survey observations, which holds the project, the observation
 * type and a wrapped ISurveyObservation. Concrete subclasses implement the project registration,
 * the copying of settings and measurements, and the creation of measurements from two positions
 * with a sound-velocity converter.
 */
using System;

using MOVE3COMLib;
using NaviModel.MOVE3.SoundVelocity;

using Alvetro.Common.MGeometry;
using Alvetro.GeodeticNetworks.Readers;

namespace NaviModel.MOVE3
{
	/// <summary>
	/// Base class for survey observations. 
	/// Derived concrete observation classes created by the SurveyMove3Factory
	/// </summary>
	public abstract class SurveyObservation
	{
		/// <summary>
		/// The Description attributes hold the display text for each type.
		/// </summary>
		public enum ObservationType
		{
			[System.ComponentModel.Description("TPS Total Station")]
			TPSTotalStation,
			[System.ComponentModel.Description("LBL Distance")]
			LBLDistance,
			[System.ComponentModel.Description("LBL Travel Time")]
			LBLTravelTime,
		}
		protected Move3Project _move3Project;
		protected ObservationType _observationType;
		/// <summary>
		/// Filled by the subclass through CreateSurveyObservationInstance during construction.
		/// </summary>
		protected ISurveyObservation _observation;

		public abstract int AddToProject(Move3Project m3Project);
		protected abstract void CreateSurveyObservationInstance(ObservationType obsType);

		public abstract void CopySettingsFrom(SurveyObservation obsRef);

		public abstract void CopyMeasurementFrom(SurveyObservation obsRef, IGeodeticNetworkObservationMeasurement measurement);

		public abstract void CopyMeasurementFrom(SurveyObservation obsRef);

		public abstract IGeodeticNetworkObservationMeasurement CreateIGeodeticNetworkObservationMeasurement(EVector3D posFrom, EVector3D posTo, ISoundVelocityConverter svConverter);

		public abstract void SetDimension(Int32 dimension);
		public abstract void SetDeselectionDistance(move3DeselectionType deselectionType);

		protected String _observationName = string.Empty;
		/// <summary>
		/// Starts at -1 and has no public setter, so only subclasses change it.
		/// </summary>
		protected Int32 _iObservationIndex = -1;


		protected SurveyObservation(Move3Project move3Project, ObservationType observationType, String observationName = "New Observation")
		{
			_move3Project = move3Project;
			_observationName = observationName;
			_observationType = observationType;

			// This abstract call runs the subclass override before the subclass constructor body
			// has run, so the override can only rely on fields set above or by field initializers.
			CreateSurveyObservationInstance(observationType);
		}

		public Move3Project GetMove3Project()
		{
			return _move3Project;
		}

		public String ObservationName
		{
			get { return _observationName; }
			set
			{
				_observationName = value;
			}
		}
		public Int32 ObservationIndex
		{
			get { return _iObservationIndex; }
		}

	}

}
