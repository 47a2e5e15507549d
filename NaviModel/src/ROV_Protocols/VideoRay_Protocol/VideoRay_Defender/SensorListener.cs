/*
 * Receives comma-separated text sentences over UDP and turns them into ROVStatus values and sensor
 * payload readings. Initialize binds one UdpClient on each of two local ports and starts one
 * polling task per client. Each datagram is decoded as ASCII, cut at '*', split on commas, and
 * dispatched on its first field: PSONCMS carries quaternion, acceleration, gyro, magnetometer and
 * temperature data, PRDID carries pitch, roll and heading, and PVRPT carries pressure and water
 * temperature. SetPayloadIdentification should run before data arrives, because the payload
 * handlers return without effect while sensorPayload is null. CleanUp cancels the tasks and closes
 * both sockets.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Defender_Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using NaviModel.ROV_Protocols.ROV_Information;
using Math = System.Math;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender
{
    class SensorListener :
        ISensorListener
    {
        #region Constants
        private const string PSONCMSHeader = "$PSONCMS";
        private const string PRDIDHeader = "$PRDID";
        private const string PVRPTHeader = "$PVRPT";

        /// <summary>
        /// Weight of the previous depth in the low-pass filter of HandlePVRPTData. Each new sample
        /// contributes 1 - Alpha = 0.05.
        /// </summary>
        private const double Alpha = 0.95;

        private const int PressureSensorUdpPort = 8445;
        private const int AHRSUdpPort = 8444;
        #endregion /Constants

        #region Fields
        /// <summary>
        /// Status object that both receiver tasks write into.
        /// </summary>
        private readonly ROVStatus status;

        private CancellationToken cancelToken;
        private Guid accelerometerGUID;
        private Guid magnetometerGUID;
        private Guid gyroscopeGUID;
        /// <summary>
        /// These ids are resolved in SetPayloadIdentification. payloadGUID tags every SensorData
        /// produced here, and the others choose which sensor in the payload receives it.
        /// </summary>
        private Guid payloadGUID;
        private Guid IMUGUID;
        #endregion /Fields

        #region Private Resources
        private CancellationTokenSource cancelSource;
        #endregion /Private Resources

        #region Payload
        SensorPayload sensorPayload;
        #endregion /Payload

        #region Listeners
        private UdpClient pressureListener;
        private UdpClient ahrsListener;
        #endregion /Listeners

        #region Constructors
        public SensorListener(ROVStatus status)
        {
            this.status = status;
        }
        #endregion /Constructors

        #region Initializatio methods
        private void InitializeListener()
        {
            IPEndPoint remoteFacingEndPoint_Pressure = new IPEndPoint(IPAddress.Any, PressureSensorUdpPort);
            IPEndPoint remoteFacingEndPoint_AHRS = new IPEndPoint(IPAddress.Any, AHRSUdpPort);

            pressureListener = new UdpClient(remoteFacingEndPoint_Pressure);
            ahrsListener = new UdpClient(remoteFacingEndPoint_AHRS);
        }

        private void StartReceiverTasks()
        {
            InitializeCancellationResources();

            // Both tasks share one token, so a single Cancel in CleanUp stops both loops.
            Task.Run(() => { HandleIncoming(pressureListener); }, cancelToken);
            Task.Run(() => { HandleIncoming(ahrsListener); }, cancelToken);
        }

        private void InitializeCancellationResources()
        {
            cancelSource = new CancellationTokenSource();
            cancelToken = cancelSource.Token;
        }
        #endregion /Initializatio methods

        #region Data handle methods
        private void HandleIncoming(UdpClient client)
        {
            // Receive overwrites this endpoint with the actual sender of each datagram, so the
            // initial address is only a starting value.
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Parse("192.168.1.65"), 0);
            while (!cancelToken.IsCancellationRequested)
            {
                // Any exception is swallowed and the loop continues until cancellation. This
                // covers a closed socket during CleanUp and a short PRDID or PVRPT sentence.
                try
                {
                    // Polls Available instead of blocking in Receive so the loop can notice
                    // cancellation. With no data waiting, it sleeps 10 ms per pass.
                    if (client.Available > 0)
                    {
                        byte[] buffer = client.Receive(ref remoteEndPoint);

                        if (!buffer.Any()) { continue; }

                        HandleData(buffer, remoteEndPoint);
                    }
                    Thread.Sleep(10);
                }
                catch (Exception) { }
            }
        }

        private void HandleData(byte[] buffer, IPEndPoint remoteEndPoint)
        {
            string messageString = System.Text.Encoding.ASCII.GetString(buffer);
            // Everything from the first '*' on is dropped before splitting. For example,
            // $PVRPT,1013.2,12.5*5C yields the fields $PVRPT, 1013.2 and 12.5.
            string[] data = messageString.Split(new char[] { '*' })[0].Split(new char[] { ',' });

            string header = data[0];
            
            // Unknown headers are ignored, and matching is exact and case-sensitive.
            switch (header)
            {
                case PSONCMSHeader:
                    HandlePSONCMSData(data, remoteEndPoint);
                    break;
                case PRDIDHeader:
                    HandlePRDIDData(data, remoteEndPoint);
                    break;

                case PVRPTHeader:
                    HandlePVRPTData(data, remoteEndPoint);
                    break;
                default: break;
            }
        }

        #region PSONCMS
        /// <summary>
        /// Checks AHRS length -> removes bad packages
        /// Checks length of float -> removes wrongly formatted packages
        /// </summary>
        private void HandlePSONCMSData(string[] data, IPEndPoint remoteEndPoint)
        {
            try
            {
                // Rejected sentences never reach status or the payload.
                if (IsAHRSDataFaulty(data)) { return; }

                // Field layout after the header: 1-4 quaternion, 5-7 acceleration, 8-10 gyro
                // rates, 11-13 magnetic field, 14 temperature.
                HandleAttitude(data[1], data[2], data[3], data[4]);
                HandleAcceleration(data[5], data[6], data[7]);
                HandleGyro(data[8], data[9], data[10]);
                HandleMagnetometer(data[11], data[12], data[13]);
                HandleTemperature(data[14]);
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine($"[SensorListener-HandlePSONCMSData] Exception encountered: {ex}");
            }
        }

        private bool IsAHRSDataFaulty(string[] data)
        {
            int i = 0;
            try
            {
                // The 15 fields are the header plus 14 values.
                if (data.Length != 15) { return true; }

                // Fields 1 to 13 must each have exactly four digits after the first '.', while the
                // header and the final temperature field are not checked. 0.1234 passes and 0.123
                // fails; a field with no '.' throws IndexOutOfRangeException, which is caught and
                // also counts as faulty.
                for (i = 0; i < data.Length; i++)
                {
                    if (i == 0 || i == (data.Length - 1)) { continue; }
                    if (data[i].Split(new char[] { '.' })[1].Length != 4)
                    {
                        return true;
                    }
                }
            }
            catch (IndexOutOfRangeException e)
            {
                ECrashLog.writeLogLine($"[SensorListener-IsAHRSDataFaulty] Exception encountered: {e}\nI: {i}  Data length: {data.Length}  Data split length: {data[i].Split(new char[] { '.' }).Length}");
                return true;
            }
            return false;
        }

        private void HandleAttitude(string q0, string q1, string q2, string q3)
        {
            if (sensorPayload == null) { return; }

            // The raw components are stored in status first, and GetIMUQuaternion reads them back
            // from there for the conversion.
            status.Quaternion0 = Utility.Convert.String2Double(q0);
            status.Quaternion1 = Utility.Convert.String2Double(q1);
            status.Quaternion2 = Utility.Convert.String2Double(q2);
            status.Quaternion3 = Utility.Convert.String2Double(q3);

            // Goes from the raw quaternion to a normalized rotation matrix, then to roll, pitch
            // and yaw in radians, which are stored unchanged in status.
            EMatrix fromIMU = EulerAnglesFromRotation(Quaternion2Rotation(GetIMUQuaternion()));

            status.RollRadians = fromIMU[0, 0];
            status.PitchRadians = fromIMU[1, 0];
            status.HeadingRadians = fromIMU[2, 0];

            // The degree version negates yaw, so its heading sign is the opposite of the radian
            // value in status.
            EMatrix fromIMU_Deg = new EMatrix(3, 1) { (fromIMU[0, 0] * 180 / Math.PI), (fromIMU[1, 0] * 180 / Math.PI), (-fromIMU[2, 0] * 180 / Math.PI) };

            double currentYaw = fromIMU_Deg[2, 0];
            // Wraps yaw into 0..360, so -90 becomes 270.
            if (currentYaw < 0.0) { currentYaw += 360.0; }

            // The published vector is ordered yaw, negated pitch, roll, which differs from the
            // roll, pitch, yaw order of the Euler matrix.
            SensorData attitude = new SensorData(new EMatrix(3, 1) { currentYaw, -fromIMU_Deg[1, 0], fromIMU_Deg[0, 0] }, (int)DateTime.UtcNow.Ticks, payloadGUID);
            sensorPayload.SetAttitudeOnGUID(IMUGUID, attitude);
        }

        private EMatrix GetIMUQuaternion()
        {
            return new EMatrix(4, 1) { status.Quaternion0, status.Quaternion1, status.Quaternion2, status.Quaternion3 };
        }

        private EMatrix Quaternion2Rotation(EMatrix quaternion)
        {
            double q1 = quaternion[0, 0];
            double q2 = quaternion[1, 0];
            double q3 = quaternion[2, 0];
            double q4 = quaternion[3, 0];

            // A quaternion of zero length makes this divisor zero.
            EMatrix Q = quaternion / (Math.Sqrt(q1 * q1 + q2 * q2 + q3 * q3 + q4 * q4)); //Normalize quaternion

            double q1_m = Q[0, 0];
            double q2_m = Q[1, 0];
            double q3_m = Q[2, 0];
            double q4_m = Q[3, 0];

            // The terms follow the rotation matrix of a unit quaternion with q1 as its scalar
            // part. For (1,0,0,0) they give the identity matrix.
            return new EMatrix(3, 3)
            {
                q1_m * q1_m + q2_m * q2_m - q3_m * q3_m - q4_m * q4_m, 2.0 * (q2_m * q3_m - q1_m * q4_m), 2.0 * (q2_m * q4_m + q1_m * q3_m),
                2 * (q2_m * q3_m + q1_m * q4_m), q1_m * q1_m - q2_m * q2_m + q3_m * q3_m - q4_m * q4_m, 2.0 * (q3_m * q4_m - q1_m * q2_m),
                2.0 * (q2_m * q4_m - q1_m * q3_m), 2.0 * (q3_m * q4_m + q1_m * q2_m), q1_m * q1_m - q2_m * q2_m - q3_m * q3_m + q4_m * q4_m
            };
        }

        private EMatrix EulerAnglesFromRotation(EMatrix rotation)
        {
            // The second atan2 argument is a square root and never negative, so pitch always stays
            // within -90..90 degrees.
            double pitch = Math.Atan2(-rotation[2, 0], Math.Sqrt(rotation[0, 0] * rotation[0, 0] + rotation[1, 0] * rotation[1, 0]));
            // Dividing both atan2 arguments by the same positive cos(pitch) leaves the angle
            // unchanged. At a pitch of exactly ±90 degrees cos(pitch) is zero or close to it, and
            // these formulas no longer determine roll and yaw.
            double roll = Math.Atan2(rotation[2, 1] / Math.Cos(pitch), rotation[2, 2] / Math.Cos(pitch));
            double yaw = Math.Atan2(rotation[1, 0] / Math.Cos(pitch), rotation[0, 0] / Math.Cos(pitch));
            return new EMatrix(3, 1) { roll, pitch, yaw };
        }

        private void HandleAcceleration(string rawAccX, string rawAccY, string rawAccZ)
        {
            if (sensorPayload == null) { return; }

            double AccX = Utility.Convert.String2Double(rawAccX);
            double AccY = Utility.Convert.String2Double(rawAccY);
            double AccZ = Utility.Convert.String2Double(rawAccZ);

            // Acceleration and magnetic field are passed through in the sensor's own axes; only
            // the gyro and attitude values get sign changes.
            SensorData acceleration = new SensorData(new EMatrix(3, 1) { AccX, AccY, AccZ }, (int)DateTime.UtcNow.Ticks, payloadGUID);
            sensorPayload.SetAccelerationOnGUID(accelerometerGUID, acceleration);
        }

        private void HandleGyro(string rollSpeed, string pitchSpeed, string yawSpeed)
        {
            if (sensorPayload == null) { return; }

            status.RollSpeed = Utility.Convert.String2Double(rollSpeed);
            // Pitch and yaw rates are negated while roll is kept, matching the negated pitch and
            // heading in HandleAttitude's published attitude.
            status.PitchSpeed = -Utility.Convert.String2Double(pitchSpeed);
            status.YawSpeed = -Utility.Convert.String2Double(yawSpeed);

            SensorData angularVelocity = new SensorData(new EMatrix(3, 1) { status.RollSpeed, status.PitchSpeed, status.YawSpeed }, (int)DateTime.UtcNow.Ticks, payloadGUID);
            sensorPayload.SetAngularVelocitiesOnGUID(gyroscopeGUID, angularVelocity);
        }

        private void HandleMagnetometer(string rawMagX, string rawMagY, string rawMagZ)
        {
            if (sensorPayload == null) { return; }

            double MagX = Utility.Convert.String2Double(rawMagX);
            double MagY = Utility.Convert.String2Double(rawMagY);
            double MagZ = Utility.Convert.String2Double(rawMagZ);

            SensorData magneticField = new SensorData(new EMatrix(3, 1) { MagX, MagY, MagZ }, (int)DateTime.UtcNow.Ticks, payloadGUID);
            sensorPayload.SetMagneticFieldOnGUID(magnetometerGUID, magneticField);
        }

        private void HandleTemperature(string temperature)
        {
            // Runs even when no payload is set, unlike the other PSONCMS handlers.
            status.InternalTemperature = Utility.Convert.String2Double(temperature);
        }
        #endregion /PSONCMS

        #region PRDID
        private void HandlePRDIDData(string[] data, IPEndPoint remoteEndPoint)
        {
            // No length check is made here. A sentence with fewer than four fields throws, and
            // HandleIncoming swallows the exception.
            status.ROVPitch = Utility.Convert.String2Double(data[1]);
            status.ROVRoll = Utility.Convert.String2Double(data[2]);
            status.ROVHeading = Utility.Convert.String2Double(data[3]);
        }
        #endregion /PRDID

        #region PVRPT
        private void HandlePVRPTData(string[] data, IPEndPoint remoteEndPoint)
        {
            double pressure = Utility.Convert.String2Double(data[1]);
            // A NaN bias counts as no bias.
            double bias = double.IsNaN(ROVStatus._PressureDepthBias) ? 0.0 : ROVStatus._PressureDepthBias;

            status.Pressure_MilliBar2 = pressure;
            // Exponential smoothing: when the stored depth is NaN the sample seeds it, and
            // otherwise each sample blends in at 5%. A previous depth of 10.0 and a new sample
            // depth of 12.0 give 10.0*0.95 + 12.0*0.05 = 10.1.
            if (!double.IsNaN(status.PressureDepth))
            {
                status.PressureDepth = status.PressureDepth * Alpha + (1.0 - Alpha) * Utility.Convert.SimplePressure2Depth(pressure - bias);
            }
            else
            {
                status.PressureDepth = Utility.Convert.SimplePressure2Depth(pressure - bias);
            }
            // Field 2 is water temperature and field 1 is pressure.
            status.WaterTemperature = Utility.Convert.String2Double(data[2]);
        }
        #endregion /PVRPT
        #endregion /Data handle methods

        #region Destructor
        public void CleanUp()
        {
            ECrashLog.writeLogLine($"[SensorListener-CleanUp] Disposing sensor listener.");
            try
            {
                // Cancelling first lets both loops exit at their next check. Closing the clients
                // afterwards makes any call still in progress throw, and HandleIncoming swallows
                // that.
                cancelSource?.Cancel();
                cancelSource?.Dispose();

                ahrsListener?.Close();
                pressureListener?.Close();
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine($"[SensorListener-CleanUp] Error encountered while disposing sensor listener: {e}");
            }
        }
        #endregion /Destructor

        #region ISensorListener
        /// <summary>
        /// Must be called before data arrives for payload updates to happen. The payload and ids
        /// are stored even when false is returned, which happens if any of the four looked-up ids
        /// equals Guid.Empty; a null payload throws at the Guid access.
        /// </summary>
        public bool SetPayloadIdentification(SensorPayload sensorPayload)
        {
            this.sensorPayload = sensorPayload;

            payloadGUID = sensorPayload.Guid;
            IMUGUID = sensorPayload.GetNthSensorGUIDOfType<DefenderIMU>(0);
            accelerometerGUID = sensorPayload.GetNthSensorGUIDOfType<Accelerometer>(0);
            gyroscopeGUID = sensorPayload.GetNthSensorGUIDOfType<Gyroscope>(0);
            magnetometerGUID = sensorPayload.GetNthSensorGUIDOfType<Magnetometer>(0);

            if (IMUGUID == Guid.Empty || accelerometerGUID == Guid.Empty || gyroscopeGUID == Guid.Empty || magnetometerGUID == Guid.Empty) { return false; }

            return true;
        }

        public void Initialize()
        {
            // Binding throws a SocketException if either port is already in use, for example when
            // Initialize is called twice without CleanUp.
            InitializeListener();
            StartReceiverTasks();
        }
        #endregion /ISensorListener
    }
}
