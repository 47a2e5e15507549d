/*
 * Runs calibration for the sensors in a payload. It starts, samples, skips and cancels calibration
 * on accelerometers, gyroscopes and magnetometers, and reports their combined progress and state.
 * Each CalibrationLoop call does two things in order. It first evaluates the IMU session and may
 * end it as failed or successful. It then passes every sensor flagged dirty to the serializer and
 * clears the flag. The isCalibratingIMU and IsCalibratingCompasses flags decide which requests
 * have any effect, and calibrationState keeps the IMU session's latest result for GetlIMUState.
 */
using System.Collections.Generic;
using System.Linq;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using CalibrationState = NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.CalibrationState;

namespace NaviModel.ROV_Protocols.Calibrators
{
    internal class CalibrationManager
    {
        /// <summary>
        /// All sensor lookups go through payload.SensorPayload, so sensors added or removed there
        /// are seen on the next call.
        /// </summary>
        private readonly BasePayload payload;

        /// <summary>
        /// Receives accelerometer, gyroscope, magnetometer and declination outputs in
        /// CheckDirtyCalibrators; the reseter also gets this same instance.
        /// </summary>
        private readonly IReadWriteCalibrationParameters
            calibrationParametersSerializer;

        /// <summary>
        /// Built in the constructor over the same payload and serializer, so resets and saves act
        /// on one store.
        /// </summary>
        private readonly CalibrationParametersReseter calibrationParametersReseter;

        /// <summary>
        /// Once set to true it is never cleared by this class; see IsCalibrationEnabled.
        /// </summary>
        private bool calibrationEnabled;

        /// <summary>
        /// Set by StartCalibrateIMU and cleared by CancelIMUCalibration or by
        /// CheckIMUAccelerometerAndGyroCalibration when the session fails or succeeds.
        /// </summary>
        private bool isCalibratingIMU;

        /// <summary>
        /// Set by StartCalibrateIMUCompasses and cleared in this class only by
        /// CancelIMUCompassesCalibration, so compass progress stays reported until a cancel.
        /// </summary>
        private bool IsCalibratingCompasses { get; set; }

        /// <summary>
        /// Written only on IMU cancel and in CheckIMUAccelerometerAndGyroCalibration; until then it
        /// holds the enum's default value.
        /// </summary>
        public CalibrationState calibrationState;

        public CalibrationManager(BasePayload payload,
            IReadWriteCalibrationParameters calibrationParametersSerializer)
        {
            this.payload = payload;
            this.calibrationParametersSerializer =
                calibrationParametersSerializer;
            calibrationParametersReseter =
                new CalibrationParametersReseter(payload,
                    calibrationParametersSerializer);
            calibrationEnabled = false;
        }

        /// <summary>
        /// Works as a latch: the payload flag is read only while the cached value is false, so a
        /// later false from the payload does not disable calibration again.
        /// </summary>
        public bool IsCalibrationEnabled()
        {
            if (!calibrationEnabled)
            {
                calibrationEnabled =
                    payload.SensorPayload.CalibrationParametersSet;
            }

            return calibrationEnabled;
        }

        /// <summary>
        /// Returns true when no accelerometer is present, because the loop finds nothing to reject;
        /// the gyro and compass checks below behave the same way.
        /// </summary>
        public bool AreAccelerometersCalibrated()
        {
            foreach (ICalibratableSensor sensor in payload.SensorPayload
                .GetCalibratableSensors())
            {
                if (sensor is ICalibratableAccelerometer &&
                    !sensor.IsCalibrated)
                {
                    return false;
                }
            }

            return true;
        }

        public bool AreGyrosCalibrated()
        {
            foreach (ICalibratableSensor sensor in payload.SensorPayload
                .GetCalibratableSensors())
            {
                if (sensor is ICalibratableGyroscope &&
                    !sensor.IsCalibrated)
                {
                    return false;
                }
            }

            return true;
        }

        public bool AreCompassesCalibrated()
        {
            foreach (ICalibratableSensor sensor in payload.SensorPayload
                .GetCalibratableSensors())
            {
                if (sensor is ICalibratableMagnetometer &&
                    !sensor.IsCalibrated)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The IMU session state is updated before dirty sensors are saved, and both happen in the
        /// same call.
        /// </summary>
        public void CalibrationLoop()
        {
            CheckIMUAccelerometerAndGyroCalibration();
            CheckDirtyCalibrators();
        }

        public void ResetCalibrations()
        {
            calibrationParametersReseter.ResetAllParameters();
        }

        /// <summary>
        /// Applies to every IMU key in Sensors and recalibrates each one. Keys that are not IMUs
        /// are skipped.
        /// </summary>
        public void UpdateMagneticDeclination(double magneticDeclination)
        {
            // Unlike SetMagneticDeclination, this reaches every IMU key and also calls Calibrate
            // on each.
            foreach (IMU imu in payload.SensorPayload.Sensors.Keys.OfType<IMU>())
            {
                imu.MagneticDeclination = magneticDeclination;
                imu.Calibrate();
            }
        }

        public double GetMagneticDeclination()
        {
            // This list only serves the emptiness check; the value comes from the first IMU in key
            // enumeration order, and 0 is returned when no IMU exists.
            List<BaseSensor> sensors = payload.SensorPayload.Sensors.Keys
                .Where(delegate(BaseSensor sensor) { return sensor is IMU; }).ToList();

            if (sensors.Count == 0)
            {
                return 0;
            }

            IMU imu =
                (IMU) payload.SensorPayload.Sensors.Keys
                    .Where(delegate(BaseSensor sensor) { return sensor is IMU; }).First();

            return imu.MagneticDeclination;
        }

        public void SetMagneticDeclination(double magneticDeclination)
        {
            // Only the first IMU in key enumeration order is changed, Calibrate is not called, and
            // nothing happens when no IMU exists.
            List<BaseSensor> sensors = payload.SensorPayload.Sensors.Keys
                .Where(delegate(BaseSensor sensor) { return sensor is IMU; })
                .ToList();

            if (sensors.Count == 0)
            {
                return;
            }

            IMU imu =
                (IMU) payload.SensorPayload.Sensors.Keys
                    .Where(delegate(BaseSensor sensor) { return sensor is IMU; })
                    .First();

            imu.MagneticDeclination = magneticDeclination;
        }

        public void StartCalibrateIMU()
        {
            // When calibration is not yet enabled the request is dropped silently and no session
            // flag is set.
            if (IsCalibrationEnabled())
            {
                foreach (ICalibratableSensor sensor in payload.SensorPayload
                    .GetCalibratableSensors())
                {
                    // A sensor that is both accelerometer and gyroscope gets one Calibrate call,
                    // because the checks are joined with an OR.
                    if (sensor is ICalibratableAccelerometer ||
                        sensor is ICalibratableGyroscope)
                    {
                        sensor.Calibrate();
                    }
                }

                isCalibratingIMU = true;
            }
        }

        public void CollectIMUSamples()
        {
            // A sample request that arrives while any accelerometer or gyroscope is still Sampling
            // is ignored, not queued.
            if (isCalibratingIMU && !IsIMUAccelerometerOrGyroSampling())
            {
                foreach (ICalibratableSensor sensor in payload.SensorPayload
                    .GetCalibratableSensors())
                {
                    if (sensor is ICalibratableAccelerometer
                        calibratableAccelerometer)
                    {
                        calibratableAccelerometer.CollectCalibrationSample();
                    }

                    // This is a separate if, not an else, so a sensor implementing both interfaces
                    // collects one sample per interface.
                    if (sensor is ICalibratableGyroscope calibratableGyroscope)
                    {
                        calibratableGyroscope.CollectCalibrationSample();
                    }
                }
            }
        }

        public void SkipIMUSamples()
        {
            // A skip is forwarded only to accelerometers; gyroscopes get no skip call.
            if (isCalibratingIMU && !IsIMUAccelerometerOrGyroSampling())
            {
                foreach (ICalibratableSensor sensor in payload.SensorPayload
                    .GetCalibratableSensors())
                {
                    if (sensor is ICalibratableAccelerometer
                        calibratableAccelerometer)
                    {
                        calibratableAccelerometer.SkipCalibrationSample();
                    }
                }
            }
        }

        public void CancelIMUCalibration()
        {
            if (isCalibratingIMU)
            {
                foreach (ICalibratableSensor sensor in payload.SensorPayload
                    .GetCalibratableSensors())
                {
                    if (sensor is ICalibratableAccelerometer ||
                        sensor is ICalibratableGyroscope)
                    {
                        sensor.CancelCalibration();
                    }
                }

                // The stored state becomes Cancelled right away instead of waiting for
                // CalibrationLoop to re-evaluate the sensors.
                calibrationState = CalibrationState.Cancelled;
                isCalibratingIMU = false;
            }
        }

        public CalibrationState GetlIMUState()
        {
            // Returns the value CalibrationLoop last stored; it does not query the sensors.
            return calibrationState;
        }

        public KeyValuePair<int, string> GetProgressIMU()
        {
            if (isCalibratingIMU)
            {
                // Requires at least one accelerometer while the session is active, since First()
                // throws on an empty sequence.
                KeyValuePair<int, string> progressStage =
                    payload.SensorPayload.GetCalibratableSensors()
                        .Where(delegate(ICalibratableSensor sensor) { return sensor is ICalibratableAccelerometer; }).ToList()
                        .First().GetCalibrationProgress().ProgressStage;

                foreach (ICalibratableSensor sensor in payload.SensorPayload
                    .GetCalibratableSensors())
                {
                    if (sensor is ICalibratableAccelerometer)
                    {
                        KeyValuePair<int, string> newProgressStage =
                            sensor.GetCalibrationProgress().ProgressStage;
                        // Keeps the stage with the smallest Key, so the least advanced
                        // accelerometer decides. Example: stages with Key 3 and 1 produce Key 1
                        // with its text.
                        if (newProgressStage.Key < progressStage.Key)
                        {
                            progressStage =
                                new KeyValuePair<int, string>(
                                    newProgressStage.Key,
                                    newProgressStage.Value);
                        }
                    }
                }

                return progressStage;
            }

            // Returned when no IMU session is active, including after a success, a failure or a
            // cancel.
            return new KeyValuePair<int, string>(0, "Start Calibration.");
        }

        public void StartCalibrateIMUCompasses()
        {
            // Works like StartCalibrateIMU, but only magnetometers are started and the compass
            // flag is set.
            if (IsCalibrationEnabled())
            {
                foreach (ICalibratableSensor sensor in payload.SensorPayload
                    .GetCalibratableSensors()
                    .Where(delegate(ICalibratableSensor sensor) { return sensor is ICalibratableMagnetometer; })
                    .ToList())
                {
                    sensor.Calibrate();
                }

                IsCalibratingCompasses = true;
            }
        }

        public void CancelIMUCompassesCalibration()
        {
            if (IsCalibratingCompasses)
            {
                // ToList takes a snapshot before the cancel calls run on each magnetometer.
                foreach (ICalibratableSensor sensor in payload.SensorPayload
                    .GetCalibratableSensors()
                    .Where(delegate(ICalibratableSensor sensor) { return sensor is ICalibratableMagnetometer; })
                    .ToList())
                {
                    sensor.CancelCalibration();
                }

                IsCalibratingCompasses = false;
            }
        }

        public KeyValuePair<int, string> GetProgressIMUCompasses()
        {
            if (IsCalibratingCompasses)
            {
                // While the session is active, at least one magnetometer must exist for First()
                // below to succeed.
                List<ICalibratableSensor> sensors = payload.SensorPayload
                    .GetCalibratableSensors()
                    .Where(delegate(ICalibratableSensor sensor) { return sensor is ICalibratableMagnetometer; })
                    .ToList();

                KeyValuePair<int, string> progressStage = sensors.First()
                    .GetCalibrationProgress().ProgressStage;

                foreach (ICalibratableSensor sensor in sensors)
                {
                    KeyValuePair<int, string> newProgressStage = sensor
                        .GetCalibrationProgress().ProgressStage;
                    // The lowest Key wins, as in GetProgressIMU. Example: Keys 2, 4 and 2 produce
                    // the first stage with Key 2.
                    if (newProgressStage.Key < progressStage.Key)
                    {
                        progressStage =
                            new KeyValuePair<int, string>(newProgressStage.Key,
                                newProgressStage.Value);
                    }
                }

                return progressStage;
            }

            return new KeyValuePair<int, string>(0,
                "Start Compass Calibration.");
        }

        public CalibrationState GetIMUCompassesState()
        {
            IList<ICalibratableSensor> sensors = payload.SensorPayload
                .GetCalibratableSensors()
                .Where(delegate(ICalibratableSensor sensor) { return sensor is ICalibratableMagnetometer; }).ToList();

            // While a session is active the state is computed live: any Failed is returned at
            // once, otherwise the lowest numeric enum value among all magnetometers.
            if (IsCalibratingCompasses)
            {
                CalibrationState mostIncompleteState = sensors.First()
                    .GetCalibrationState();
                foreach (ICalibratableSensor sensor in sensors)
                {
                    CalibrationState newState = sensor.GetCalibrationState();
                    if (newState == CalibrationState.Failed)
                    {
                        return newState;
                    }

                    if (newState < mostIncompleteState)
                    {
                        mostIncompleteState = newState;
                    }
                }

                return mostIncompleteState;
            }

            // With no session active, one uncalibrated magnetometer gives NotActive; with no
            // magnetometers at all the counts match (0 and 0) and Calibrated is returned.
            if (sensors.Where(x => x.IsCalibrated).ToList().Count !=
                sensors.Count)
            {
                return CalibrationState.NotActive;
            }

            return CalibrationState.Calibrated;
        }

        private void CheckDirtyCalibrators()
        {
            // ToList takes the dirty set before any Clean call runs. Each sensor is handled by the
            // first matching branch only, in this order: accelerometer, gyroscope, magnetometer,
            // IMU, anything else.
            foreach (ICalibratableSensor dirtySensor in payload.SensorPayload
                .GetCalibratableSensors()
                .Where(delegate(ICalibratableSensor sensor) { return sensor.IsDirty; }).ToList())
            {
                if (dirtySensor is ICalibratableAccelerometer
                    dirtyAccelerometer)
                {
                    calibrationParametersSerializer
                        .SaveAccelerometerCalibrationOutput(
                            dirtyAccelerometer);

                    // Walks the payload's top-level sensors until it reaches the one that owns the
                    // dirty accelerometer. Along the way, and for the owner too, the magnetometers
                    // of each NavigatorIMU are saved.
                    foreach (BaseSensor baseSensor in payload.SensorPayload.Sensors
                        .Keys)
                    {
                        // Every top-level key must implement IComplexSensor; any other key makes
                        // this cast throw InvalidCastException.
                        IComplexSensor IMU = (IComplexSensor) baseSensor;

                        if (IMU is NavigatorIMU csIMU)
                        {
                            foreach (ICalibratableMagnetometer magnetometer in
                                csIMU.Sensors.Keys
                                    .Where(delegate(BaseSensor sensor)
                                    {
                                        return sensor is
                                            ICalibratableMagnetometer;
                                    }).ToList())
                            {
                                calibrationParametersSerializer
                                    .SaveMagnetometerCalibrationOutput(
                                        magnetometer);
                            }
                        }

                        // The owner is found by comparing the Guids of its child sensors with the
                        // dirty accelerometer's Guid.
                        if (IMU.Sensors.Keys.Where(acc => acc.Guid ==
                                                          dirtyAccelerometer
                                                              .Guid).Count() !=
                            0)
                        {
                            // Only the rotation is taken from the accelerometer; every other
                            // member of the transform keeps the value the TF constructor gives it.
                            Alvetro.Common.MGeometry.SE3.TF imuPos =
                                new Alvetro.Common.MGeometry.SE3.TF();
                            imuPos.rot = dirtyAccelerometer
                                .Rotation_sensor_world;
                            // The key is looked up again by Guid, and its geometry value is
                            // replaced with one built from the new rotation.
                            BaseSensor imuSensor = payload.SensorPayload.Sensors
                                .Where(delegate(
                                    KeyValuePair<BaseSensor,
                                        NaviModel.ROV_Protocols.
                                        ROV_Frame_Information.
                                        Instrument_Information.
                                        Instrument_Geometry.
                                        InstrumentGeometry>
                                    imu) { return imu.Key.Guid == IMU.Guid; })
                                .First().Key;
                            payload.SensorPayload.Sensors[imuSensor] =
                                new NaviModel.ROV_Protocols.
                                    ROV_Frame_Information.
                                    Instrument_Information.Instrument_Geometry.
                                    InstrumentGeometry(imuPos);
                            // Stops enumerating Keys right after the dictionary was written, so
                            // only the first owning sensor is updated and the loop never resumes
                            // over the changed dictionary.
                            break;
                        }
                    }

                    // The dirty flag is cleared only after the save and the geometry update, so a
                    // throw above leaves the sensor dirty for the next loop.
                    dirtySensor.Clean();
                }
                else
                {
                    if (dirtySensor is ICalibratableGyroscope dirtyGyro)
                    {
                        calibrationParametersSerializer
                            .SaveGyroscopeCalibrationOutput(
                                dirtyGyro);
                        dirtySensor.Clean();
                    }
                    else
                    {
                        if (dirtySensor is ICalibratableMagnetometer
                            dirtyCompass)
                        {
                            calibrationParametersSerializer
                                .SaveMagnetometerCalibrationOutput(
                                    dirtyCompass);
                            dirtySensor.Clean();
                        }
                        else
                        {
                            // A dirty IMU means its magnetic declination changed; the value is
                            // stored together with the IMU it belongs to.
                            if (dirtySensor is IMU dirtyMagneticDeclination)
                            {
                                calibrationParametersSerializer
                                    .SaveMagneticDeclination(
                                        dirtyMagneticDeclination
                                            .MagneticDeclination,
                                        dirtyMagneticDeclination);
                                dirtyMagneticDeclination.Clean();
                            }
                            else
                            {
                                // Dirty sensors of any other kind are cleared without anything
                                // being saved.
                                dirtySensor.Clean();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used to hold off sample and skip requests until no accelerometer or gyroscope is in the
        /// Sampling state.
        /// </summary>
        private bool IsIMUAccelerometerOrGyroSampling()
        {
            foreach (ICalibratableSensor sensor in payload.SensorPayload
                .GetCalibratableSensors())
            {
                if (sensor is ICalibratableAccelerometer ||
                    sensor is ICalibratableGyroscope)
                {
                    if (sensor.GetCalibrationState() ==
                        CalibrationState.Sampling)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void CheckIMUAccelerometerAndGyroCalibration()
        {
            // The checks run in a fixed order, and the first match wins: any Failed, then all
            // Success, then any Sampling, then all Waiting, then all WaitForOtherSensor. Any other
            // mix leaves calibrationState as it was. Example: accelerometers [Success] with
            // gyroscopes [WaitForOtherSensor] match nothing, so the state is unchanged.
            if (isCalibratingIMU)
            {
                IList<ICalibratableSensor> accelerometers = payload
                    .SensorPayload.GetCalibratableSensors().Where(delegate(ICalibratableSensor sensor)
                        {
                            return sensor is ICalibratableAccelerometer;
                        })
                    .ToList();

                IList<ICalibratableSensor> gyroscopes =
                    payload.SensorPayload.GetCalibratableSensors().Where(delegate(ICalibratableSensor sensor)
                        {
                            return sensor is ICalibratableGyroscope;
                        })
                        .ToList();

                IList<CalibrationState> accelCalibrationStates =
                    new List<CalibrationState>();
                foreach (ICalibratableSensor sensor in accelerometers)
                {
                    accelCalibrationStates.Add(sensor.GetCalibrationState());
                }

                IList<CalibrationState> gyroCalibrationStates =
                    new List<CalibrationState>();
                foreach (ICalibratableSensor sensor in gyroscopes)
                {
                    gyroCalibrationStates.Add(sensor.GetCalibrationState());
                }

                // One failed sensor cancels calibration on every accelerometer and gyroscope and
                // ends the session.
                if (accelCalibrationStates.Contains(CalibrationState.Failed) ||
                    gyroCalibrationStates.Contains(CalibrationState.Failed))
                {
                    foreach (ICalibratableSensor sensor in payload
                        .SensorPayload.GetCalibratableSensors())
                    {
                        if (sensor is ICalibratableAccelerometer ||
                            sensor is ICalibratableGyroscope)
                        {
                            sensor.CancelCalibration();
                        }
                    }

                    calibrationState = CalibrationState.Failed;
                    isCalibratingIMU = false;
                }
                else if (accelCalibrationStates.All(states =>
                             states.Equals(CalibrationState.Success)) &&
                         gyroCalibrationStates.All(states =>
                             states.Equals(CalibrationState.Success)))
                {
                    // All() is true on an empty list, so a payload with no accelerometers or
                    // gyroscopes reaches Success on the first loop after starting.
                    calibrationState = CalibrationState.Success;
                    isCalibratingIMU = false;
                }
                else if (accelCalibrationStates.Contains(
                             CalibrationState.Sampling) ||
                         gyroCalibrationStates.Contains(
                             CalibrationState.Sampling))
                {
                    // Sampling outranks Waiting, so one sampling sensor marks the whole session as
                    // Sampling.
                    calibrationState = CalibrationState.Sampling;
                }
                else if (accelCalibrationStates.All(states =>
                             states.Equals(CalibrationState.Waiting)) &&
                         gyroCalibrationStates.All(states =>
                             states.Equals(CalibrationState.Waiting) ||
                             states.Equals(CalibrationState
                                 .WaitForOtherSensor)))
                {
                    // Gyroscopes may also be in WaitForOtherSensor here, but accelerometers must
                    // all be Waiting.
                    calibrationState = CalibrationState.Waiting;
                }
                else if (accelCalibrationStates.All(states =>
                             states.Equals(CalibrationState
                                 .WaitForOtherSensor)) &&
                         gyroCalibrationStates.All(states =>
                             states.Equals(CalibrationState
                                 .WaitForOtherSensor)))
                {
                    // Once every sensor is waiting on the others, each one's calibration is saved
                    // and the session ends in Success; the casts hold because both lists were
                    // filtered by these interfaces.
                    foreach (ICalibratableSensor sensor in accelerometers)
                    {
                        ((ICalibratableAccelerometer) sensor).SaveCalibration();
                    }

                    foreach (ICalibratableSensor sensor in gyroscopes)
                    {
                        ((ICalibratableGyroscope) sensor).SaveCalibration();
                    }

                    calibrationState = CalibrationState.Success;
                    isCalibratingIMU = false;
                }
            }
        }
    }
}
