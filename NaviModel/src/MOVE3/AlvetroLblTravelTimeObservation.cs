/*
 * Represents a travel-time observation as a MOVE3 total-station observation in which only the
 * distance component takes part. Both project constructors hand the LBLTravelTime type to the base
 * class and then, through GetObs(), activate distance and deactivate direction and zenith. The
 * CreateSurveyObservationInstance override rejects every type but LBLTravelTime and creates a
 * cTPSTotalStation observation through the project's EMOVE3 instance. CopyFrom copies another
 * instance's settings and forces direction and zenith off.
 */
using System;

namespace NaviModel.MOVE3
{
    public class AlvetroLblTravelTimeObservation : TPSTotalStationObservation
    {

        public AlvetroLblTravelTimeObservation(Move3Project move3Project) : base(move3Project, SurveyObservation.ObservationType.LBLTravelTime)
        {
            InitializeLblTravelTime();
            
        }

        public AlvetroLblTravelTimeObservation(Move3Project move3Project, string observationName) : base(move3Project, observationName, SurveyObservation.ObservationType.LBLTravelTime)
        {
            InitializeLblTravelTime();
            
        }

        /// <summary>
        /// Creates its own Move3Project, so the observation starts out detached from any existing
        /// project.
        /// </summary>
        public AlvetroLblTravelTimeObservation() : this(new Move3Project())
        {
        }

        /// <summary>
        /// Called after the base constructor has run. Leaving only distance active keeps direction
        /// and zenith readings out of any result that uses this observation.
        /// </summary>
        private void InitializeLblTravelTime()
        {
            GetObs().DeselectionDistance   = MOVE3COMLib.move3DeselectionType.cActive;
            GetObs().DeselectionDirection  = MOVE3COMLib.move3DeselectionType.cDeactivated;
            GetObs().DeselectionZenith     = MOVE3COMLib.move3DeselectionType.cDeactivated;
        }


        protected override void CreateSurveyObservationInstance(SurveyObservation.ObservationType obsType)
        {
            // Fails with ArgumentException for any other type before a COM object is created, so
            // nothing is allocated for a wrong type.
            if (obsType != SurveyObservation.ObservationType.LBLTravelTime) {
                throw new ArgumentException("Unsupported observation type: " + obsType.ToString()
                    + ". Must be specified as " + SurveyObservation.ObservationType.LBLTravelTime.ToString());
            }

            _observation = GetMove3Project().GetEMOVE3().CreateSurveyObservation(MOVE3COMLib.move3ObservationType.cTPSTotalStation);
        }

        /// <summary>
        /// Transfers names, heights, error values, eccentricities, scale factor and distance values
        /// from obs. Passing null throws NullReferenceException at the first property read.
        /// </summary>
        public void CopyFrom(AlvetroLblTravelTimeObservation obs)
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

            // Direction and zenith are fixed to cDeactivated rather than taken from obs, so the
            // distance-only setup survives the copy. DeselectionDistance is copied as it stands.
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
