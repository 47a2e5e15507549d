/*
 * Draws the IMU calibration panel and passes each button press to a CalibrationManager, which
 * holds all calibration state. Each pass asks once whether calibration parameters are available
 * and uses that flag to enable the accelerometer and compass controls. Compass controls also need
 * calibrated accelerometers, so the two calibrations must run in that order. Status lights,
 * progress and tip text are read again from the manager on every pass. The magnetic declination is
 * read, shown and written back on each pass, and a separate Update button applies it.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Simulator;
using System;
using System.Drawing;

namespace NaviModel.ROV_Controllers.Settings
{
    internal class IMUCalibrationSettings : Host
    {
        private readonly CalibrationManager calibrationManager;

        /// <summary>
        /// Drawn before each state text as the coloured status light.
        /// </summary>
        private const string UTF16BulbSymbol = "⚫";
        private double compassDeclination;
        public IMUCalibrationSettings(CalibrationManager calibrationManager)
        {
             
            this.calibrationManager = calibrationManager;
        }
        public void ExposeGui(Handler handler)
        {
            // Query calibration status once and pass to exposition methods
            bool calibrationEnabled = calibrationManager.IsCalibrationEnabled(); // single query to check if calibration is enabled


            handler.LabelHeader("Accelerometer and Gyro Calibration");
            ExposeAccelerometerState(handler, calibrationEnabled);
            ExposeAccelerometerButtons(handler, calibrationEnabled);
            ExposeAccelerometerLabel(handler);

            // The Step buttons report their index to OnCollectSampleAccelerometer: 0 collects
            // samples for the current pose and 1 skips it.
            handler.Buttons("Step",
                            new string[] { "Collect Sample", "Skip Pose" },
                            OnCollectSampleAccelerometer, 
                            new bool [] {true, true},
                            calibrationEnabled);

            handler.LabelHeader("");// dummy header
            handler.LabelHeader("Compass Calibration");
            ExposeCompassState(handler, calibrationEnabled);
            ExposeButtonsCompass(handler, calibrationEnabled);
            ExposeCompassLabel(handler);
            ExposeDeclinationInput(handler);
            ExposeResetButton(handler);
        }
        private void ExposeAccelerometerButtons(Handler handler, bool calibrationEnabled)
        {
            handler.Button("Start", OnStartAccelerometer, true, calibrationEnabled);
            handler.Button("Cancel", OnCancelAccelerometer, true, calibrationEnabled);
        }

        private void ExposeButtonsCompass(Handler handler, bool calibrationEnabled)
        {
            // Compass calibration stays disabled until the accelerometers are calibrated, on top
            // of the general enable flag.
            bool compassEnabled = calibrationEnabled && calibrationManager.AreAccelerometersCalibrated();
            handler.Button(" Start ", OnStartCompass, true, compassEnabled);
            handler.Button(" Cancel ", OnCancelCompass, true, compassEnabled);
        }

        /// <summary>
        /// The field is overwritten from the manager before drawing and written back afterwards, so
        /// an edit is kept through the manager. The Update button then passes the edited value to
        /// UpdateMagneticDeclination.
        /// </summary>
        private void ExposeDeclinationInput(Handler handler)
        {
            compassDeclination = calibrationManager.GetMagneticDeclination();
            handler.DoubleButton("Magnetic Declination", ref compassDeclination, "deg", 1.0, "Update",OnUpdateDeclination);
            calibrationManager.SetMagneticDeclination(compassDeclination);
        }

        private void ExposeAccelerometerLabel(Handler handler) //Status of ROV Accelerometer
        {
            string progress1 = string.Empty;
            string status1 = string.Empty;
            string orientation = string.Empty;

            // The result pairs a percentage (Key) with orientation text (Value). For example, a
            // Key of 40 is shown as "40 %".
            var orientationandpercent = calibrationManager.GetProgressIMU();
            orientation = orientationandpercent.Value;
            progress1 = orientationandpercent.Key.ToString() + " %";

            status1 = calibrationManager.GetlIMUState().FriendlyName();
            
            handler.String("Progress", progress1);
            handler.String("Status", status1);// friendly name of state
            handler.String("Orientation", orientation);
        }

        private void ExposeCompassLabel(Handler handler) // Status of ROV Compass
        {
            string progress = string.Empty;
            string status = string.Empty;
            string tip = string.Empty;


            var compassProgressAndOrientation = calibrationManager.GetProgressIMUCompasses();
            progress = compassProgressAndOrientation.Key.ToString() + "%";
            status = calibrationManager.GetIMUCompassesState().ToString();
            // Until the accelerometers are calibrated, the manager's guidance text is replaced by
            // a prompt to calibrate them first.
            if (calibrationManager.AreAccelerometersCalibrated())
            {
                tip = compassProgressAndOrientation.Value;
            }else
            {
                tip = "Calibrate accelerometer first.";
            }
            handler.String(" Progress ", progress);
            handler.String(" Status ", status);
            handler.String(" Tip ", tip);


        }
        /// <summary>
        /// Three outcomes: red "not retrieved" when calibration is disabled, which takes
        /// precedence, red "Calibration required" when enabled but uncalibrated, and green
        /// "Calibrated" otherwise.
        /// </summary>
        private void ExposeAccelerometerState(Handler handler, bool calibrationEnabled) //Calibration State
        {

            var color = Color.Green;
            string status = "Calibrated";
            
            if(!calibrationEnabled)
            {
                color = Color.Red;
                status = "Calibration parameters not retrieved";

            }
            else if (!calibrationManager.AreAccelerometersCalibrated())
            {
                color = Color.Red;
                status = "Calibration required";
            }

            handler.LabelColor("accelerometerCaalibrationState", $"{UTF16BulbSymbol} {status}", 1.5, Color.Transparent,color);
        }

        /// <summary>
        /// Uses the same three-way choice as the accelerometer state, tested against the compass
        /// calibration.
        /// </summary>
        private void ExposeCompassState(Handler handler, bool calibrationEnabled) //Calibration State
        {

            var color = Color.Green;
            string status = "Calibrated";
            if (!calibrationEnabled)
            {
                color = Color.Red;
                status = "Calibration parameters not retrieved";

            }
            else if (!calibrationManager.AreCompassesCalibrated())
            {
                color = Color.Red;
                status = "Calibration required";
            }

            handler.LabelColor("compassCaalibrationState", $"{UTF16BulbSymbol} {status}", 1.5,Color.Transparent ,color);
        }
        private void ExposeResetButton(Handler handler) { 
            // No enable flag is passed here, so this button does not follow calibrationEnabled as
            // the others do.
            handler.Button(" Reset Calibration Parameters ", OnResetParameters );
        } 
        private void OnResetParameters()
        {
            calibrationManager.ResetCalibrations();
        }
        private void OnStartAccelerometer()
        {
            calibrationManager.StartCalibrateIMU();
        }
        /// <summary>
        /// The index comes from the Step buttons, and any value other than 0 or 1 is ignored.
        /// </summary>
        private void OnCollectSampleAccelerometer(int buttonInt)
        {
            switch (buttonInt)
            {
                case 0: calibrationManager.CollectIMUSamples(); break;
                case 1: calibrationManager.SkipIMUSamples(); break;
                default: break;
            }
        }
        private void OnCancelAccelerometer()
        {
            calibrationManager.CancelIMUCalibration();
        }
        private void OnStartCompass()
        {
            calibrationManager.StartCalibrateIMUCompasses();
        }
        private void OnCancelCompass()
        {
            calibrationManager.CancelIMUCompassesCalibration();
        }

        /// <summary>
        /// The button index is unused; the value sent is the declination held from the latest pass.
        /// </summary>
        private void OnUpdateDeclination(int a)
        {
            calibrationManager.UpdateMagneticDeclination(compassDeclination);
        }
    }
}
