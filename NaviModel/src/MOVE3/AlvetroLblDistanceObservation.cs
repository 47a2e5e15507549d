/*
 * Wraps a MOVE3 total-station survey observation so that it carries a distance alone. Each
 * constructor passes the LBLDistance type to the base class. It then marks the distance component
 * active and the direction and zenith components deactivated on the object returned by GetObs().
 * The CreateSurveyObservationInstance override accepts LBLDistance only and builds the underlying
 * object as a cTPSTotalStation observation through the project's EMOVE3 instance. CopyFrom takes
 * values from another instance of this class but keeps direction and zenith switched off.
 */
using System;

namespace NaviModel.MOVE3
{
    public class AlvetroLblDistanceObservation : TPSTotalStationObservation
    {

        public AlvetroLblDistanceObservation(Move3Project move3Project) : base(move3Project, SurveyObservation.ObservationType.LBLDistance)
        {
            InitializeLblDistance();
            
        }

        public AlvetroLblDistanceObservation(Move3Project move3Project, string observationName) : base(move3Project, observationName, SurveyObservation.ObservationType.LBLDistance)
        {
            InitializeLblDistance();
            
        }

        /// <summary>
        /// Builds a new Move3Project, so this observation is not attached to any project the caller
        /// already holds.
        /// </summary>
        public AlvetroLblDistanceObservation() : this(new Move3Project())
        {
        }

        /// <summary>
        /// Runs after the base constructor, so GetObs() is expected to return the observation
        /// already built for this type. With only distance left active, the total-station object
        /// adds just a distance to the network.
        /// </summary>
        private void InitializeLblDistance()
        {
            GetObs().DeselectionDistance   = MOVE3COMLib.move3DeselectionType.cActive;
            GetObs().DeselectionDirection  = MOVE3COMLib.move3DeselectionType.cDeactivated;
            GetObs().DeselectionZenith     = MOVE3COMLib.move3DeselectionType.cDeactivated;
        }


        protected override void CreateSurveyObservationInstance(SurveyObservation.ObservationType obsType)
        {
            // Any other type throws ArgumentException, so this class cannot hold an observation
            // built for a different kind.
            if (obsType != SurveyObservation.ObservationType.LBLDistance) {
                throw new ArgumentException("Unsupported observation type: " + obsType.ToString()
                    + ". Must be specified as " + SurveyObservation.ObservationType.LBLDistance.ToString());
            }

            _observation = GetMove3Project().GetEMOVE3().CreateSurveyObservation(MOVE3COMLib.move3ObservationType.cTPSTotalStation);
        }

        /// <summary>
        /// Copies the point names, heights, centring and height errors, eccentricities, scale
        /// factor and distance values from obs. A null obs throws NullReferenceException on the
        /// first read.
        /// </summary>
        public void CopyFrom(AlvetroLblDistanceObservation obs)
        {

            ObservationName                 = obs.ObservationName;

            FromPointName                   = obs.FromPointName;
            ToPointName                     = obs.ToPointName;

            InstrumentHeight                = obs.InstrumentHeight;
            TargetHeight                    = obs.TargetHeight;

            InstrumentCentringError         = obs.InstrumentCentringError;
            HeightInstrError                = obs.HeightInstrError;

            TargetCenteringError            = obs.TargetCenteringError;
            TargetHeightError               = obs.TargetHeightError;

            Dimension                       = obs.Dimension;

            EccentricityFB                  = obs.EccentricityFB;
            EccentricityLR                  = obs.EccentricityLR;

            InstrumentHeightIndex           = obs.InstrumentHeightIndex;

            // Direction and zenith are set to cDeactivated rather than copied, so the copy stays
            // distance-only even when obs has them switched on. DeselectionDistance is copied as
            // it stands.
            DeselectionDirection            = MOVE3COMLib.move3DeselectionType.cDeactivated;
            ScaleFactor                     = obs.ScaleFactor;
            DeselectionDistance             = obs.DeselectionDistance;
            ReadingDistance                 = obs.ReadingDistance;
            SdAbsDistance                   = obs.SdAbsDistance;
            SdRelDistance                   = obs.SdRelDistance;

            DeselectionZenith               = MOVE3COMLib.move3DeselectionType.cDeactivated;

            Source                          = obs.Source;
        }




    }
}
