/*
 * Wraps a gyroscope with a stored calibration and a background task that runs a
 * GyroscopeCalibrator in steps of about 28 ms until it succeeds, fails or is cancelled. Stored
 * calibrations can come from the constructor, a parameter reader's callback or a reset, and those
 * paths set IsCalibrated from whether the offset is the default one. A finished run decides
 * IsCalibrated differently: it is true exactly when the calibrator reported Success, after which
 * the calibrator's output replaces Calibration and the object is marked dirty.
 */
using static Alvetro.Common.MGeometry.SO3;
using NaviModel.ROV_Protocols.Calibration;
using NaviModel.ROV_Protocols.Calibrators;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors
{
    class NavigatorGyroscope : Gyroscope, ICalibratableSensor, ICalibratable, ISetCalibrationParameters, ICalibratableGyroscope, ISensorIdentification
    {
        public CalibrationOutput Calibration { get; private set; } = new CalibrationOutput();

        private Task calibrationTask;
        private CancellationTokenSource cancelSource;

        /// <summary>
        /// Set only after a successful run and cleared by Clean.
        /// </summary>
        public bool IsDirty { get; private set; }
        /// <summary>
        /// Assigned when the task starts and never cleared here, so once a run has begun,
        /// GetCalibrationState and GetCalibrationProgress report the calibrator's state.
        /// </summary>
        private GyroscopeCalibrator calibrator;

        /// <summary>
        /// Constructor for the NavigatorGyroscope
        /// </summary>
        /// <param name="guid"></param>
        public NavigatorGyroscope(Guid guid) : base(guid)
        {

        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public NavigatorGyroscope()
        {
            CalibrationParametersSet = false;
        }

        /// <summary>
        /// Constructor from calibration
        /// </summary>
        /// <param name="calibration"></param>
        public NavigatorGyroscope(CalibrationOutput calibration)
        {
            this.Calibration = calibration;
            CheckCalibration();
            // Counts as set even when the given offset is the default one and IsCalibrated ends
            // false.
            CalibrationParametersSet = true;
        }

        /// <inheritdoc />
        public void SaveCalibration()
        {
            if (calibrator != null)
            {
                // Without a started run there is no calibrator and the call has no effect.
                calibrator.SetInternalCalibrationStage(CalibrationState.Save);
            }
        }
        /// <summary>
        /// Returns this instance type name
        /// </summary>
        /// <returns></returns>
        public override string GetTypeName()
        {
            return "NavigatorGyroscope";
        }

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
                // The callback passed here replaces Calibration, rechecks the offset and marks
                // parameters as set whenever the reader calls it.
                reader.GetGyroscopeCalibrationOutput(this, OnReceivingCalibrationCallback);
            }
        }

        /// <inheritdoc />
        public bool CalibrationParametersSet { get; private set; }

        /// <summary>
        /// On receiving a callback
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
                // Applies Calibration.CalibrationMatrix.i() to the reading, subtracts
                // Calibration.Offset, and keeps the reading's timestamps with this sensor's Guid.
                // Nothing is cached, because the setter ignores its value.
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
                // Any earlier task is cancelled, waited for and disposed first, so the previous
                // run ends before the new token source and task are created.
                CancelCalibration();
            }

            cancelSource = new CancellationTokenSource();

            // Passing the token means a cancellation before Start keeps the task from running;
            // after that, the loop below polls the token.
            calibrationTask = new Task(CalibrationTask, cancelSource.Token);
            calibrationTask.Start();
        }

        /// <summary>
        /// Gyroscope calibration task
        /// </summary>
        private void CalibrationTask()
        {
            calibrator = new GyroscopeCalibrator(this);

            bool loop = true;

            while (loop)
            {
                DateTime processStart = DateTime.Now;

                // Checked once per step; on a request the calibrator is cancelled and the loop
                // exits.
                if (cancelSource.IsCancellationRequested)
                {
                    calibrator.Cancel();
                    loop = false;
                }
                else
                {
                    calibrator.CalibrationLoop();

                    CalibrationState state = GetCalibrationState();
                    if (state == CalibrationState.Success || state == CalibrationState.Failed)
                    {
                        loop = false;
                    }
                }

                int duration = (int)Math.Round((DateTime.Now - processStart).TotalMilliseconds);
                // Pads each step to about 28 ms: 7 ms of work leads to a 21 ms sleep, and any step
                // over 28 ms sleeps 0.
                int sleep = 28 - duration;

                if (sleep < 0)
                {
                    sleep = 0;
                }

                Thread.Sleep(sleep);
            }

            // Unlike the stored-calibration paths, this uses the calibrator's final state, so a
            // cancelled or failed run sets IsCalibrated to false even if a valid calibration was
            // loaded earlier.
            IsCalibrated = (GetCalibrationState() == CalibrationState.Success);
            if (!IsCalibrated)
            {
                return;
            }

            IsDirty = true;
            // Calibration is replaced without CheckCalibration, so IsCalibrated stays true here
            // whatever offset the result holds.
            Calibration = new CalibrationOutput
            (
                calibrator.Calibration
            );
        }





        /// <inheritdoc />
        public bool CollectCalibrationSample()
        {
            // Relies on calibrator having been created by a started run; always returns true.
            calibrator.UpdateCollectSample();
            return true;
        }


        /// <inheritdoc />
        public void CancelCalibration()
        {
            // Waits in a loop until the task is completed, cancelled or faulted, then disposes it.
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

            // With no calibrator, only IsCalibrated decides between Calibrated and NotActive.
            if (IsCalibrated)
            {
                return CalibrationState.Calibrated;
            }

            return CalibrationState.NotActive;
        }


        /// <summary>
        /// Checks if the calibration is defaul or not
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
