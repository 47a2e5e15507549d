/*
 * Keeps the display settings for a MOVE3 survey network and wraps one MOVE3 engine instance per
 * project. Move3ConfigDisplay holds colors, an ellipse line width and sound-velocity
 * transparencies, and several of its setters force a fixed alpha onto incoming colors.
 * Move3Project creates the engine in its constructor and hands out configuration, display and
 * factory objects that are built lazily. It runs engine steps such as input verification,
 * pre-analysis, loop detection, geoid interpolation, provisional coordinates, design and
 * adjustment, each rethrowing engine errors as EMOVE3Exception and otherwise returning a new
 * Move3Statistics. Dispose releases the engine, and engine-backed members cannot be used after
 * that.
 */
using System;
using System.IO;
using System.Threading;
using Alvetro.GeodeticNetworks.MOVE3;
using MOVE3COMLib;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// Defines the configuration and display configuration of a Move3 project
    /// </summary>
    public class Move3ConfigDisplay
    {

        /// <summary>
        /// Alpha values used by the field initializers below; both are 255, so the initial colors
        /// start fully opaque.
        /// </summary>
        private static int iAlphaDefault = 255;
        private static int iAlphaGlobalDefault = 255;

        /// <summary>
        /// Per-instance alpha applied by the setters: iAlpha for the selection and deactivated
        /// colors, iAlphaGlobal for the network and error-ellipse colors. Both are private and
        /// nothing in this class changes them, so every setter that uses them stores an opaque
        /// color.
        /// </summary>
        private int iAlpha = iAlphaDefault;
        private int iAlphaGlobal = iAlphaGlobalDefault;

        /// <summary>
        /// Initial colors. AssignDefaultSettings in the constructor sets most of them again, but
        /// the fixed and free point colors keep only these initial values.
        /// </summary>
        private System.Drawing.Color _SurveyPointSelectionColor = System.Drawing.Color.FromArgb(iAlphaDefault, System.Drawing.Color.Blue);
        private System.Drawing.Color _SurveyObservationSelectionColor = System.Drawing.Color.FromArgb(iAlphaDefault, System.Drawing.Color.Green);
        private System.Drawing.Color _SurveyObservationDeactivatedColor = System.Drawing.Color.FromArgb(iAlphaDefault, System.Drawing.Color.Red);
        private System.Drawing.Color _SurveyNetworkColor = System.Drawing.Color.FromArgb(iAlphaGlobalDefault, System.Drawing.Color.Yellow);
        private System.Drawing.Color _surveyPointFixedColor = System.Drawing.Color.FromArgb(iAlphaGlobalDefault, System.Drawing.Color.Red);
        private System.Drawing.Color _surveyPointFreeColor = System.Drawing.Color.FromArgb(iAlphaGlobalDefault, System.Drawing.Color.Green);
        private System.Drawing.Color _ErrorEllipseColor = System.Drawing.Color.FromArgb(iAlphaGlobalDefault, System.Drawing.Color.GreenYellow);
        /// <summary>
        /// Error ellipse line width in pixels; the setter never lets it drop to zero or below.
        /// </summary>
        private int _ErrorEllipsePixelWidth = 4;
        private System.Drawing.Color _ErrorEllipseAxisColor = System.Drawing.Color.FromArgb(iAlphaGlobalDefault, System.Drawing.Color.Red);
        private System.Drawing.Color _colorSoundVelocityLayer = System.Drawing.Color.Aqua;
        /// <summary>
        /// Transparencies are stored as percentages, 20.0 by default, and no setter limits their
        /// range.
        /// </summary>
        private double _transparencySoundVelocityLayerPct = 20.0;
        private System.Drawing.Color _colorSoundVelocityBeam = System.Drawing.Color.Aquamarine;
        private double _transparencySoundVelocityBeamPct = 20.0;
        private System.Drawing.Color _colorSoundVelocityProfile = System.Drawing.Color.Yellow;



        public Move3ConfigDisplay()
        {
            AssignDefaultSettings();
        }


        /// <summary>
        /// Restores the defaults using iAlpha for every alpha-forced color, including the network
        /// and ellipse colors whose setters use iAlphaGlobal. Because both values are 255, the
        /// result is the same either way.
        /// </summary>
        private void AssignDefaultSettings()
        {
            _SurveyPointSelectionColor = System.Drawing.Color.FromArgb(iAlpha, System.Drawing.Color.Blue);
            _SurveyObservationSelectionColor = System.Drawing.Color.FromArgb(iAlpha, System.Drawing.Color.Green);
            _SurveyObservationDeactivatedColor = System.Drawing.Color.FromArgb(iAlpha, System.Drawing.Color.Red);
            _SurveyNetworkColor = System.Drawing.Color.FromArgb(iAlpha, System.Drawing.Color.Yellow);
            _ErrorEllipseColor = System.Drawing.Color.FromArgb(iAlpha, System.Drawing.Color.GreenYellow);
            _ErrorEllipseAxisColor = System.Drawing.Color.FromArgb(iAlpha, System.Drawing.Color.Red);
            _ErrorEllipsePixelWidth = 4;
            _colorSoundVelocityProfile = System.Drawing.Color.Yellow;
            _colorSoundVelocityLayer = System.Drawing.Color.Aqua;
            _transparencySoundVelocityLayerPct = 20.0;
            _colorSoundVelocityBeam = System.Drawing.Color.Aquamarine;
            _transparencySoundVelocityBeamPct = 20.0;
        }


        /// <summary>
        /// Copies settings field by field from cfg, reading through cfg's getters and writing the
        /// backing fields directly. The setters' alpha forcing is skipped, so the colors keep cfg's
        /// alpha. cfg is dereferenced at once and must not be null.
        /// </summary>
        public void CopyFrom(Move3ConfigDisplay cfg)
        {
            _SurveyPointSelectionColor = cfg.SurveyPointSelectionColor;
            _SurveyObservationSelectionColor = cfg.SurveyObservationSelectionColor;
            _SurveyObservationDeactivatedColor = cfg.SurveyObservationDeactivatedColor;
            _SurveyNetworkColor = cfg.SurveyNetworkColor;
            _surveyPointFixedColor = cfg.SurveyPointFixedColor;
            _surveyPointFreeColor = cfg.SurveyPointFreeColor;
            _ErrorEllipseColor = cfg.ErrorEllipseColor;
            _ErrorEllipsePixelWidth = cfg.ErrorEllipsePixelWidth;
            _colorSoundVelocityProfile = cfg.ColorSoundVelocityProfile;
            _colorSoundVelocityLayer = cfg.ColorSoundVelocityLayer;
            _transparencySoundVelocityLayerPct = cfg.TransparencySoundVelocityLayerPct;
            _colorSoundVelocityBeam = cfg.ColorSoundVelocityBeam;
            _transparencySoundVelocityBeamPct = cfg.TransparencySoundVelocityBeamPct;
        }

        /// <summary>
        /// The setter replaces the incoming alpha with iAlpha, so a half-transparent color with
        /// alpha 128 is stored with alpha 255, and the getter returns that opaque color.
        /// </summary>
        public System.Drawing.Color SurveyPointSelectionColor
        {
            get { return _SurveyPointSelectionColor; }
            set { _SurveyPointSelectionColor = System.Drawing.Color.FromArgb(iAlpha, value); }
        }

        public System.Drawing.Color SurveyObservationSelectionColor
        {
            get { return _SurveyObservationSelectionColor; }
            set { _SurveyObservationSelectionColor = System.Drawing.Color.FromArgb(iAlpha, value); }
        }

        public System.Drawing.Color SurveyObservationDeactivatedColor
        {
            get { return _SurveyObservationDeactivatedColor; }
            set { _SurveyObservationDeactivatedColor = System.Drawing.Color.FromArgb(iAlpha, value); }
        }

        public System.Drawing.Color SurveyNetworkColor
        {
            get { return _SurveyNetworkColor; }
            set { _SurveyNetworkColor = System.Drawing.Color.FromArgb(iAlphaGlobal, value); }
        }

        /// <summary>
        /// Unlike the selection, network and ellipse colors, the fixed and free point colors are
        /// stored exactly as given, including their alpha.
        /// </summary>
        public System.Drawing.Color SurveyPointFixedColor
        {
            get { return _surveyPointFixedColor; }
            set { _surveyPointFixedColor = value; }
        }

        public System.Drawing.Color SurveyPointFreeColor
        {
            get { return _surveyPointFreeColor; }
            set { _surveyPointFreeColor = value; }
        }

        public System.Drawing.Color ErrorEllipseColor
        {
            get { return _ErrorEllipseColor; }
            set { _ErrorEllipseColor = System.Drawing.Color.FromArgb(iAlphaGlobal, value); }
        }

        /// <summary>
        /// A zero or negative width is ignored without error and the previous width stays: setting
        /// -2 after 4 leaves 4.
        /// </summary>
        public int ErrorEllipsePixelWidth
        {
            get { return _ErrorEllipsePixelWidth; }
            set
            {
                if (value > 0)
                {
                    _ErrorEllipsePixelWidth = value;
                }
            }
        }

        public System.Drawing.Color ErrorEllipseAxisColor
        {
            get { return _ErrorEllipseAxisColor; }
            set { _ErrorEllipseAxisColor = System.Drawing.Color.FromArgb(iAlphaGlobal, value); }
        }

        /// <summary>
        /// The sound-velocity colors and percentages are stored as given, with no alpha forcing or
        /// range check.
        /// </summary>
        public System.Drawing.Color ColorSoundVelocityLayer
        {
            get { return _colorSoundVelocityLayer; }
            set { _colorSoundVelocityLayer = value; }
        }
        public double TransparencySoundVelocityLayerPct
        {
            get { return _transparencySoundVelocityLayerPct; }
            set { _transparencySoundVelocityLayerPct = value; }
        }
        public System.Drawing.Color ColorSoundVelocityBeam
        {
            get { return _colorSoundVelocityBeam; }
            set { _colorSoundVelocityBeam = value; }
        }
        public double TransparencySoundVelocityBeamPct
        {
            get { return _transparencySoundVelocityBeamPct; }
            set { _transparencySoundVelocityBeamPct = value; }
        }
        public System.Drawing.Color ColorSoundVelocityProfile
        {
            get { return _colorSoundVelocityProfile; }
            set { _colorSoundVelocityProfile = value; }
        }
        
    }

    public sealed partial class Move3Project : IDisposable
    {
        /// <summary>
        /// The engine wrapper, set in the constructor and cleared by Dispose; every engine-backed
        /// member reaches it through GetEMOVE3.
        /// </summary>
        private EMOVE3 _m3;
        private System.Guid _guid;
        private string _projectName;
        /// <summary>
        /// These three objects are each created on first request by their getter and then reused
        /// for the lifetime of the project.
        /// </summary>
        private SurveyMove3Factory _m3ObservationFactory;
        private Move3Config _m3Config;
        private Move3ConfigDisplay _m3ConfigDisplay;
        /// <summary>
        /// Set to true in the constructor and only stored and returned by this class.
        /// </summary>
        private bool _useDepthAsHeight;

        /// <summary>
        /// Creates the engine with a new license handler and names the project from the shared
        /// counter. Any failure leaves _m3 null and is rethrown as EMOVE3Exception with the
        /// original message appended, so the caller never receives a half-built project.
        /// </summary>
        public Move3Project()
        {
            _guid = Guid.Empty;
            _useDepthAsHeight = true;
            try
            {
                _guid = System.Guid.NewGuid();
                _m3 = new EMOVE3(new Alvetro.GeodeticNetworks.MOVE3.MOVE3LicenseHandler.EMOVE3LicenseHandler(), true);
                // The counter advances only after the engine has been created, so a failing
                // constructor does not use up a number. The first successful project is named
                // "Network 1" and the next "Network 2".
                _projectName = "Network " + GetNextProjectNumber();
            }
            catch (Exception E)
            {

                _m3 = null;
                throw new EMOVE3Exception("Error initializing MOVE3. " + E.Message);

            }

        }

        /// <summary>
        /// Increments the static counter before returning it, so numbers start at 1 and are shared
        /// by all projects in the process.
        /// </summary>
        private int GetNextProjectNumber()
        {
            projCounter += 1;
            return projCounter;
        }

        /// <summary>
        /// Public and static, so code outside this class can read or reset the numbering.
        /// </summary>
        static public int projCounter = 0;

        /// <summary>
        /// Holds a new Guid from the constructor; the setter lets a caller replace it.
        /// </summary>
        public System.Guid ProjectGuid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set { _projectName = value; }
        }

        /// <summary>
        /// Creates the configuration on the first call and sets its adjustment phase to weighted
        /// mode only then. Later calls return the same object, so a phase that a caller changes is
        /// kept.
        /// </summary>
        public Move3Config GetConfig()
        {
            if (_m3Config == null)
            {
                _m3Config = new Move3Config(this);
                _m3Config.AdjustmentPhase = MOVE3COMLib.move3AdjustmentPhase.cModeWeighted;
            }
            return _m3Config;
        }

        /// <summary>
        /// Builds the display settings with their defaults on the first call and returns the same
        /// instance afterwards, so changes made through it stay with the project.
        /// </summary>
        public Move3ConfigDisplay GetConfigDisplay()
        {
            if (_m3ConfigDisplay == null)
            {
                _m3ConfigDisplay = new Move3ConfigDisplay();
            }
            return _m3ConfigDisplay;
        }

        /// <summary>
        /// Creates the observation factory bound to this project on the first call and reuses it
        /// afterwards.
        /// </summary>
        public SurveyMove3Factory GetMove3Factory()
        {
            if (_m3ObservationFactory == null)
            {
                _m3ObservationFactory = new SurveyMove3Factory(this); 
            }
            return _m3ObservationFactory;
        }

        /// <summary>
        /// Returns null after Dispose, so any engine-backed call made after that fails.
        /// </summary>
        public EMOVE3 GetEMOVE3()
        {
            return _m3;
        }




        /// <summary>
        /// Asks the engine to write its error report to fileName, waits briefly, then returns the
        /// whole file text, or an empty string if no file exists at that path. Deleting the file is
        /// left to the caller.
        /// </summary>
        public string GenerateErrorReport(string fileName)
        {
            string sErrorReport = string.Empty;

            GetEMOVE3().GetMove3Engine().ErrorReport(fileName);

            //
            // give the factory some time to create the report
            //
            Thread.Sleep(100);

            //
            // check if the factory created the report
            //
            if (File.Exists(fileName))
            {
                // An existing but empty file also yields an empty string, the same result as a
                // missing file.
                return File.ReadAllText(fileName);
            }
            return sErrorReport;
        }


        /// <summary>
        /// Follows the same sequence as GenerateErrorReport, but for the engine's main report.
        /// </summary>
        public string GenerateReport(string fileName)
        {
            string sReport = string.Empty;

            GetEMOVE3().GetMove3Engine().Report(fileName);

            //
            // give the factory some time to create the report
            //
            Thread.Sleep(100);

            //
            // check if the factory created the report
            //
            if (File.Exists(fileName))
            {
                return File.ReadAllText(fileName);
            }
            return sReport;
        }


        public int NumberOfSurveyDataObjects
        {
            get
            {
                // Read from the engine's adjustment data container on every access, so the count
                // reflects objects added or cleared since the last read.
                return GetEMOVE3().GetMove3Engine().AdjustmentDataContainer.SurveyDataObjectCollection.Count;
            }
        }

        public bool UseDepthAsHeight
        {
            get
            {
                return _useDepthAsHeight;
            }
            set
            {
                _useDepthAsHeight = value;
            }

        }

        /// <summary>
        /// Empties the engine's survey data collection. Move3Statistics objects created earlier
        /// keep the values they copied.
        /// </summary>
        public void ClearSurveyDataObjects()
        {
            GetEMOVE3().GetMove3Engine().AdjustmentDataContainer.SurveyDataObjectCollection.Clear();
        }


        /// <summary>
        /// Shortcuts that go through the engine on each call to reach its survey data collection
        /// and adjustment data container.
        /// </summary>
        public MOVE3COMLib.ISurveyDataObjectCollection GetSurveyDataObjectCollection()
        {
            return GetEMOVE3().GetMove3Engine().AdjustmentDataContainer.SurveyDataObjectCollection;
        }

        public MOVE3COMLib.IAdjustmentDataContainer GetAdjustmentContainer()
        {
            return GetEMOVE3().GetMove3Engine().AdjustmentDataContainer;
        }


        /// <summary>
        /// The progress bar is created before the try, so a failure while creating it passes out
        /// unchanged rather than as EMOVE3Exception. On success, the statistics and both reports
        /// are read back into a new Move3Statistics.
        /// </summary>
        public Move3Statistics AdjustNetwork()
        {

            // A fresh progress bar is made through the engine's COM factory for each run and
            // passed to the engine call.
            var progressbar1 = GetEMOVE3().GetComFactory().CreateComObject<MOVE3COMLib.IMOVE3ProgressBar>(Alvetro.GeodeticNetworks.MOVE3.COMFactory.FactoryTypes.MOVE3ProgressBar);

            try
            {

                // Engine exceptions are rethrown as EMOVE3Exception, as in the preprocessing
                // steps, so a failed run gives no statistics.
                GetEMOVE3().GetMove3Engine().Adjust(progressbar1);

            }
            catch (Exception E)
            {
                throw new EMOVE3Exception("Error in MOVE3 network adjustment. " + E.Message);
            }


            return new Move3Statistics(this);
        }

        public Move3Statistics DesignNetwork()
        {
            // Same pattern as AdjustNetwork: an engine failure is rethrown as EMOVE3Exception.
            var progressbar1 = GetEMOVE3().GetComFactory().CreateComObject<MOVE3COMLib.IMOVE3ProgressBar>(Alvetro.GeodeticNetworks.MOVE3.COMFactory.FactoryTypes.MOVE3ProgressBar);

            try
            {
                GetEMOVE3().GetMove3Engine().Design(progressbar1);
            }
            catch (Exception E)
            {
                throw new EMOVE3Exception("Error in MOVE3 network design. " + E.Message);
            }

            // Reached only when Design completes; the statistics object then reads the engine's
            // current results and reports.
            return new Move3Statistics(this);
        }

        #region Move3 Preprocesing
        /// <summary>
        /// These preprocessing steps create the progress bar inside the try, so a failure to create
        /// it is also rethrown as EMOVE3Exception.
        /// </summary>
        public Move3Statistics VerifyInput()
        {
            try
            {
                var progressbar1 = GetEMOVE3().GetComFactory().CreateComObject<MOVE3COMLib.IMOVE3ProgressBar>(Alvetro.GeodeticNetworks.MOVE3.COMFactory.FactoryTypes.MOVE3ProgressBar);

                GetEMOVE3().GetMove3Engine().VerifyInput(progressbar1);
            }
            catch (Exception E) { throw new EMOVE3Exception("Error in MOVE3 input verification. " + E.Message); }

            return new Move3Statistics(this);
        }

        /// <summary>
        /// Each remaining preprocessing step follows the VerifyInput pattern: create a progress
        /// bar, run one engine call, wrap any failure with a step-specific message, and return
        /// fresh statistics.
        /// </summary>
        public Move3Statistics PreAnalyses()
        {
            try
            {
                var progressbar = GetEMOVE3().GetComFactory().CreateComObject<MOVE3COMLib.IMOVE3ProgressBar>(Alvetro.GeodeticNetworks.MOVE3.COMFactory.FactoryTypes.MOVE3ProgressBar);

                GetEMOVE3().GetMove3Engine().PreAnalyses(progressbar);
            }
            catch (Exception E) { throw new EMOVE3Exception("Error in MOVE3 pre-analysis. " + E.Message); }

            return new Move3Statistics(this);
        }

        public Move3Statistics LoopDetection()
        {
            try
            {
                var progressbar = GetEMOVE3().GetComFactory().CreateComObject<MOVE3COMLib.IMOVE3ProgressBar>(Alvetro.GeodeticNetworks.MOVE3.COMFactory.FactoryTypes.MOVE3ProgressBar);

                GetEMOVE3().GetMove3Engine().LoopDetection(progressbar);


            }
            catch (Exception E) { throw new EMOVE3Exception("Error in MOVE3 loop detection. " + E.Message); }

            return new Move3Statistics(this);
        }
        public Move3Statistics GeoidInterpolation()
        {
            try
            {
                var progressbar = GetEMOVE3().GetComFactory().CreateComObject<MOVE3COMLib.IMOVE3ProgressBar>(Alvetro.GeodeticNetworks.MOVE3.COMFactory.FactoryTypes.MOVE3ProgressBar);

                GetEMOVE3().GetMove3Engine().GeoidInterpolation(progressbar);


            }
            catch (Exception E) { throw new EMOVE3Exception("Error in MOVE3 geoid interpolation. " + E.Message); }

            return new Move3Statistics(this);
        }

        public Move3Statistics CalculateProvisionalCoordinates()
        {
            try
            {
                var progressbar = GetEMOVE3().GetComFactory().CreateComObject<MOVE3COMLib.IMOVE3ProgressBar>(Alvetro.GeodeticNetworks.MOVE3.COMFactory.FactoryTypes.MOVE3ProgressBar);

                GetEMOVE3().GetMove3Engine().ProvisionalCoordinates(progressbar);


            }
            catch (Exception E) { throw new EMOVE3Exception("Error computing MOVE3 provisional coordinates. " + E.Message); }

            return new Move3Statistics(this);
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// Disposes the engine and clears the reference, so GetEMOVE3 returns null from then on.
        /// </summary>
        public void Dispose()
        {
            _m3.Dispose();
            _m3 = null;
        }
        #endregion
    }
}
