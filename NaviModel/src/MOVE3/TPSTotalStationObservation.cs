/*
 * Wraps a MOVE3 total-station observation, holding a direction, a distance and a zenith reading
 * between two named points, as a SurveyObservation. CreateSurveyObservationInstance builds the
 * engine object, and GetObs casts it to ITPSTotalStation for every property and method. Settings
 * (points, heights, centring errors, eccentricities, deselection) and measurements (readings with
 * their standard deviations) are copied separately. CopyFrom runs both copies and then copies
 * Source. Adjustment results (MDB, BNR, redundancy, residuals, W-tests) are read back from the
 * engine after adjustment, and AddToProject appends the observation to a project's survey data
 * collection.
 */
using System;
using MOVE3COMLib;
using Alvetro.Common.MGeometry;
using NaviModel.MOVE3.SoundVelocity;
using Alvetro.GeodeticNetworks.Readers;

namespace NaviModel.MOVE3
{
    public class TPSTotalStationObservation : SurveyObservation
    {

        protected TPSTotalStationObservation(Move3Project move3Project, SurveyObservation.ObservationType observationType)
            : base(move3Project, observationType)
        {
        }

        protected TPSTotalStationObservation(Move3Project move3Project, string observationName, SurveyObservation.ObservationType observationType)
            : base(move3Project, observationType, observationName)
        {
        }

        public TPSTotalStationObservation(Move3Project move3Project)
            : base(move3Project, ObservationType.TPSTotalStation)
        {
        }

        /// <summary>
        /// Uses a new Move3Project of its own instead of an existing project.
        /// </summary>
        public TPSTotalStationObservation()
            : this(new Move3Project())
        {
        }

        protected override void CreateSurveyObservationInstance(ObservationType obsType)
        {
            // Only the total-station type is accepted; any other observation type throws
            // ArgumentException before an engine object is created.
            if (obsType != ObservationType.TPSTotalStation)
            {
                throw new ArgumentException($"Unsupport observation type: {obsType}. Must be specified as {ObservationType.TPSTotalStation}");
            }
            _observation = GetMove3Project().GetEMOVE3().CreateSurveyObservation(move3ObservationType.cTPSTotalStation);
        }

        public override void CopySettingsFrom(SurveyObservation obsRef)
        {
            // The cast makes overload resolution pick the private TPSTotalStationObservation
            // overload instead of calling this method again. An observation of another class
            // throws InvalidCastException.
            CopySettingsFrom((TPSTotalStationObservation)obsRef);
        }

        public override void CopyMeasurementFrom(SurveyObservation obsRef, IGeodeticNetworkObservationMeasurement measurement)
        {
            // First copies every reading and its standard deviations from obsRef. Then only the
            // distance and its absolute deviation are replaced: with a range of 125.4 and a
            // default error of 0.02, ReadingDistance becomes 125.4 and SdAbsDistance 0.02, while
            // the direction and zenith keep the copied values.
            this.CopyMeasurementFrom(obsRef);
            this.ReadingDistance = measurement.ObservationRange_m;
            this.SdAbsDistance = measurement.DefaultError_m;
        }

        public override void CopyMeasurementFrom(SurveyObservation obsRef)
        {
            CopyMeasurementFrom((TPSTotalStationObservation)obsRef);
        }

        public override IGeodeticNetworkObservationMeasurement CreateIGeodeticNetworkObservationMeasurement(EVector3D posFrom, EVector3D posTo, ISoundVelocityConverter svConverter)
        {
            // The Measurement is built from this observation, the sound-velocity converter and the
            // two end positions, in that order.
            return new Measurement(this, svConverter, posFrom, posTo);
        }

        /// <summary>
        /// Lets callers holding a SurveyObservation set the dimension without knowing this type.
        /// </summary>
        public override void SetDimension(int dimension)
        {
            this.Dimension = dimension;
        }

        /// <summary>
        /// Lets callers holding a SurveyObservation set the distance deselection; the direction and
        /// zenith deselections are left as they are.
        /// </summary>
        public override void SetDeselectionDistance(move3DeselectionType deselectionType)
        {
            this.DeselectionDistance = deselectionType;
        }

        /// <summary>
        /// Casts on each call, so every property reads or writes the live engine object; protected
        /// so subclasses share the same object.
        /// </summary>
        protected ITPSTotalStation GetObs()
        {
            return (ITPSTotalStation)_observation;
        }

        /// <summary>
        /// Resets every writable engine field. Names and Source become empty, the numeric fields
        /// become 0, all three components are set active, and Dimension is set to 3. It also clears
        /// the fields that only hold adjustment results, such as MDB, redundancy and residuals.
        /// </summary>
        private void InitializeParametres()
        {
            GetObs().FromPointName = string.Empty;
            GetObs().ToPointName = string.Empty;
            GetObs().InstrumentHeight = 0;
            GetObs().TargetHeight = 0;
            GetObs().InstrumentCentringError = 0;
            GetObs().HeightInstrError = 0;
            GetObs().TargetCentringError = 0;
            GetObs().TargetHeightError = 0;
            GetObs().Dimension = 3;
            GetObs().EccentricityFB = 0;
            GetObs().EccentricityLR = 0;
            GetObs().InstrumentHeightIndex = 0;
            GetObs().DirectionSeries = 0;
            GetObs().DeselectionDirection = move3DeselectionType.cActive;
            GetObs().ReadingDirection = 0;
            GetObs().SdAbsDirection = 0;
            GetObs().SdRelDirection = 0;
            GetObs().ScaleFactor = 0;
            GetObs().DeselectionDistance = move3DeselectionType.cActive;
            GetObs().ReadingDistance = 0;
            GetObs().SdAbsDistance = 0;
            GetObs().SdRelDistance = 0;
            GetObs().RefractionCoeff = 0;
            GetObs().DeselectionZenith = move3DeselectionType.cActive;
            GetObs().ReadingZenith = 0;
            GetObs().SdAbsZenith = 0;
            GetObs().SdRelZenith = 0;
            GetObs().EccentricityPointAfterPrism = 0;
            GetObs().EccentricityPointForePrism = 0;
            GetObs().EccentricityPointLeftPrism = 0;
            GetObs().EccentricityPointRightPrism = 0;
            GetObs().MDBDirection = 0;
            GetObs().MDBDistance = 0;
            GetObs().MDBZenith = 0;
            GetObs().RedundancyDirection = 0;
            GetObs().RedundancyDistance = 0;
            GetObs().RedundancyZenith = 0;
            GetObs().ResidualDirection = 0;
            GetObs().ResidualDistance = 0;
            GetObs().ResidualZenith = 0;
            GetObs().Source = string.Empty;
        }

        public string FromPointName
        {
            get { return GetObs().FromPointName; }
            set { GetObs().FromPointName = value; }
        }

        public string ToPointName
        {
            get { return GetObs().ToPointName; }
            set { GetObs().ToPointName = value; }
        }

        public double InstrumentHeight
        {
            get { return GetObs().InstrumentHeight; }
            set { GetObs().InstrumentHeight = value; }
        }

        public double TargetHeight
        {
            get { return GetObs().TargetHeight; }
            set { GetObs().TargetHeight = value; }
        }

        public double InstrumentCentringError
        {
            get { return GetObs().InstrumentCentringError; }
            set { GetObs().InstrumentCentringError = value; }
        }

        public double HeightInstrError
        {
            get { return GetObs().HeightInstrError; }
            set { GetObs().HeightInstrError = value; }
        }

        /// <summary>
        /// Maps to the engine's TargetCentringError, so the two spellings are the same value.
        /// </summary>
        public double TargetCenteringError
        {
            get { return GetObs().TargetCentringError; }
            set { GetObs().TargetCentringError = value; }
        }

        public double TargetHeightError
        {
            get { return GetObs().TargetHeightError; }
            set { GetObs().TargetHeightError = value; }
        }

        /// <summary>
        /// Copied by CopySettingsFrom and set directly by SetDimension.
        /// </summary>
        public int Dimension
        {
            get { return GetObs().Dimension; }
            set { GetObs().Dimension = value; }
        }

        public double EccentricityFB
        {
            get { return GetObs().EccentricityFB; }
            set { GetObs().EccentricityFB = value; }
        }

        public double EccentricityLR
        {
            get { return GetObs().EccentricityLR; }
            set { GetObs().EccentricityLR = value; }
        }

        public int InstrumentHeightIndex
        {
            get { return GetObs().InstrumentHeightIndex; }
            set { GetObs().InstrumentHeightIndex = value; }
        }

        public int DirectionSeries
        {
            get { return GetObs().DirectionSeries; }
            set { GetObs().DirectionSeries = value; }
        }

        public move3DeselectionType DeselectionDirection
        {
            get { return GetObs().DeselectionDirection; }
            set { GetObs().DeselectionDirection = value; }
        }

        /// <summary>
        /// The plural name maps to the engine's singular ReadingDirection.
        /// </summary>
        public double ReadingDirections
        {
            get { return GetObs().ReadingDirection; }
            set { GetObs().ReadingDirection = value; }
        }

        public double SdAbsDirection
        {
            get { return GetObs().SdAbsDirection; }
            set { GetObs().SdAbsDirection = value; }
        }

        public double SdRelDirection
        {
            get { return GetObs().SdRelDirection; }
            set { GetObs().SdRelDirection = value; }
        }

        public int ScaleFactor
        {
            get { return GetObs().ScaleFactor; }
            set { GetObs().ScaleFactor = value; }
        }

        /// <summary>
        /// Also set by SetDeselectionDistance; copied with the settings, not with the measurement.
        /// </summary>
        public move3DeselectionType DeselectionDistance
        {
            get { return GetObs().DeselectionDistance; }
            set { GetObs().DeselectionDistance = value; }
        }

        public double ReadingDistance
        {
            get { return GetObs().ReadingDistance; }
            set { GetObs().ReadingDistance = value; }
        }

        public double SdAbsDistance
        {
            get { return GetObs().SdAbsDistance; }
            set { GetObs().SdAbsDistance = value; }
        }

        public double SdRelDistance
        {
            get { return GetObs().SdRelDistance; }
            set { GetObs().SdRelDistance = value; }
        }

        public int RefractionCoeff
        {
            get { return GetObs().RefractionCoeff; }
            set { GetObs().RefractionCoeff = value; }
        }

        public move3DeselectionType DeselectionZenith
        {
            get { return GetObs().DeselectionZenith; }
            set { GetObs().DeselectionZenith = value; }
        }

        public double ReadingZenith
        {
            get { return GetObs().ReadingZenith; }
            set { GetObs().ReadingZenith = value; }
        }

        public double SdAbsZenith
        {
            get { return GetObs().SdAbsZenith; }
            set { GetObs().SdAbsZenith = value; }
        }

        public double SdRelZenith
        {
            get { return GetObs().SdRelZenith; }
            set { GetObs().SdRelZenith = value; }
        }

        /// <summary>
        /// The four prism eccentricities can only be written, and only from inside this class; none
        /// of the copy methods carries them.
        /// </summary>
        private double EccentricityPointAfterPrism
        {
            set { GetObs().EccentricityPointAfterPrism = value; }
        }

        private double EccentricityPointForePrism
        {
            set { GetObs().EccentricityPointForePrism = value; }
        }

        private double EccentricityPointLeftPrism
        {
            set { GetObs().EccentricityPointLeftPrism = value; }
        }

        private double EccentricityPointRightPrism
        {
            set { GetObs().EccentricityPointRightPrism = value; }
        }

        /// <summary>
        /// The MDB, redundancy and residual values appear both as settable properties and as the
        /// Get methods below; both read the same engine field.
        /// </summary>
        public double MDBDirection
        {
            get { return GetObs().MDBDirection; }
            set { GetObs().MDBDirection = value; }
        }

        public double MDBDistance
        {
            get { return GetObs().MDBDistance; }
            set { GetObs().MDBDistance = value; }
        }

        public double MDBZenith
        {
            get { return GetObs().MDBZenith; }
            set { GetObs().MDBZenith = value; }
        }

        public double RedundancyDirection
        {
            get { return GetObs().RedundancyDirection; }
            set { GetObs().RedundancyDirection = value; }
        }

        public double RedundancyDistance
        {
            get { return GetObs().RedundancyDistance; }
            set { GetObs().RedundancyDistance = value; }
        }

        public double RedundancyZenith
        {
            get { return GetObs().RedundancyZenith; }
            set { GetObs().RedundancyZenith = value; }
        }

        public double ResidualDirection
        {
            get { return GetObs().ResidualDirection; }
            set { GetObs().ResidualDirection = value; }
        }

        public double ResidualDistance
        {
            get { return GetObs().ResidualDistance; }
            set { GetObs().ResidualDistance = value; }
        }

        public double ResidualZenith
        {
            get { return GetObs().ResidualZenith; }
            set { GetObs().ResidualZenith = value; }
        }

        /// <summary>
        /// Neither private copy helper copies Source; only CopyFrom does, after both of them.
        /// </summary>
        public string Source
        {
            get { return GetObs().Source; }
            set { GetObs().Source = value; }
        }

        public double GetRedundancyDirection()
        {
            return GetObs().RedundancyDirection;
        }

        public double GetRedundancyDistance()
        {
            return GetObs().RedundancyDistance;
        }

        public double GetRedundancyZenith()
        {
            return GetObs().RedundancyZenith;
        }

        public double GetMDBDirection()
        {
            return GetObs().MDBDirection;
        }

        public double GetMDBDistance()
        {
            return GetObs().MDBDistance;
        }

        public double GetMDBZenith()
        {
            return GetObs().MDBZenith;
        }

        /// <summary>
        /// The BNR values, and the W-test values below, have no property. They can only be read
        /// through these methods, straight from the engine.
        /// </summary>
        public double GetBNRDirection()
        {
            return GetObs().BNRDirection;
        }

        public double GetBNRDistance()
        {
            return GetObs().BNRDistance;
        }

        public double GetBNRZenith()
        {
            return GetObs().BNRZenith;
        }

        public double GetResidualDirection()
        {
            return GetObs().ResidualDirection;
        }

        public double GetResidualDistance()
        {
            return GetObs().ResidualDistance;
        }

        public double GetResidualZenith()
        {
            return GetObs().ResidualZenith;
        }

        /// <summary>
        /// Each W-test value has a matching factor and estimated error, exposed per component
        /// (direction, distance, zenith) by the methods that follow.
        /// </summary>
        public double GetWTestDirection()
        {
            return GetObs().WTestDirection;
        }

        public double GetWTestDistance()
        {
            return GetObs().WTestDistance;
        }

        public double GetWTestZenith()
        {
            return GetObs().WTestZenith;
        }

        public double GetWTestFactorDirection()
        {
            return GetObs().WTestFactorDirection;
        }

        public double GetWTestFactorDistance()
        {
            return GetObs().WTestFactorDistance;
        }

        public double GetWTestFactorZenith()
        {
            return GetObs().WTestFactorZenith;
        }

        public double GetWTestEstErrorDirection()
        {
            return GetObs().WTestEstErrorDirection;
        }

        public double GetWTestEstErrorDistance()
        {
            return GetObs().WTestEstErrorDistance;
        }

        public double GetWTestEstErrorZenith()
        {
            return GetObs().WTestEstErrorZenith;
        }

        public override int AddToProject(Move3Project m3Project)
        {
            // The index is the current object count, so the observation is appended after the
            // existing objects; each call overwrites _iObservationIndex with the latest position.
            _iObservationIndex = m3Project.NumberOfSurveyDataObjects;
            m3Project.GetSurveyDataObjectCollection().Add(_iObservationIndex, (SurveyDataObject)GetObs());
            return _iObservationIndex;
        }

        /// <summary>
        /// Settings are copied first, then the measurement, then Source. This is a typed call, so
        /// it goes straight to the private overloads without a cast. It is virtual so subclasses
        /// can copy their own fields as well.
        /// </summary>
        public virtual void CopyFrom(TPSTotalStationObservation obs)
        {
            CopySettingsFrom(obs);
            CopyMeasurementFrom(obs);
            this.Source = obs.Source;
        }

        /// <summary>
        /// Copies the readings and their absolute and relative standard deviations for direction,
        /// distance and zenith; adjustment results are not copied.
        /// </summary>
        private void CopyMeasurementFrom(TPSTotalStationObservation obs)
        {
            this.ReadingDirections = obs.ReadingDirections;
            this.SdAbsDirection = obs.SdAbsDirection;
            this.SdRelDirection = obs.SdRelDirection;
            this.ReadingDistance = obs.ReadingDistance;
            this.SdAbsDistance = obs.SdAbsDistance;
            this.SdRelDistance = obs.SdRelDistance;
            this.ReadingZenith = obs.ReadingZenith;
            this.SdAbsZenith = obs.SdAbsZenith;
            this.SdRelZenith = obs.SdRelZenith;
        }

        /// <summary>
        /// Copies the base ObservationName along with the point names, heights, centring errors,
        /// dimension, eccentricities, series, scale factor, refraction coefficient and all three
        /// deselection flags; readings and prism eccentricities are left out.
        /// </summary>
        private void CopySettingsFrom(TPSTotalStationObservation obs)
        {
            this.ObservationName = obs.ObservationName;
            this.FromPointName = obs.FromPointName;
            this.ToPointName = obs.ToPointName;
            this.InstrumentHeight = obs.InstrumentHeight;
            this.TargetHeight = obs.TargetHeight;
            this.InstrumentCentringError = obs.InstrumentCentringError;
            this.HeightInstrError = obs.HeightInstrError;
            this.TargetCenteringError = obs.TargetCenteringError;
            this.TargetHeightError = obs.TargetHeightError;
            this.Dimension = obs.Dimension;
            this.EccentricityFB = obs.EccentricityFB;
            this.EccentricityLR = obs.EccentricityLR;
            this.InstrumentHeightIndex = obs.InstrumentHeightIndex;
            this.DirectionSeries = obs.DirectionSeries;
            this.DeselectionDirection = obs.DeselectionDirection;
            this.ScaleFactor = obs.ScaleFactor;
            this.DeselectionDistance = obs.DeselectionDistance;
            this.RefractionCoeff = obs.RefractionCoeff;
            this.DeselectionZenith = obs.DeselectionZenith;
        }
    }
}
