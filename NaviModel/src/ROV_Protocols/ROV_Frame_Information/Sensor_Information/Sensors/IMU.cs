/*
 * Models an inertial unit as a composite sensor: it holds child sensors, each paired with an
 * InstrumentGeometry, and its own SensorData holds the attitude. Single-GUID reads find the first
 * child, in dictionary order, whose GUID list contains the requested GUID, then rotate that
 * child's value with the geometry's rotation. Writes rotate the other way with the transpose and
 * go to every matching child. Listing methods walk nested IComplexSensor children recursively.
 * Loading calibration parameters fetches the magnetic declination through a callback before
 * passing the reader to each child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    /// <summary>
    /// Child sensors are dictionary keys, so one sensor instance can be attached only once. Its
    /// geometry value supplies the rotation used to convert that sensor's readings.
    /// </summary>
    internal class IMU : BaseSensor, IIMUIO, IComplexSensor
    {
        /// <summary>
        /// Shares its backing field with OnReceivingMagneticDeclinationCallback, so a value set
        /// here is replaced whenever that callback runs.
        /// </summary>
        public double MagneticDeclination { get => magneticDeclination; set => magneticDeclination = value; }
        public Dictionary<BaseSensor, InstrumentGeometry> Sensors { get; private set; }
        /// <summary>
        /// Starts true, and nothing in this class changes it.
        /// </summary>
        public bool IsCalibrated { get; private set; } = true;
        private double magneticDeclination;

        public IMU(Guid guid) : base(guid)
        {
            // Both constructors create the dictionary, so Sensors is never null and every loop
            // runs safely on an empty unit.
            this.Sensors = new Dictionary<BaseSensor, InstrumentGeometry>();
        }
        public IMU()
        {
            this.Sensors = new Dictionary<BaseSensor, InstrumentGeometry>();
        }
        /// <summary>
        /// Multiplies by the transpose of the geometry rotation, which undoes what RotateAndPull
        /// applies for a rotation matrix. Both timestamps are kept, and the value is stamped with
        /// the given child GUID. It reads sensorData without a null check, so callers must pass a
        /// non-null value.
        /// </summary>
        private SensorData RotateAndPass(SensorData sensorData, InstrumentGeometry geometry, Guid guid)
        {
            return new SensorData(geometry.H_co_instrument.rot.t() * sensorData.Value, sensorData.SrcTimeStamp, sensorData.MobulaTimeStamp,guid);
        }
        /// <summary>
        /// Moves a child's reading into this unit's frame, keeping both timestamps and the
        /// reading's own GUID. A null reading passes through as null.
        /// </summary>
        private SensorData RotateAndPull(SensorData sensorData, InstrumentGeometry geometry)
        {
            if (sensorData == null)
            {
                return null;
            }
            return new SensorData(geometry.H_co_instrument.rot * sensorData.Value, sensorData.SrcTimeStamp, sensorData.MobulaTimeStamp,sensorData.Guid);
        }
        public override string GetTypeName()
        {
            return "IMU";
        }

        #region IAccelerometerIO implementation
        /// <summary>
        /// Only the first matching child is read, so if two children list the same GUID, the later
        /// one is never consulted. A complex child lists its nested GUIDs, so the call can recurse
        /// into a nested unit, whose own rotation is applied before this one. Returns null when
        /// nothing matches.
        /// </summary>
        public SensorData GetAccelerationOnGUID(Guid guid)
        {
            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                InstrumentGeometry geometry = sensorGeometryPair.Value;
                if (sensor is IAccelerometerIO accelerometer && accelerometer.GetSensorsGUID().Contains(guid))
                {
                    return RotateAndPull(accelerometer.GetAccelerationOnGUID(guid), geometry);
                }
            }
            return null;

        }

        /// <summary>
        /// Concatenates each accelerometer child's list in dictionary order, passing the values on
        /// as the children return them, with no geometry rotation applied here.
        /// </summary>
        public IList<SensorData> GetAccelerations()
        {
            List<SensorData> accelerations = new List<SensorData>();

            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                if (sensor is IAccelerometerIO accelerometer)
                {
                    accelerations.AddRange(accelerometer.GetAccelerations());
                }
            }
            return accelerations;
        }

        /// <summary>
        /// Every matching child receives the value, not only the first. Each child gets a new
        /// SensorData rotated by RotateAndPass and stamped with that child's GUID instead of the
        /// requested one. No match is a silent no-op.
        /// </summary>
        public void SetAccelerationOnGUID(Guid guid, SensorData sensorData)
        {

            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                InstrumentGeometry geometry = sensorGeometryPair.Value;
                if (sensor is IAccelerometerIO accelerometer && accelerometer.GetSensorsGUID().Contains(guid))
                {
                    accelerometer.SetAccelerationOnGUID(guid, RotateAndPass(sensorData, geometry,accelerometer.Guid));
                }
            }
        }
        #endregion
        #region IMagnetometerIO implementation
        /// <summary>
        /// Same first-match lookup, rotation and null result as the acceleration lookup, for
        /// IMagnetometerIO children.
        /// </summary>
        public SensorData GetMagneticFieldOnGUID(Guid guid)
        {
            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                InstrumentGeometry geometry = sensorGeometryPair.Value;
                if (sensor is IMagnetometerIO magnetometer && magnetometer.GetSensorsGUID().Contains(guid))
                {
                    return RotateAndPull(magnetometer.GetMagneticFieldOnGUID(guid), geometry);
                }
            }
            return null;
        }

        public IList<SensorData> GetMagneticFields()
        {
            List<SensorData> magnetometricFields = new List<SensorData>();

            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                if (sensor is IMagnetometerIO magnetometer)
                {
                    magnetometricFields.AddRange(magnetometer.GetMagneticFields());
                }
            }
            return magnetometricFields;
        }

        /// <summary>
        /// Like SetAccelerationOnGUID, writes to every matching magnetometer child.
        /// </summary>
        public void SetMagneticFieldOnGUID(Guid guid, SensorData sensorData)
        {
            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                InstrumentGeometry geometry = sensorGeometryPair.Value;
                if (sensor is IMagnetometerIO magnetometer && magnetometer.GetSensorsGUID().Contains(guid))
                {
                    magnetometer.SetMagneticFieldOnGUID(guid, RotateAndPass(sensorData, geometry,magnetometer.Guid));
                }
            }
        }
        #endregion
        #region IGyroscopeIO implementation
        /// <summary>
        /// Same first-match lookup and rotation, for IGyroscopeIO children.
        /// </summary>
        public SensorData GetAngularVelocitiesOnGUID(Guid guid)
        {
            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                InstrumentGeometry geometry = sensorGeometryPair.Value;
                if (sensor is IGyroscopeIO gyroscope && gyroscope.GetSensorsGUID().Contains(guid))
                {
                    return RotateAndPull(gyroscope.GetAngularVelocitiesOnGUID(guid), geometry);
                }
            }
            return null;
        }

        public IList<SensorData> GetAngularVelocities()
        {
            List<SensorData> angularVelocities = new List<SensorData>();

            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                if (sensor is IGyroscopeIO gyroscope)
                {
                    angularVelocities.AddRange(gyroscope.GetAngularVelocities());
                }
            }
            return angularVelocities;
        }

        public void SetAngularVelocitiesOnGUID(Guid guid, SensorData sensorData)
        {
            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                InstrumentGeometry geometry = sensorGeometryPair.Value;
                if (sensor is IGyroscopeIO gyroscope && gyroscope.GetSensorsGUID().Contains(guid))
                {
                    gyroscope.SetAngularVelocitiesOnGUID(guid, RotateAndPass(sensorData, geometry, gyroscope.Guid));
                }
            }
        }
        #endregion
        #region IINSIO implementation
        /// <summary>
        /// Attitude comes from this unit's own SensorData, not from a child, so only this unit's
        /// GUID matches. Child GUIDs return null here even though GetSensorsGUID lists them.
        /// </summary>
        public SensorData GetAttitudeOnGUID(Guid guid)
        {
            if (this.Guid == guid)
            {
                return this.SensorData;
            }
            return null;
        }
        public IList<SensorData> GetAttitudes()
        {
            // Always a one-element list, holding SensorData as it is, even before any value has
            // been set.
            return new List<SensorData> { this.SensorData };
        }
        public void SetAttitudeOnGUID(Guid guid, SensorData sensorData)
        {
            // A non-matching GUID is ignored silently.
            if (this.Guid == guid)
            {
                SetSensorData(sensorData);
            }
        }
        #endregion
        #region IComplexSensor implementation
        public void AddSensor(BaseSensor sensor)
        {
            // A sensor added without geometry gets a default InstrumentGeometry, whose rotation
            // the Get and Set methods still apply.
            AddSensor(sensor, new InstrumentGeometry());
        }
        public void AddSensor(BaseSensor sensor, InstrumentGeometry geometry)
        {
            // Dictionary.Add throws ArgumentException if this sensor is already attached and
            // ArgumentNullException for null.
            Sensors.Add(sensor, geometry);
        }
        /// <summary>
        /// Flattens depth-first, with each child before its nested sensors. For example, child A
        /// holding B, then child C, gives A, B, C. This unit itself is not included.
        /// </summary>
        public IList<BaseSensor> GetSensors()
        {
            List<BaseSensor> rvSensors = new List<BaseSensor>();
            foreach (var item in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = item.Key;
                rvSensors.Add(sensor);
                if (sensor is IComplexSensor complexSensor)
                {
                    rvSensors.AddRange(complexSensor.GetSensors());
                }
            }
            return rvSensors;
        }

        /// <summary>
        /// A child that matches T and is also complex is both added and searched, unlike in
        /// GetCalibratableSensors.
        /// </summary>
        public IList<T> GetSensorsOfType<T>() where T : BaseSensor
        {
            List<T> rvSensors = new List<T>();
            foreach (var instrumentSensor in Sensors.Keys)
            {
                if (instrumentSensor is T t)
                {
                    rvSensors.Add(t);
                }
                if (instrumentSensor is IComplexSensor complexSensor)
                {
                    rvSensors.AddRange(complexSensor.GetSensorsOfType<T>());
                }
            }
            return rvSensors;
        }
        public override List<Guid> GetSensorsGUID()
        {
            // This unit's GUID comes first, followed by each child's list, which for complex
            // children already includes nested GUIDs. The Get and Set OnGUID methods rely on this
            // to route requests into nested units.
            List<Guid> guids = new List<Guid> { Guid };
            foreach (var sensorGeometryPair in Sensors.Select(x => (x.Key, x.Value)))
            {
                BaseSensor sensor = sensorGeometryPair.Key;
                guids.AddRange(sensor.GetSensorsGUID());
            }
            return guids;
        }

        public IList<ICalibratableSensor> GetCalibratableSensors()
        {
            List<ICalibratableSensor> calibratableSensors = new List<ICalibratableSensor>();
            foreach (BaseSensor sensor in Sensors.Keys)
            {
                // Because of the else branch, a calibratable child is added but not searched, so
                // calibratable sensors nested inside it are left out.
                if (sensor is ICalibratableSensor calibratableSensor)
                {
                    calibratableSensors.Add(calibratableSensor);
                }
                else if (sensor is IComplexSensor complexSensor)
                {
                    calibratableSensors.AddRange(complexSensor.GetCalibratableSensors());
                }
            }
            return calibratableSensors;
        }

        /// <summary>
        /// Uses two passes: direct dirty children first, then dirty sensors found inside complex
        /// children. For example, dirty A and complex B holding dirty C give A, C. Here recursion
        /// also enters children that are calibratable themselves.
        /// </summary>
        public IList<ICalibratableSensor> GetDirtySensors()
        {
            List<ICalibratableSensor> dirtySensors = new List<ICalibratableSensor>();
            foreach (BaseSensor sensor in Sensors.Keys)
            {
                if (sensor is ICalibratableSensor calibratableSensor && calibratableSensor.IsDirty) dirtySensors.Add(calibratableSensor);
            }
            foreach (BaseSensor sensor in Sensors.Keys)
            {
                if (sensor is IComplexSensor complexSensor) dirtySensors.AddRange(complexSensor.GetDirtySensors());
            }
            return dirtySensors;
        }
        #endregion
        #region ISetCalibrationParameters implementation
        /// <summary>
        /// Computed on every read from the children's current state. An empty unit reports true.
        /// </summary>
        public bool CalibrationParametersSet { get => AreAllParametersSet(); }
        /// <summary>
        /// Requests the declination first, then hands the same reader to each child. The cast
        /// requires every child to implement ISetCalibrationParameters; any other child throws
        /// InvalidCastException and stops the loop.
        /// </summary>
        public virtual void SetCalibrationParameters(IReadWriteCalibrationParameters reader)
        {
            reader.GetMagneticDeclination(this, OnReceivingMagneticDeclinationCallback);
            foreach (var sensor in Sensors.Keys)
            {

                ((ISetCalibrationParameters)sensor).SetCalibrationParameters(reader);
            }
        }
        /// <summary>
        /// Ignores the GUID argument and stores the value that RawSensorValue subtracts.
        /// </summary>
        public virtual void OnReceivingMagneticDeclinationCallback(Guid IMUGuid, double magneticDeclination)
        {
            this.magneticDeclination = magneticDeclination;
        }
        /// <summary>
        /// Has the same cast requirement as SetCalibrationParameters and returns false at the first
        /// child whose parameters are not set.
        /// </summary>
        private bool AreAllParametersSet()
        {
            foreach (var sensor in Sensors.Keys)
            {
                if (!((ISetCalibrationParameters)sensor).CalibrationParametersSet)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Both branches use the key IMU, so saved data reads back under the same name.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            List<string> strings = new List<string>();
            if (ser.IsSaving())
            {
                foreach (KeyValuePair<BaseSensor, InstrumentGeometry> item in this.Sensors)
                {
                    BaseSensor sensor = item.Key;
                    InstrumentGeometry geometry = item.Value;
                    strings.Add(SensorPayload.SensorGeometryPairToSerializeString(ser, sensor, geometry));
                }
                ser.SerializeStringList(ref strings, "IMU");
            }
            else
            {
                // Loading appends to the existing dictionary without clearing it and skips strings
                // that fail to parse. A pair whose sensor is already present makes Add throw.
                ser.SerializeStringList(ref strings, "IMU");
                foreach (var item in strings)
                {
                    BaseSensor sensor;
                    InstrumentGeometry geometry;
                    if (SensorPayload.SensorGeometryPairFromSerializeString(ser, item, out sensor, out geometry))
                    {
                        Sensors.Add((BaseSensor)sensor, (InstrumentGeometry)geometry);
                    }
                }
            }
        }
        /// <summary>
        /// Changed only by Calibrate and Clean.
        /// </summary>
        public bool IsDirty { get; private set; }

        public SensorData RawSensorValue
        {
            // Subtracts the declination from the third component only. For example, value (10, 20,
            // 95) with declination 5 gives (10, 20, 90). The setter discards anything assigned.
            get => new SensorData(SensorData.Value - new EMatrix(3,1){0,0, magneticDeclination},0,Guid);
            private set{}}

        public CalibrationOutput Calibration { get; private set; }
        public void Clean()
        {
            IsDirty = false;
        }

        public void ResetCalibration()
        {
        }

        public void Calibrate()
        {
            // Only raises the dirty flag; no calibration work runs here.
            IsDirty = true;
        }

        public void CancelCalibration()
        {
        }

        public CalibrationProgress GetCalibrationProgress()
        {
            // Reports one stage with its percentage set to 1 and an empty label, whatever the
            // unit's state.
            CalibrationProgress calibrationProgress = new CalibrationProgress(1);
            calibrationProgress.SetCurrentStagePercentage(1,"");
            return calibrationProgress;
        }

        public CalibrationState GetCalibrationState()
        {
            // Constant, because no calibration method here changes any state it could report.
            return CalibrationState.Success;
        }
    }
}
