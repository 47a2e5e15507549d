/*
 * Receives ASCII comma-separated sentences over UDP from a depth sensor and an AHRS, parses them
 * by header, and writes the values into a shared ROVStatus and into a SensorPayload. Both
 * listeners feed one handler, so a sentence is routed by its header and not by the port it arrived
 * on. AHRS sentences write attitude, acceleration, angular rates and magnetic field to the payload
 * under GUIDs that SetPayloadIdentification stores. SetPayloadIdentification therefore needs to
 * run before those sentences arrive. CleanUp detaches and releases both listeners.
 */
using System;
using System.Text;
using EMath = Alvetro.Common.MGeometry.EMatrix;
using NaviModel.ROV_Protocols.Communication_Protocols;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Defender_Sensors;
using Alvetro.Common.ESerializer;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender
{
    class TuningParementers
    {
        public TuningParementers()
        {  

        }
    }

    class SensorListenerOld : ISensorListener, ESerializable
    {
        /// <summary>
        /// Shared status object that every parser writes its decoded values into.
        /// </summary>
        private readonly ROVStatus status;

        private UDPCommunication depthListener;
        private UDPCommunication ahrsListener;

        private SensorPayload payload;
        private Guid payloadGUID;
        private Guid IMUGUID;
        private Guid accelerometerGUID;
        private Guid gyroscopeGUID;
        private Guid magnetometerGUID;
        /// <summary>
        /// Becomes true only once SetPayloadIdentification finds all four sensors, and it is never
        /// reset to false afterwards.
        /// </summary>
        private bool isSensorIdentificationSet;

        private const string PSONCMS_HEADER = "$PSONCMS";
        private const string PRDID_HEADER = "$PRDID";
        private const string PVRPT_HEADER = "$PVRPT";

        /// <summary>
        /// Smoothing weight for depth: new = 0.95·old + 0.05·sample, so with an old depth of 10 and
        /// a sample of 12 the stored depth becomes 10.1.
        /// </summary>
        private const double ALPHA = 0.95;

        private const int DEPTH_SENSOR_PORT_UDP = 8445;
        private const int AHRS_SENSOR_PORT_UDP = 8444;

        /// <summary>
        /// Binds the depth listener to port 8445 and the AHRS listener to port 8444, and attaches
        /// the same handler to both.
        /// </summary>
        public SensorListenerOld(ROVStatus status)
        {
            this.status = status;
            depthListener = new UDPCommunication(DEPTH_SENSOR_PORT_UDP, "Depth sensor");
            ahrsListener = new UDPCommunication(AHRS_SENSOR_PORT_UDP, "AHRS sensor");
            depthListener.OnPortDataReceived += Sensor_OnPortDataReceived;
            ahrsListener.OnPortDataReceived += Sensor_OnPortDataReceived;
            
        }

        /// <summary>
        /// Builds listeners through Initialize, which uses UDPCommunication's parameterless
        /// constructor; status is not assigned on this path.
        /// </summary>
        public SensorListenerOld()
        {
            Initialize();
        }

        public bool IsSensorIdentificationSet => isSensorIdentificationSet;
        
        /// <summary>
        /// Looks up the first sensor of each type in the payload. The payload and any GUIDs found
        /// are stored even when this returns false because one lookup came back empty.
        /// </summary>
        public bool SetPayloadIdentification(SensorPayload sensorPayload)
        {
            payload = sensorPayload;
            payloadGUID = payload.Guid;
            IMUGUID = payload.GetNthSensorGUIDOfType<DefenderIMU>(0);
            accelerometerGUID = payload.GetNthSensorGUIDOfType<Accelerometer>(0);
            gyroscopeGUID = payload.GetNthSensorGUIDOfType<Gyroscope>(0);
            magnetometerGUID = payload.GetNthSensorGUIDOfType<Magnetometer>(0);

            if (IMUGUID == Guid.Empty || accelerometerGUID == Guid.Empty || gyroscopeGUID == Guid.Empty || magnetometerGUID == Guid.Empty)
            {
                return false;
            }

            isSensorIdentificationSet = true;
            return true;
        }

        public void Initialize()
        {
            depthListener = new UDPCommunication();
            ahrsListener = new UDPCommunication();
            depthListener.OnPortDataReceived += Sensor_OnPortDataReceived;
            ahrsListener.OnPortDataReceived += Sensor_OnPortDataReceived;
        }

        private void Sensor_OnPortDataReceived(long time, byte[] data)
        {
            // Cutting at '*' drops the checksum, and splitting on ',' yields the fields with the
            // '$'-prefixed header first. For example "$PRDID,1.0,2.0,3.0*hh" becomes
            // ["$PRDID","1.0","2.0","3.0"]. Sentences with any other header are ignored.
            string[] sData = Encoding.ASCII.GetString(data).Split('*')[0].Split(',');

            switch (sData[0])
            {
                case PSONCMS_HEADER:
                    ParsePSONCMSData(sData);
                    break;
                case PRDID_HEADER:
                    ParsePRDIDData(sData);
                    break;
                case PVRPT_HEADER:
                    ParsePVRPTData(sData);
                    break;
            }
        }

        /// <summary>
        /// Field layout: 1–4 quaternion, 5–7 acceleration, 8–10 roll/pitch/yaw rates with pitch and
        /// yaw sign-flipped, 11–13 magnetic field, 14 internal temperature. Any exception drops the
        /// rest of the sentence, but values written before the failure stay in place.
        /// </summary>
        private void ParsePSONCMSData(string[] data)
        {
            try
            {
                if (IsAHRSDataFaulty(data))
                {
                    return;
                }

                status.Quaternion0 = Utility.Convert.String2Double(data[1]);
                status.Quaternion1 = Utility.Convert.String2Double(data[2]);
                status.Quaternion2 = Utility.Convert.String2Double(data[3]);
                status.Quaternion3 = Utility.Convert.String2Double(data[4]);

                // Reads the quaternion just stored on status, so it must follow the four
                // assignments above.
                SetAttitude();

                double x = Utility.Convert.String2Double(data[5]);
                double y = Utility.Convert.String2Double(data[6]);
                double z = Utility.Convert.String2Double(data[7]);
                SensorData acceleration = new SensorData(new EMath(3, 1) { x, y, z }, (int)DateTime.UtcNow.Ticks, payloadGUID );
                payload.SetAccelerationOnGUID(accelerometerGUID, acceleration);

                status.RollSpeed = Utility.Convert.String2Double(data[8]);
                status.PitchSpeed = -Utility.Convert.String2Double(data[9]);
                status.YawSpeed = -Utility.Convert.String2Double(data[10]);

                SensorData angularVelocities = new SensorData(new EMath(3, 1) { status.RollSpeed, status.PitchSpeed, status.YawSpeed }, (int)DateTime.UtcNow.Ticks, payloadGUID);
                payload.SetAngularVelocitiesOnGUID(gyroscopeGUID, angularVelocities);

                double x2 = Utility.Convert.String2Double(data[11]);
                double y2 = Utility.Convert.String2Double(data[12]);
                double z2 = Utility.Convert.String2Double(data[13]);
                SensorData magneticField = new SensorData(new EMath(3, 1) { x2, y2, z2 }, (int)DateTime.UtcNow.Ticks, payloadGUID);
                payload.SetMagneticFieldOnGUID(magnetometerGUID, magneticField);

                status.InternalTemperature = Utility.Convert.String2Double(data[14]);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accepts only exactly 15 fields where every field between the header and the last one has
        /// exactly four digits after a '.'. For example "0.1234" passes and "0.12" fails. A field
        /// with no '.' makes index [1] throw, which the caller's catch absorbs. The temperature
        /// field is not checked.
        /// </summary>
        private bool IsAHRSDataFaulty(string[] data)
        {
            if (data.Length != 15)
            {
                return true;
            }

            for (int i = 0; i < data.Length; i++)
            {
                if (i != 0 && i != data.Length - 1 && data[i].Split('.')[1].Length != 4)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts the quaternion to a rotation matrix and then to roll, pitch and yaw radians
        /// stored on status. It then builds degrees with yaw negated and heading wrapped into [0,
        /// 360). The payload vector is ordered heading, negated pitch, roll. For example, a yaw of
        /// 0.5 rad gives −28.65°, which wraps to 331.35°.
        /// </summary>
        private void SetAttitude()
        {
            EMath euler = EulerAnglesFromRotation(Quaternion2Rotation(GetIMUQuaternion()));
            status.RollRadians = euler[0, 0];
            status.PitchRadians = euler[1, 0];
            status.HeadingRadians = euler[2, 0];
            EMath euler2 = new EMath(3, 1) { euler[0, 0] * 180 / Math.PI, euler[1, 0] * 180 / Math.PI, -euler[2, 0] * 180 / Math.PI };
            double heading = euler2[2, 0];
            if (heading < 0)
            {
                heading += 360;
            }
            SensorData attitude = new SensorData(new EMath(3, 1) { heading, -euler2[1, 0], euler2[0, 0] }, (int)DateTime.UtcNow.Ticks, payloadGUID);
            payload.SetAttitudeOnGUID(IMUGUID, attitude);
        }

        private EMath GetIMUQuaternion()
        {
            EMath q = new EMath(4, 1) { status.Quaternion0, status.Quaternion1, status.Quaternion2, status.Quaternion3 };
            return q;
        }

        /// <summary>
        /// Normalizing first means a quaternion of any nonzero length yields a proper rotation
        /// matrix; q0 is taken as the scalar part.
        /// </summary>
        private EMath Quaternion2Rotation(EMath quaternion)
        {
            double q0 = quaternion[0, 0];
            double q1 = quaternion[1, 0];
            double q2 = quaternion[2, 0];
            double q3 = quaternion[3, 0];

            //Normalize quaternion
            EMath normalizedQuaternion = quaternion / Math.Sqrt(q0 * q0 + q1 * q1 + q2 * q2 + q3 * q3);
            q0 = normalizedQuaternion[0, 0];
            q1 = normalizedQuaternion[1, 0];
            q2 = normalizedQuaternion[2, 0];
            q3 = normalizedQuaternion[3, 0];

            return new EMath(3, 3)
            {
                {q0*q0+q1*q1-q2*q2-q3*q3, 2*(q1*q2-q0*q3), 2*(q1*q3+q0*q2)},
                {2*(q1*q2+q0*q3), q0*q0-q1*q1+q2*q2-q3*q3, 2*(q2*q3-q0*q1)},
                {2*(q1*q3-q0*q2), 2*(q2*q3+q0*q1), q0*q0-q1*q1-q2*q2+q3*q3},
            };
        }

        /// <summary>
        /// Extracts angles in Z-Y-X order. Pitch comes from −R[2,0] against a non-negative root, so
        /// it lies in [−π/2, π/2] and cos(pitch) is never negative, which keeps the atan2 quadrants
        /// for roll and yaw. For example, the quaternion (1,0,0,0) gives the identity matrix and
        /// all three angles are 0.
        /// </summary>
        private EMath EulerAnglesFromRotation(EMath rotation)
        {
            double pitch = Math.Atan2(-rotation[2, 0], Math.Sqrt(rotation[0, 0] * rotation[0, 0] + rotation[1, 0] * rotation[1, 0]));
            double roll = Math.Atan2(rotation[2, 1] / Math.Cos(pitch), rotation[2, 2] / Math.Cos(pitch));
            double yaw = Math.Atan2(rotation[1, 0] / Math.Cos(pitch), rotation[0, 0] / Math.Cos(pitch));

            return new EMath(3, 1) { roll, pitch, yaw };
        }

        /// <summary>
        /// Fields 1–3 are read as pitch, roll and heading, in that order.
        /// </summary>
        private void ParsePRDIDData(string[] data)
        {
            try
            {
                status.ROVPitch = Utility.Convert.String2Double(data[1]);
                status.ROVRoll = Utility.Convert.String2Double(data[2]);
                status.ROVHeading = Utility.Convert.String2Double(data[3]);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Field 1 is absolute pressure and field 2 is water temperature. A NaN bias counts as
        /// zero. The first reading seeds the depth while PressureDepth is NaN, and later readings
        /// are blended in with ALPHA. If field 2 fails to parse, pressure and depth have already
        /// been updated.
        /// </summary>
        private void ParsePVRPTData(string[] data)
        {
            try
            {
                double absPressure = Utility.Convert.String2Double(data[1]);
                
                double pressureBias = ROVStatus._PressureDepthBias;
                
                if (double.IsNaN(pressureBias))
                {
                    pressureBias = 0;
                }

                status.Pressure_MilliBar2 = absPressure;

                if (!double.IsNaN(status.PressureDepth))
                {
                    status.PressureDepth = status.PressureDepth * ALPHA + (1 - ALPHA) * Utility.Convert.SimplePressure2Depth(absPressure - pressureBias);
                }
                else
                {
                    status.PressureDepth = Utility.Convert.SimplePressure2Depth(absPressure - pressureBias);
                }

                    
                status.WaterTemperature = Utility.Convert.String2Double(data[2]);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaches the handler before releasing the listener so no further callbacks arrive. The
        /// null check makes repeated calls do nothing.
        /// </summary>
        private void CleanUpDepthListener()
        {
            if (depthListener == null)
            {
                return;
            }

            depthListener.OnPortDataReceived -= Sensor_OnPortDataReceived;
            depthListener.CleanUp();
            depthListener = null;
        }

        private void CleanUpAHRSListener()
        {
            if (ahrsListener == null)
            {
                return;
            }

            ahrsListener.OnPortDataReceived -= Sensor_OnPortDataReceived;
            ahrsListener.CleanUp();
            ahrsListener = null;
        }


        public void CleanUp()
        {
            CleanUpDepthListener();
            CleanUpAHRSListener();
        }

        /// <summary>
        /// Writes the depth listener's state first and then the AHRS listener's.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            depthListener.Serialize(ser);
            ahrsListener.Serialize(ser);
        }

        /// <summary>
        /// Has an empty body, so nothing is read or written for lists.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "SensorListener";
        }
    }
}
