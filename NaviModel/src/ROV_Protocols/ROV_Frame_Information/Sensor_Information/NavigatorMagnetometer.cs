/*
 * Keeps a magnetometer's calibration parameters and can compute new ones on a background task.
 * Parameters arrive through a constructor, a direct call or a reader callback. Each of these paths
 * stores the CalibrationOutput and re-derives IsCalibrated through CheckCalibration. Calibrate
 * runs a CompassCalibrator loop until it is cancelled or reaches Success or Failed. Only a
 * successful run replaces Calibration and sets IsDirty, which stays set until Clean is called.
 * Progress and state queries go to the most recent calibrator, or report an inactive default when
 * none exists.
 */
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    class NavigatorMagnetometer : Sensors.Magnetometer, ICalibratableSensor, ICalibratableMagnetometer
    {
        private Task calibrationTask;
        private CancellationTokenSource cancelSource;
        /// <summary>
        /// Replaced at the start of every run, so after a run ends the state and progress queries
        /// keep returning that run's final values.
        /// </summary>
        private CompassCalibrator calibrator;
        private const int calibrationTaskFrequency = 35;

        /// <summary>
        /// Starts as a new CalibrationOutput, so RawSensorValue has parameters to apply before any
        /// have been supplied.
        /// </summary>
        public CalibrationOutput Calibration { get; private set; } = new CalibrationOutput();

        public NavigatorMagnetometer(Guid guid) : base(guid)
        {
        }

        public NavigatorMagnetometer()
        {
            CalibrationParametersSet = false;
        }

        public NavigatorMagnetometer(CalibrationOutput calibration)
        {
            this.Calibration = calibration;
            // CalibrationParametersSet only records that parameters were supplied; a
            // default-offset output leaves it true while IsCalibrated is false.
            this.CheckCalibration();
            CalibrationParametersSet = true;
        }

        public void SetCalibrationParameters(CalibrationOutput calibration)
        {
            this.Calibration = calibration;
            this.CheckCalibration();
            CalibrationParametersSet = true;
        }

        public override string GetTypeName()
        {
            return "NavigatorMagnetometer";
        }

        /// <summary>
        /// Set only when a background calibration succeeds and replaces Calibration.
        /// </summary>
        public bool IsDirty { get; private set; }

        public void Clean()
        {
            IsDirty = false;
        }

        #region ICalibratable Implementation

        public bool IsCalibrated { get; private set; }

        /// <summary>
        /// The reader hands the result to OnReceivingCalibrationCallback; a null reader leaves the
        /// current calibration untouched.
        /// </summary>
        public void SetCalibrationParameters(IReadWriteCalibrationParameters reader)
        {
            if (reader != null)
            {
                reader.GetMagnetometerCalibrationOutput(this, OnReceivingCalibrationCallback);
            }
        }

        public bool CalibrationParametersSet { get; private set; }

        private void OnReceivingCalibrationCallback(Guid guid, CalibrationOutput calibration)
        {
            this.Calibration = calibration;
            this.CheckCalibration();
            CalibrationParametersSet = true;
        }


        public SensorData RawSensorValue
        {
            get
            {
                // Builds a new SensorData on every read by applying
                // Calibration.CalibrationMatrix.i() to the stored value and subtracting Offset,
                // keeping both timestamps and this sensor's Guid.
                return new SensorData(Calibration.CalibrationMatrix.i() * SensorData.Value - Calibration.Offset, SensorData.SrcTimeStamp, SensorData.MobulaTimeStamp, Guid);
            }
            private set
            {

            }
        }

        public void ResetCalibration()
        {
            // IsCalibrated is recomputed from the new output's offset, and the parameters count as
            // not set again.
            this.Calibration = new CalibrationOutput();
            this.CheckCalibration();
            CalibrationParametersSet = false;
        }
        
        public void Calibrate()
        {
            // An earlier task is cancelled and awaited first, so only one calibrator loop runs at
            // a time.
            if (calibrationTask != null)
            {
                CancelCalibration();
            }
            cancelSource = new CancellationTokenSource();
            // Passing the token means a cancel issued before the task starts stops it from running
            // at all.
            calibrationTask = new Task(CalibrationTask, cancelSource.Token);
            calibrationTask.Start();
        }

        #region calibration

        private void CalibrationTask()
        {
            calibrator = new CompassCalibrator(this);

            bool runLoop = true;
            DateTime now;
            int elapsed;
            int cycleTime;

            while (runLoop)
            {
                now = System.DateTime.Now;
                // Cancellation is checked once per cycle; the calibrator is told to cancel and the
                // loop ends after this cycle's sleep.
                if (cancelSource.IsCancellationRequested)
                {
                    calibrator.Cancel();
                    runLoop = false;
                }
                else
                {
                    calibrator.CalibrationLoop();

                    var state = GetCalibrationState();
                    // Success and Failed are the terminal states; any other state keeps the loop
                    // going.
                    if (state == CalibrationState.Success || state == CalibrationState.Failed)
                    {
                        runLoop = false;
                    }
                }
                elapsed = (int)Math.Round((System.DateTime.Now - now).TotalMilliseconds);
                // Pads each cycle to about 28 ms: a step taking 10 ms sleeps 18 ms, and one taking
                // 40 ms gives -12, which is clamped to 0.
                cycleTime = 28 - elapsed;
                if (cycleTime < 0)
                {
                    cycleTime = 0;
                }
                Thread.Sleep(cycleTime);
            }
            // Failure or cancellation keeps the previous Calibration and leaves IsDirty unchanged.
            if (GetCalibrationState() == CalibrationState.Success)
            {
                IsDirty = true;
                Calibration = new CalibrationOutput(calibrator.Calibration);
                IsCalibrated = CheckCalibration();
            }
        }

        public void CancelCalibration()
        {
            // Requires an earlier Calibrate call. Spins until the task is completed, canceled or
            // faulted, then disposes it.
            cancelSource.Cancel();
            do
            {
            } while (!(calibrationTask.IsCompleted || calibrationTask.IsCanceled || calibrationTask.IsFaulted));
            calibrationTask.Dispose();

        }

        public CalibrationProgress GetCalibrationProgress()
        {
            if (calibrator != null)
            {
                return calibrator.GetProgress();
            }
            // With no calibrator yet, reports a single stage at 0% with an empty label.
            var tmpProgress = new CalibrationProgress(1);
            tmpProgress.SetCurrentStagePercentage(0, "");
            return tmpProgress;
        }

        public CalibrationState GetCalibrationState()
        {
            if (calibrator != null)
            {
                return calibrator.GetState();
            }
            return CalibrationState.NotActive;
        }

        /// <summary>
        /// Only the offset is examined; the calibration matrix plays no part in IsCalibrated.
        /// </summary>
        private bool CheckCalibration()
        {
            if (this.Calibration.IsDefaultOffset)
            {
                IsCalibrated = false;
            }
            else
            {
                IsCalibrated = true;
            }
            return this.IsCalibrated;
        }
        #endregion
        
        #endregion
    }
}
