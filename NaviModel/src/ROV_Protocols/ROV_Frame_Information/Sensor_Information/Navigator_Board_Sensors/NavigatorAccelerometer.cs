/*
 * Wraps an accelerometer with a stored calibration and a background routine that produces a new
 * one. Calibrate starts a task that builds an AccelerometerCalibrator and steps it about every 28
 * ms until it reports success or failure, or until cancellation is requested. On success the task
 * copies the calibrator's result into Calibration and marks the object dirty. Stored calibrations
 * can also come from the constructor, a parameter reader's callback or a reset, and every path
 * that replaces Calibration sets IsCalibrated from whether the offset is the default one.
 */
using static Alvetro.Common.MGeometry.SO3;
using NaviModel.ROV_Protocols.Calibration;
using NaviModel.ROV_Protocols.Calibrators;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors
{
    class NavigatorAccelerometer : Accelerometer, ICalibratableSensor, ICalibratable, ISetCalibrationParameters, ICalibratableAccelerometer, ISensorIdentification
    {
        /// <summary>
        /// Starts as a default CalibrationOutput; the Guid and parameterless constructors keep it,
        /// leaving IsCalibrated false.
        /// </summary>
        public CalibrationOutput Calibration { get; private set; } = new CalibrationOutput();

        private Task calibrationTask;
        private CancellationTokenSource cancelSource;

        /// <summary>
        /// Created inside the calibration task and never cleared here, so once a run has begun,
        /// GetCalibrationState and GetCalibrationProgress report the calibrator's state rather than
        /// the stored calibration.
        /// </summary>
        private AccelerometerCalibrator calibrator;

        /// <summary>
        /// Constructor for the NavigatorAccelerometer
        /// </summary>
        /// <param name="guid"></param>
        public NavigatorAccelerometer(Guid guid) : base(guid)
        {

        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public NavigatorAccelerometer()
        {
            CalibrationParametersSet = false;
        }
        /// <summary>
        /// Constructor from calibration output
        /// </summary>
        /// <param name="calibration"></param>
        public NavigatorAccelerometer(CalibrationOutput calibration)
        {
            this.Calibration = calibration;
            CheckCalibration();
            // Marks parameters as set even when the given calibration has a default offset and so
            // leaves IsCalibrated false.
            CalibrationParametersSet = true;
        }

        /// <inheritdoc />
        public void SaveCalibration()
        {
            if (calibrator != null)
            {
                // Does nothing until a calibration run has created the calibrator; it only
                // forwards a Save stage to it.
                calibrator.SetInternalCalibrationStage(CalibrationState.Save);
            }
        }
        /// <summary>
        /// Returns this instance type name
        /// </summary>
        /// <returns></returns>
        public override string GetTypeName()
        {
            return "NavigatorAccelerometer";
        }

        /// <inheritdoc />
        public TF Rotation_sensor_world
        {
            get
            {
                if(IsCalibrated)
                {
                    return new TF(Calibration.RotationMatrix);
                }
                return null;
            }


        }

        /// <inheritdoc />
        public bool IsDirty { get; private set; }

        /// <inheritdoc />
        public void Clean()
        {
            IsDirty = false;
        }

        /// <inheritdoc />
        public bool IsCalibrated { get; private set; }

        /// <inheritdoc />
        public void SetCalibrationParameters(IReadWriteCalibrationParameters reader)
        {
            if (reader != null)
            {
                // The reader receives this sensor and the callback; whenever the reader invokes
                // the callback, it replaces Calibration, rechecks the offset and marks parameters
                // as set.
                reader.GetAccelerometerCalibrationOutput(this, OnReceivingCalibrationCallback);
            }
        }

        /// <inheritdoc />
        public bool CalibrationParametersSet { get; private set; }

        /// <summary>
        /// On receiving calibration of the accelerometer
        /// </summary>
        /// <param name="a"></param>
        /// <param name="calibration"></param>
		private void OnReceivingCalibrationCallback(Guid a, CalibrationOutput calibration)
        {
            this.Calibration = calibration;
            CheckCalibration();
			CalibrationParametersSet = true;
		}


        /// <inheritdoc />
        public SensorData RawSensorValue
        {
            get
            {
                // Applies Calibration.CalibrationMatrix.i() to the current reading, then subtracts
                // Calibration.Offset, keeping the reading's timestamps and this sensor's Guid. The
                // setter stores nothing, so the value is recomputed on each read.
                return new SensorData
                    (
                         Calibration.CalibrationMatrix.i() * SensorData.Value - Calibration.Offset,
                         SensorData.SrcTimeStamp,
                         SensorData.MobulaTimeStamp,
                        Guid
                    );
            }
            private set { }
        }

        /// <inheritdoc />
        public void ResetCalibration()
        {
            Calibration = new CalibrationOutput();
            CheckCalibration();
            CalibrationParametersSet = false;
        }

        /// <inheritdoc />
        public void Calibrate()
        {
            // Stop working thread if it is running
            if (calibrationTask != null)
            {
                // A previous task, finished or still running, is cancelled, waited for and
                // disposed before a new token source replaces the old one.
                CancelCalibration();
            }

            cancelSource = new CancellationTokenSource();

            // The token passed here only stops the task if cancellation comes before it starts;
            // once the task is running, the loop checks the token itself on each step.
            calibrationTask = new Task(CalibrationTask, cancelSource.Token);
            calibrationTask.Start();
        }

        /// <summary>
        /// Task for calibrating accelerometer
        /// </summary>
        private void CalibrationTask()
        {
            calibrator = new AccelerometerCalibrator(this);

            // Task loop
            bool loop = true;
            while (loop)
            {
                // Measure current time
                DateTime processStart = DateTime.Now;

                // On cancellation the calibrator is told to stop and the loop ends without
                // stepping it again.
                if (cancelSource.IsCancellationRequested)
                {
                    calibrator.Cancel();
                    loop = false;
                }
                else
                {
                    // Update calibrator for one loop step
                    calibrator.CalibrationLoop();

                    CalibrationState state = GetCalibrationState();
                    if (state == CalibrationState.Success || state == CalibrationState.Failed)
                    {
                        loop = false;
                    }
                }

                // Wait for the next step
                int duration = (int)Math.Round((DateTime.Now - processStart).TotalMilliseconds);
                // Each step is padded to about 28 ms: a step that took 10 ms sleeps 18 ms, while
                // one that took 35 ms gives -7, which is clamped to 0.
                int sleep = 28 - duration;

                if (sleep < 0)
                {
                    sleep = 0;
                }

                Thread.Sleep(sleep);
            }

            // Failure or cancellation leaves the stored calibration and IsCalibrated as they were.
            if (GetCalibrationState() != CalibrationState.Success)
            {
                return;
            }

            // Accelerometer calibration succeed
            IsDirty = true;
            Calibration = new CalibrationOutput
            (
                calibrator.Calibration
            );
            // IsCalibrated follows the new offset, so a successful run that returns a default
            // offset still counts as not calibrated.
            IsCalibrated = CheckCalibration();
        }




        /// <inheritdoc />
        public bool CollectCalibrationSample()
        {
            // Needs a calibration run to have started, since calibrator is only assigned by the
            // task; the result is always true.
            calibrator.UpdateCollectSample();
            return true;
        }

        /// <inheritdoc />
        public bool SkipCalibrationSample()
        {
            calibrator.SkipCalibrationSample();
            return true;
        }


        /// <inheritdoc />
        public void CancelCalibration()
        {
            // Spins until the task has completed, been cancelled or faulted, then disposes it. The
            // loop sees the request at its next step, which comes about 28 ms apart.
            cancelSource.Cancel();
            do
            {
                /* Wait */
            } while (!(calibrationTask.IsCompleted || calibrationTask.IsCanceled || calibrationTask.IsFaulted));

            calibrationTask.Dispose();
        }

        /// <inheritdoc />
        public CalibrationProgress GetCalibrationProgress()
        {
            if (calibrator != null)
            {
                return calibrator.GetProgress();
            }

            // With no calibrator yet, reports a single stage at 0 percent.
            CalibrationProgress progress = new CalibrationProgress(1);
            progress.SetCurrentStagePercentage(0, "");
            return progress;
        }

        /// <inheritdoc />
        public CalibrationState GetCalibrationState()
        {
            if (calibrator != null)
            {
                return calibrator.GetState();
            }

            // Without a calibrator, the state comes from IsCalibrated alone: Calibrated or
            // NotActive.
            if (IsCalibrated)
            {
                return CalibrationState.Calibrated;
            }

            return CalibrationState.NotActive;
        }


        /// <summary>
        /// Checks if the calibration is defauld or not
        /// </summary>
        /// <returns></returns>
        private bool CheckCalibration()
        {
            if (Calibration.IsDefaultOffset)
            {
                IsCalibrated = false;
            }
            else
            {
                IsCalibrated = true;
            }

            return IsCalibrated;
        }
    }
}
