/*
 * Groups a set of sensors, each paired with an InstrumentGeometry, and presents them to callers as
 * one composite accelerometer, gyroscope, magnetometer and IMU. Per-GUID reads stop at the first
 * top-level sensor that lists the GUID and rotate its vector by the geometry's rot, while writes
 * rotate with rot.t() and reach every sensor that lists it; attitude passes through unrotated.
 * Calibration stores a reader and lets plain sensors calibrate themselves. Registered complex
 * sensors instead get a board orientation from the reader, whose callback replaces their geometry
 * before calibrating them. Static helpers turn one sensor-geometry pair into a delimited string
 * and back, rebuilding the sensor by reflection from its type name.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Utils;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information
{
    class SensorPayload : IComplexSensor, ISensorIdentification, ISetCalibrationParameters, IIMUIO, IAccelerometerIO, IGyroscopeIO, IMagnetometerIO, ESerializable
    {
        /// <summary>
        /// Kept so OnReceivingRotationMatrixCallback can hand the same reader to a sensor after its
        /// geometry has been replaced.
        /// </summary>
        private IReadWriteCalibrationParameters reader;
        /// <summary>
        /// Raised by SetCalibrationParameters and lowered when a callback receives a null
        /// calibration; it is only half of CalibrationParametersSet.
        /// </summary>
        bool calibrationParametersSet;

        /// <summary>
        /// Top-level sensors that are both ISetCalibrationParameters and IComplexSensor, keyed by
        /// Guid; membership here decides that their geometry comes from the reader's board
        /// orientation.
        /// </summary>
        private IDictionary<Guid, IComplexSensor> settableGeometrySensors;
        /// <summary>
        /// Maps each top-level sensor to the geometry used to rotate its vectors; nested sensors
        /// are reached through their complex parent, not stored here.
        /// </summary>
        public Dictionary<BaseSensor, InstrumentGeometry> Sensors { get; private set; }

        public SensorPayload()
        {
            Sensors = new Dictionary<BaseSensor, InstrumentGeometry>();
            settableGeometrySensors = new Dictionary<Guid, IComplexSensor>();
        }

        /// <summary>
        /// The payload's own identifier; GetSensorsGUID does not include it.
        /// </summary>
        public Guid Guid { get; set; }


        /// <summary>
        /// Converts a value on its way into a child: multiplies by rot.t() where reads multiply by
        /// rot, keeps both timestamps and tags the data with the child's Guid.
        /// </summary>
        private SensorData RotateAndPass(SensorData sensorData, InstrumentGeometry geometry, Guid guid)
        {
            return new SensorData(geometry.H_co_instrument.rot.t() * sensorData.Value, sensorData.SrcTimeStamp,
                sensorData.MobulaTimeStamp, guid);
        }

        /// <summary>
        /// Copies value and timestamps unchanged and only swaps in the given Guid; used for
        /// attitude, which gets no rotation.
        /// </summary>
        private SensorData Pass(SensorData sensorData, Guid guid)
        {
            return new SensorData(sensorData.Value, sensorData.SrcTimeStamp, sensorData.MobulaTimeStamp, guid);
        }

        /// <summary>
        /// Converts a child's reading back out by multiplying by rot; a null reading, e.g. when the
        /// child has no value yet, stays null instead of throwing.
        /// </summary>
        private SensorData RotateAndPull(SensorData sensorData, InstrumentGeometry geometry)
        {
            if (sensorData == null)
                return null;

            return new SensorData(geometry.H_co_instrument.rot * sensorData.Value, sensorData.SrcTimeStamp,
                sensorData.MobulaTimeStamp, sensorData.Guid);
        }

        /// <summary>
        /// Collects sensors of type T, nested ones included, takes each one's first GUID and
        /// returns the one at zero-based position nth. With three matches, nth = 1 gives the second
        /// sensor's first GUID, and nth = 3 leaves nothing, so default(Guid) is returned.
        /// </summary>
        public Guid GetNthSensorGUIDOfType<T>(int nth) where T : BaseSensor
        {
            return this.GetSensorsOfType<T>().Select(sensor => sensor.GetSensorsGUID().FirstOrDefault()).Skip(nth).Take(1).FirstOrDefault();
        }


        /// <summary>
        /// Searches top-level sensors in Sensors order and returns at the first accelerometer
        /// listing guid, so a later one listing the same GUID is never asked; null when nothing
        /// matches.
        /// </summary>
        public SensorData GetAccelerationOnGUID(Guid guid)
        {
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IAccelerometerIO accelerometerIo && accelerometerIo.GetSensorsGUID().Contains(guid))
                    return RotateAndPull(accelerometerIo.GetAccelerationOnGUID(guid), geometry);
            }
            return null;
        }

        /// <summary>
        /// Concatenates each accelerometer child's own list in Sensors order into a fresh list,
        /// empty when no child is an accelerometer.
        /// </summary>
        public IList<SensorData> GetAccelerations()
        {
            List < SensorData > sensorDatas = new List <SensorData> ();
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IAccelerometerIO accelerometerIo)
                    sensorDatas.AddRange(accelerometerIo.GetAccelerations());
            }
            return sensorDatas;
        }

        /// <summary>
        /// Unlike the getter, the loop does not stop at a match: every accelerometer listing guid
        /// receives the data, tagged with that child's Guid while guid is still passed as the
        /// target.
        /// </summary>
        public void SetAccelerationOnGUID(Guid guid, SensorData sensorData)
        {
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IAccelerometerIO accelerometerIo && accelerometerIo.GetSensorsGUID().Contains(guid))
                {
                    accelerometerIo.SetAccelerationOnGUID(guid, RotateAndPass(sensorData, geometry, accelerometerIo.Guid));
                }
            }
        }

        /// <summary>
        /// Same first-match lookup and rot rotation as GetAccelerationOnGUID, applied to
        /// magnetometers.
        /// </summary>
        public SensorData GetMagneticFieldOnGUID(Guid guid)
        {
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IMagnetometerIO magnetometerIo && magnetometerIo.GetSensorsGUID().Contains(guid))
                    return RotateAndPull(magnetometerIo.GetMagneticFieldOnGUID(guid), geometry);
            }
            return null;
        }

        public IList<SensorData> GetMagneticFields()
        {
            List<SensorData> sensorDatas = new List<SensorData>();
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IMagnetometerIO magnetometerIo)
                    sensorDatas.AddRange(magnetometerIo.GetMagneticFields());
            }
            return sensorDatas;
        }

        /// <summary>
        /// Every magnetometer listing guid receives its own rotated copy, as in
        /// SetAccelerationOnGUID.
        /// </summary>
        public void SetMagneticFieldOnGUID(Guid guid, SensorData sensorData)
        {
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IMagnetometerIO magnetometerIo && magnetometerIo.GetSensorsGUID().Contains(guid))
                {
                    magnetometerIo.SetMagneticFieldOnGUID(guid, RotateAndPass(sensorData, geometry, magnetometerIo.Guid));
                }
            }
        }
        /// <summary>
        /// First gyroscope listing guid wins; its reading is rotated by that sensor's geometry.
        /// </summary>
        public SensorData GetAngularVelocitiesOnGUID(Guid guid)
        {
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IGyroscopeIO gyroscopeIo && gyroscopeIo.GetSensorsGUID().Contains(guid))
                    return RotateAndPull(gyroscopeIo.GetAngularVelocitiesOnGUID(guid), geometry);
            }
            return null;
        }

        public IList<SensorData> GetAngularVelocities()
        {
            List<SensorData> sensorDatas = new List<SensorData>();
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IGyroscopeIO gyroscopeIo)
                    sensorDatas.AddRange(gyroscopeIo.GetAngularVelocities());
            }
            return sensorDatas;
        }

        /// <summary>
        /// Every gyroscope listing guid receives the data rotated by its own geometry.
        /// </summary>
        public void SetAngularVelocitiesOnGUID(Guid guid, SensorData sensorData)
        {
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IGyroscopeIO gyroscopeIo && gyroscopeIo.GetSensorsGUID().Contains(guid))
                {
                    gyroscopeIo.SetAngularVelocitiesOnGUID(guid, RotateAndPass(sensorData, geometry, gyroscopeIo.Guid));
                }
            }
        }

        /// <summary>
        /// Attitude is returned as the IMU reports it, with no geometry rotation, unlike the vector
        /// getters.
        /// </summary>
        public SensorData GetAttitudeOnGUID(Guid guid)
        {
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IIMUIO iMUIO && iMUIO.GetSensorsGUID().Contains(guid))
                    return iMUIO.GetAttitudeOnGUID(guid);
            }
            return null;
        }

        public IList<SensorData> GetAttitudes()
        {
            List<SensorData> sensorDatas = new List<SensorData>();
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IIMUIO iMUIO)
                    sensorDatas.AddRange(iMUIO.GetAttitudes());
            }
            return sensorDatas;
        }

        /// <summary>
        /// Every IMU listing guid gets the data through Pass, so only the Guid tag changes.
        /// </summary>
        public void SetAttitudeOnGUID(Guid guid, SensorData sensorData)
        {
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                if (sensor is IIMUIO iMUIO && iMUIO.GetSensorsGUID().Contains(guid))
                {
                    iMUIO.SetAttitudeOnGUID(guid, Pass(sensorData, iMUIO.Guid));
                }
            }
        }

        public void AddSensor(BaseSensor sensor)
        {
            // The sensor keeps this freshly constructed geometry until a calibration callback
            // replaces it.
            AddSensor(sensor, new InstrumentGeometry());
        }

        public void ClearSensors()
        {
            // Both containers are cleared together so the registry of orientation-calibrated
            // sensors does not outlive the sensors themselves.
            Sensors.Clear();
            settableGeometrySensors.Clear();
        }


        /// <summary>
        /// Sensors.Add throws ArgumentException for a sensor already present, before anything is
        /// registered; a Guid already in settableGeometrySensors throws after the sensor has
        /// entered Sensors. Each added sensor should implement ISetCalibrationParameters, since
        /// calibration casts every key to it.
        /// </summary>
        public void AddSensor(BaseSensor sensor, InstrumentGeometry geometry)
        {
            Sensors.Add(sensor, geometry);

            if (sensor is ISetCalibrationParameters)
            {
                if (sensor is IComplexSensor complexSensor)
                {
                    settableGeometrySensors.Add(sensor.Guid, complexSensor);
                }
            }
        }

        /// <summary>
        /// Flattens depth-first: each top-level sensor is followed directly by what its complex
        /// sensor's GetSensors returns, so A (complex, holding B and C) and then D yields A, B, C,
        /// D.
        /// </summary>
        public IList<BaseSensor> GetSensors()
        {
            List<BaseSensor> retList = new List<BaseSensor>();
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
            {
                retList.Add(sensor);
                if (sensor is IComplexSensor complexSensor)
                    retList.AddRange(complexSensor.GetSensors());
            }
            return retList;
        }

        /// <summary>
        /// Same walk as GetSensors filtered to T; a complex sensor that is itself a T comes before
        /// its matching children.
        /// </summary>
        public IList<T> GetSensorsOfType<T>() where T : BaseSensor
        {
            List<T> retList = new List<T>();
            foreach (var sensor in Sensors.Keys)
            {
                if (sensor is T typedSensor)
                    retList.Add(typedSensor);
                if (sensor is IComplexSensor complexSensor)
                    retList.AddRange(complexSensor.GetSensorsOfType<T>());
            }
            return retList;
        }

        /// <summary>
        /// Asks only top-level sensors, so whether nested GUIDs appear depends on each sensor's own
        /// GetSensorsGUID.
        /// </summary>
        public List<Guid> GetSensorsGUID()
        {
            List<Guid> retList = new List<Guid>();
            foreach (var (sensor, geometry) in Sensors.Select(x => (x.Key, x.Value)))
                retList.AddRange(sensor.GetSensorsGUID());
            return retList;
        }

        public IList<ICalibratableSensor> GetCalibratableSensors()
        {
            List<ICalibratableSensor> retList = new List<ICalibratableSensor>();
            foreach (var sensor in Sensors.Keys)
            {
                if (sensor is ICalibratableSensor calibratableSensor)
                    retList.Add(calibratableSensor);
                if (sensor is IComplexSensor complexSensor)
                    retList.AddRange(complexSensor.GetCalibratableSensors());
            }
            return retList;
        }

        /// <summary>
        /// Two separate passes, so all dirty top-level sensors come first and nested dirty ones
        /// follow, unlike the interleaved order of GetCalibratableSensors.
        /// </summary>
        public IList<ICalibratableSensor> GetDirtySensors()
        {
            List<ICalibratableSensor> retList = new List<ICalibratableSensor>();
            // Each loop skips top-level sensors that do not implement the interface it uses.
            foreach (var key in Sensors.Keys)
            {
                if (key is ICalibratableSensor sensor && sensor.IsDirty)
                    retList.Add(sensor);
            }
            foreach (var key in Sensors.Keys)
            {
                if (key is IComplexSensor complexSensor)
                    retList.AddRange(complexSensor.GetDirtySensors());
            }
            return retList;
        }

        /// <summary>
        /// True only after SetCalibrationParameters ran, no callback has since received a null
        /// calibration, and every top-level sensor reports its own parameters set.
        /// </summary>
        public bool CalibrationParametersSet => calibrationParametersSet && AreAllParametersSet();

        /// <summary>
        /// The flag is raised before dispatching, so a callback that receives null and lowers it
        /// during this loop is not overwritten afterwards. Registered complex sensors are
        /// calibrated indirectly through the board-orientation callback; all others get the reader
        /// directly.
        /// </summary>
        public void SetCalibrationParameters(IReadWriteCalibrationParameters reader)
        {
            this.reader = reader;
            this.calibrationParametersSet = true;
            var sensors = Sensors.Keys.ToList(); // defensive copy as SetCalibrationParameters can change the Sensors container. 
            // The foreach casts each key to ISetCalibrationParameters, so a sensor lacking it
            // throws InvalidCastException here.
            foreach (ISetCalibrationParameters sensor in sensors)
            {
                if (sensor is IComplexSensor complexSensor && settableGeometrySensors.ContainsKey(complexSensor.Guid))
                    reader.GetBoardOrientation(complexSensor, OnReceivingRotationMatrixCallback);
                else
                    sensor.SetCalibrationParameters(reader);
            }
        }

        /// <summary>
        /// A null calibration lowers the flag and leaves geometry and sensor untouched. Otherwise
        /// the top-level sensor whose Guid equals boardGuid gets a geometry whose rot is the
        /// received rotation matrix and is then calibrated with the stored reader, so it sees its
        /// updated geometry. First throws InvalidOperationException when no top-level sensor has
        /// boardGuid.
        /// </summary>
        public virtual void OnReceivingRotationMatrixCallback(Guid boardGuid, CalibrationOutput calibration)
        {
            if (calibration is null)
            {
                calibrationParametersSet = false;
                return;
            }
                
            BaseSensor sensorToUpdate = Sensors.Where(sensor => sensor.Key.Guid == boardGuid).First().Key;
            TF updatedH_co_instrument = new TF { rot = calibration.RotationMatrix };
            Sensors[sensorToUpdate] = new InstrumentGeometry(updatedH_co_instrument);
            if(sensorToUpdate is ISetCalibrationParameters calibrableSensor)
                calibrableSensor.SetCalibrationParameters(reader);
        }

        /// <summary>
        /// Checks top-level sensors only; nested sensors count through their parent's
        /// CalibrationParametersSet. An empty payload yields true.
        /// </summary>
        private bool AreAllParametersSet()
        {
            foreach (var sensor in Sensors.Keys)
            {
                if (!((ISetCalibrationParameters)sensor).CalibrationParametersSet)
                    return false;
            }
            return true;
        }

        #region serialization

        /// <summary>
        /// Writes nothing for the payload itself; sensor-geometry pairs are converted by the static
        /// helpers below.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
        }

        /// <summary>
        /// Calls sensor.Serialize(ser) first, then builds guid§typeName¤X§Y§data with data
        /// comma-joined. For a 2×2 matrix holding 1,0,0,1 the part after ¤ is 2§2§1,0,0,1. The
        /// reader splits on ¤ and § too, so these delimiters must match its constants.
        /// </summary>
        public static string SensorGeometryPairToSerializeString(ESerializer ser, BaseSensor sensor,
            InstrumentGeometry geometry)
        {
            sensor.Serialize(ser);
            string sensorGuidSerializeData = sensor.Guid.ToString();
            string sensorTypeSerializeData = sensor.GetTypeName();
            string matrixXDimensionSerializeData = ((EMatrix)geometry.H_co_instrument).X.ToString();
            string matrixYDimensionSerializeData = ((EMatrix)geometry.H_co_instrument).Y.ToString();
            string matrixDataSerializeData = GetMatrixSerializeData(geometry.H_co_instrument);

            const char delimiterSensorInformation = '§';
            const char delimiterSensorType = '¤';
            return sensorGuidSerializeData + delimiterSensorInformation + sensorTypeSerializeData +
                   delimiterSensorType + matrixXDimensionSerializeData + delimiterSensorInformation +
                   matrixYDimensionSerializeData + delimiterSensorInformation + matrixDataSerializeData;
        }

        /// <summary>
        /// A string without ¤ makes the second index throw IndexOutOfRangeException. geometry is
        /// parsed and assigned even when the sensor cannot be built, in which case false is
        /// returned; on success the new sensor is handed ser, as the writer does.
        /// </summary>
        public static bool SensorGeometryPairFromSerializeString(ESerializer ser, string serializeString,
            out BaseSensor sensor, out InstrumentGeometry geometry)
        {
            const char delimiterType = '¤';

            string[] tempSensorInfomrationAndGeometry = serializeString.Split(delimiterType);
            string unparsedSensorInformation = tempSensorInfomrationAndGeometry[0];
            string unparsedGeometryInfomration = tempSensorInfomrationAndGeometry[1];

            sensor = CreateSensor(unparsedSensorInformation);
            geometry = CreateGeometry(unparsedGeometryInfomration);
            if (sensor == null) return false;
            sensor.Serialize(ser);
            return true;
        }

        /// <summary>
        /// Expects guid§typeName. The Guid is parsed outside the try, so a malformed GUID throws
        /// FormatException to the caller, while an unknown type name returns null and a failed
        /// construction is logged and returns null. The type needs a constructor accepting a single
        /// Guid.
        /// </summary>
        private static BaseSensor CreateSensor(string unparsedSensorInformation)
        {
            // The type map is rebuilt by reflection on every call, so sensor types from assemblies
            // loaded later are found as well.
            Dictionary<string, Type> validTypes = GetSensorValidTypes();

            const char delimiterSensorInformation = '§';
            string[] sensorInformation = unparsedSensorInformation.Split(delimiterSensorInformation);
            Guid sensorGuid = new Guid(sensorInformation[0]);
            string type = sensorInformation[1];

            Type sensorType;
            if (!validTypes.TryGetValue(type, out sensorType))
                return null;
            try
            {
                return Activator.CreateInstance(sensorType, sensorGuid) as BaseSensor;
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError($"Error occurred when loading sensor payload: {e}");
                return null;
            }
        }

        /// <summary>
        /// Expects X§Y§data as written by SensorGeometryPairToSerializeString. The EMatrix
        /// constructor receives Y first, then X, and the number of entries is taken from the data,
        /// not checked against X times Y here.
        /// </summary>
        private static InstrumentGeometry CreateGeometry(string unparsedGeometryInfomration)
        {
            const char delimiterSensorInformation = '§';
            string[] geometryInformation = unparsedGeometryInfomration.Split(delimiterSensorInformation);

            // NumberStyles.Integer allows a sign and surrounding whitespace but no separators or
            // decimals.
            int xDimension = int.Parse(geometryInformation[0], NumberStyles.Integer, CultureInfo.InvariantCulture);
            int yDimension = int.Parse(geometryInformation[1], NumberStyles.Integer, CultureInfo.InvariantCulture);

            const char delimiterMatrixData = ',';
            string[] matrixDataStringEntries = geometryInformation[2].Split(delimiterMatrixData);
            double[] matrixData = new double[matrixDataStringEntries.Length];
            for (int i = 0; i < matrixData.Length; i++)
            {
                // The exponent is allowed, so a value the writer emitted in exponent form (for
                // example 1E-05) parses here.
                matrixData[i] = double.Parse(matrixDataStringEntries[i], NumberStyles.Number | NumberStyles.AllowExponent,
                    CultureInfo.InvariantCulture);
            }

            return new InstrumentGeometry(new TF(new EMatrix(yDimension, xDimension, matrixData)));
        }

        /// <summary>
        /// Gathers every concrete type assignable to BaseSensor in the loaded assemblies, keyed by
        /// simple Name without namespace; two such types sharing a name make Add throw
        /// ArgumentException.
        /// </summary>
        private static Dictionary<string, Type> GetSensorValidTypes()
        {
            Type baseSensorType = typeof(BaseSensor);
            Type[] types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypesSafe())
                .Where(p => baseSensorType.IsAssignableFrom(p) && !p.IsAbstract)
                .ToArray();

            Dictionary <string, Type> retDictionary = new Dictionary<string, Type>();
            foreach (Type type in types)
            {
                retDictionary.Add(type.Name, type);
            }
            return retDictionary;
        }

        /// <summary>
        /// Joins the entries of GetData in its order with commas and no trailing comma, in
        /// invariant culture so the decimal mark is always a point; 1, 0.5 and 0.00001 become
        /// 1,0.5,1E-05, which CreateGeometry parses back.
        /// </summary>
        private static string GetMatrixSerializeData(TF matrix)
        {
            string serializedString = string.Empty;
            double[] matrixData = ((EMatrix)matrix).GetData();
            for (int i = 0; i < matrixData.Length; i++)
            {
                string matrixDataString = matrixData[i].ToString(CultureInfo.InvariantCulture);
                serializedString += matrixDataString;
                if (i < matrixData.Length - 1)
                    serializedString += ',';
            }
            return serializedString;
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            throw new NotSupportedException();
        }

        public string GetTypeName()
        {
            throw new NotSupportedException();
        }


        #endregion
    }
}
