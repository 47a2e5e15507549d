/*
 * Runs a background task that repeatedly resets every calibratable sensor of the payload, stores
 * each reset calibration through the serializer and pushes the stored parameters back to the
 * sensors. It repeats while any sensor still reports a non-default calibration, for at most 99
 * passes, or until CancelResetting is called. ResetAllParameters starts the task after cancelling
 * any earlier one, and CancelResetting blocks until the task has ended.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;

namespace NaviModel.ROV_Protocols.Calibrators
{
    class CalibrationParametersReseter
    {
        /// <summary>
        /// Is Task used to continously check if calibration parameters are reset,
        /// and change them back to defaults otherwise.
        /// </summary>
        Task resetTask;

        /// <summary>
        /// CancelationTokenSource to cancel calibration token.
        /// </summary>
        CancellationTokenSource cancelSource;

        readonly BasePayload payload;

        readonly IReadWriteCalibrationParameters calibrationParametersSerializer;

        public CalibrationParametersReseter(BasePayload payload, IReadWriteCalibrationParameters calibrationParametersSerializer)
        {
            this.payload = payload;
            this.calibrationParametersSerializer = calibrationParametersSerializer;
        }

        public void ResetAllParameters()
        {
            // Only one reset task runs at a time; an earlier one is cancelled and waited for
            // before a new token source replaces it.
            if (resetTask != null)
            {
                CancelResetting();
            }
            cancelSource = new CancellationTokenSource();
            resetTask = new Task(ResetTask, cancelSource.Token);
            resetTask.Start();
        }

        private void ResetTask()
        {
            IList<ICalibratableSensor> calibratableSensors = payload.SensorPayload.GetCalibratableSensors();

            bool AllSensorsIsDefault = true;
            // The counter runs from 1 to 99, giving at most 99 passes. Despite its name,
            // AllSensorsIsDefault being true means another pass is needed.
            for (int counter = 1; AllSensorsIsDefault && counter < 100; counter++)
            {
                DateTime iterationStart = DateTime.Now;

                foreach (ICalibratableSensor sensor in calibratableSensors)
                {
                    sensor.ResetCalibration();

                    // Each sensor is saved under the first interface it matches, checked in the
                    // order accelerometer, gyroscope, magnetometer; a sensor matching none of them
                    // is reset but not saved.
                    if (sensor is ICalibratableAccelerometer acc)
                        calibrationParametersSerializer.SaveAccelerometerCalibrationOutput(acc);
                    else if (sensor is ICalibratableGyroscope gyro)
                        calibrationParametersSerializer.SaveGyroscopeCalibrationOutput(gyro);
                    else if (sensor is ICalibratableMagnetometer mag)
                        calibrationParametersSerializer.SaveMagnetometerCalibrationOutput(mag);
                }

                // Leaves 100 ms between storing the parameters and reading them back into the
                // sensors.
                Thread.Sleep(100);
                payload.SensorPayload.SetCalibrationParameters(calibrationParametersSerializer);

                // Cancellation is only checked here, after a full reset and readback pass.
                if (cancelSource.IsCancellationRequested)
                    AllSensorsIsDefault = false;
                else
                {
                    foreach (ICalibratableSensor sensor in calibratableSensors)
                    {
                        // Sensors with a null calibration are skipped. If all of them are null,
                        // the flag keeps its previous value and the passes continue.
                        if (sensor.Calibration != null)
                        {
                            if (!sensor.Calibration.IsDefaultCalibration)
                            {
                                AllSensorsIsDefault = true;
                                break;
                            }
                            else
                                AllSensorsIsDefault = false;
                        }
                    }
                }

                // The elapsed time includes the 100 ms sleep above. For example, 130 ms elapsed
                // gives 100 − 130 = −30, which is clamped to 0, so no extra wait follows.
                var iterationTime = (int)Math.Round((DateTime.Now - iterationStart).TotalMilliseconds);
                int sleepTimeMs = 100 - iterationTime;
                if (sleepTimeMs < 0)
                    sleepTimeMs = 0;

                System.Threading.Thread.Sleep(sleepTimeMs);
            }
        }

        /// <summary>
        /// Requires that ResetAllParameters has already run, since cancelSource and resetTask are
        /// used without null checks.
        /// </summary>
        public void CancelResetting()
        {
            cancelSource.Cancel();
            // Spins without yielding until the task has completed, been cancelled or faulted,
            // because Dispose needs a finished task.
            do { } while (!resetTask.IsCompleted && !resetTask.IsCanceled && !resetTask.IsFaulted);
            resetTask.Dispose();
        }
    }
}
