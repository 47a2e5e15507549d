/*
 * Turns MAVLink messages from a transport into ROV state, sensor readings, stored parameters,
 * queued named floats and alerts. The constructor subscribes to the transport's message event and
 * resolves Navigator-layout sensor GUIDs; SetBlueROVPixhawkPayloadIdentification can switch to the
 * Pixhawk layout later. The single handler switches on message id and writes into the shared
 * ROVStatus and SensorPayload, forwarding IMU readings only once sensor identification has
 * succeeded. WaitForHeartbeat and WaitForCamStabTilt arm a wait target that the handler, on the
 * transport's thread, marks as received while the caller polls. Dispose, also called from the
 * finalizer, detaches the handler.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;
using Alvetro.Common.AlertCenter;
using static Alvetro.Common.AlertCenter.AlertAbout;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors;
using NaviModel.ROV_Protocols.ROV_Information;

namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL.MAVLink_Components
{
    internal class MavLinkReceiver : IDisposable
    {
        #region Constants
        /// <summary>
        /// Seconds a wait polls before returning false.
        /// </summary>
        private const int DefaultTimeOut_s = 3;
        /// <summary>
        /// Pause between polls; with both defaults the received flag is checked roughly 3000 / 25 =
        /// 120 times before giving up.
        /// </summary>
        private const int Default_WaitSleep_ms = 25;
        #endregion

        #region Enums
        /// <summary>
        /// Tells the message handler which arrival should release a blocked waiter; with
        /// NotWaiting, HEARTBEAT does nothing and PARAM_VALUE is only stored.
        /// </summary>
        private enum WaitMessage
        {
            NotWaiting = 0,
            ParamValue = 1,
            Heartbeat = 2

        }

        #endregion

        #region Private Fields
        private readonly MavLinkTransport transport;
        private readonly SensorPayload payload;
        private readonly ROVStatus status;
        /// <summary>
        /// Selects how SCALED_IMU2 is routed: true feeds only its magnetometer to the second
        /// magnetometer, false feeds its acceleration and rate to the second accelerometer and
        /// gyroscope. Starts true to match the Navigator lookup done in the constructor.
        /// </summary>
        private bool isNavigator = true;
        /// <summary>
        /// payloadGUID is stamped on every SensorData built here; the other GUIDs are the target
        /// sensors looked up in the payload, and the lookup methods treat Guid.Empty as a sensor
        /// that was not found.
        /// </summary>
        private Guid payloadGUID;
        private Guid IMUGUID;
        private Guid accelerometer1GUID;
        private Guid accelerometer2GUID;
        private Guid gyroscope1GUID;
        private Guid gyroscope2GUID;
        private Guid magnetometer1GUID;
        private Guid magnetometer2GUID;
        /// <summary>
        /// Written by the handler on the transport's thread and read by the polling loop of the
        /// waiting thread.
        /// </summary>
        private bool waitMessageReceived;
        private WaitMessage waitMessage;
        /// <summary>
        /// Compared with the NUL-trimmed param_id of each PARAM_VALUE while waiting for ParamValue.
        /// </summary>
        private string waitParameterName = "";
        #endregion


        #region Constructors and Destructors
        /// <summary>
        /// Subscribes before the GUID lookup, so an early IMU message reaches the handler but is
        /// not forwarded while isSensorIdentificationSet is still false.
        /// </summary>
        public MavLinkReceiver(MavLinkTransport transport, ROVStatus status, SensorPayload sensorPayload)
        {
            this.transport = transport;
            this.status = status;
            payload = sensorPayload;
            SubscribeDataReceived();
            GetNavigatorGUIDs();
        }

        ~MavLinkReceiver()
        {
            Dispose();
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns false when any of the four sensors the Navigator layout needs has an empty GUID.
        /// </summary>
        public bool SetBlueROVNavigatorPayloadIdentification()
        {
            isNavigator = true;
            return GetNavigatorGUIDs();
        }

        public bool SetBlueROVPixhawkPayloadIdentification()
        {
            isNavigator = false;
            return GetPixhawkGUIDs();
        }

        /// <summary>
        /// Set to true once a lookup finds every required sensor; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool isSensorIdentificationSet = false;
        public bool IsSensorIdentificationSet
        {
            get { return isSensorIdentificationSet; }
        }
        /// <summary>
        /// Navigator layout: one IMU, one accelerometer, one gyroscope and two magnetometers, with
        /// magnetometer index 0 fed by RAW_IMU and index 1 fed by SCALED_IMU2. The GUIDs go to the
        /// calibration handler before validation, so it receives them even when some are empty.
        /// </summary>
        private bool GetNavigatorGUIDs()
        {
            payloadGUID = payload.Guid;
            IMUGUID = payload.GetNthSensorGUIDOfType<NavigatorIMU>(0);
            BlueROV.CalibrationParameterHandler.SetIMUBoardGuid(IMUGUID);
            accelerometer1GUID = payload.GetNthSensorGUIDOfType<NavigatorAccelerometer>(0);
            gyroscope1GUID = payload.GetNthSensorGUIDOfType<NavigatorGyroscope>(0);
            //Nav Pixhawk magnetometers
            magnetometer1GUID = payload.GetNthSensorGUIDOfType<NavigatorMagnetometer>(0);
            //Nav electric compass
            magnetometer2GUID = payload.GetNthSensorGUIDOfType<NavigatorMagnetometer>(1);

            BlueROV.CalibrationParameterHandler.SetAccelerometer1Guid(accelerometer1GUID);
            BlueROV.CalibrationParameterHandler.SetGyroscope1Guid(gyroscope1GUID);
            BlueROV.CalibrationParameterHandler.SetMagnetometerGuid(magnetometer1GUID);
            BlueROV.CalibrationParameterHandler.SetElectricCompassGuid(magnetometer2GUID);

            if (accelerometer1GUID == Guid.Empty || gyroscope1GUID == Guid.Empty || magnetometer1GUID == Guid.Empty || magnetometer2GUID == Guid.Empty)
            {
                return false;
            }
            isSensorIdentificationSet = true;

            return true;
        }

        /// <summary>
        /// Pixhawk layout: two accelerometers, two gyroscopes and one magnetometer, with the first
        /// set fed by RAW_IMU and the second by SCALED_IMU2; only the IMU is looked up as a
        /// PixhawkIMU.
        /// </summary>
        private bool GetPixhawkGUIDs()
        {
            payloadGUID = payload.Guid;
            IMUGUID = payload.GetNthSensorGUIDOfType<PixhawkIMU>(0);
            BlueROV.CalibrationParameterHandler.SetIMUBoardGuid(IMUGUID);
            accelerometer1GUID = payload.GetNthSensorGUIDOfType<NavigatorAccelerometer>(0);
            accelerometer2GUID = payload.GetNthSensorGUIDOfType<NavigatorAccelerometer>(1);
            gyroscope1GUID = payload.GetNthSensorGUIDOfType<NavigatorGyroscope>(0);
            gyroscope2GUID = payload.GetNthSensorGUIDOfType<NavigatorGyroscope>(1);
            magnetometer1GUID = payload.GetNthSensorGUIDOfType<NavigatorMagnetometer>(0);

            BlueROV.CalibrationParameterHandler.SetAccelerometer1Guid(accelerometer1GUID);
            BlueROV.CalibrationParameterHandler.SetAccelerometer2Guid(accelerometer2GUID);
            BlueROV.CalibrationParameterHandler.SetGyroscope1Guid(gyroscope1GUID);
            BlueROV.CalibrationParameterHandler.SetGyroscope2Guid(gyroscope2GUID);
            BlueROV.CalibrationParameterHandler.SetMagnetometerGuid(magnetometer1GUID);

            if (accelerometer1GUID == Guid.Empty || accelerometer2GUID == Guid.Empty || gyroscope1GUID == Guid.Empty || gyroscope2GUID == Guid.Empty ||
                magnetometer1GUID == Guid.Empty)
            {
                return false;
            }
            isSensorIdentificationSet = true;

            return true;
        }

        /// <summary>
        /// MAVLink text fields are fixed-size arrays padded with NUL bytes, so the decoded string
        /// carries trailing '\0' characters. Example: "MNT_STAB_TILT" in a 16-byte param_id decodes
        /// to 13 letters plus 3 NULs and is cut back to 13 letters, letting the equality test
        /// against waitParameterName succeed. A name that fills the whole array has no NUL and
        /// comes back unchanged.
        /// </summary>
        private string CleanParameterName(string name)
        {
            var index = name.IndexOf('\0');
            if (index != -1)
            {
                name = name.Substring(0, index);
            }
            return name;
        }


        private void SubscribeDataReceived()
        {
            transport.OnMessageReceived += Transport_OnMessageReceived;

        }

        private void UnsubscribeDataReceived()
        {
            transport.OnMessageReceived -= Transport_OnMessageReceived;
        }

        /// <summary>
        /// The name must be set before WaitForMessage arms the wait, because the handler compares
        /// against it. Nothing here sends a parameter request; it only waits for a matching
        /// PARAM_VALUE.
        /// </summary>
        public bool WaitForCamStabTilt(int timeOut_s = DefaultTimeOut_s, int waitSleep_ms = Default_WaitSleep_ms)
        {
            waitParameterName = "MNT_STAB_TILT";
            return WaitForMessage(WaitMessage.ParamValue, timeOut_s, waitSleep_ms);
        }

        public bool WaitForHeartbeat(int timeOut_s = DefaultTimeOut_s, int waitSleep_ms = Default_WaitSleep_ms)
        {
            return WaitForMessage(WaitMessage.Heartbeat, timeOut_s, waitSleep_ms);
        }

        /// <summary>
        /// Order matters: the target is set and the flag cleared before polling, so an earlier
        /// arrival cannot count. The target is reset to NotWaiting afterwards so later messages
        /// stop setting the flag.
        /// </summary>
        private bool WaitForMessage(WaitMessage waitMessage, int timeOut_s, int waitSleep_ms)
        {
            this.waitMessage = waitMessage;
            waitMessageReceived = false;
            var succesful = BeginWaiting(timeOut_s, waitSleep_ms);
            this.waitMessage = WaitMessage.NotWaiting;
            return succesful;
        }

        /// <summary>
        /// Measures elapsed wall-clock time and returns true at the first check that sees the flag,
        /// so a message arriving just after a check is noticed at most one sleep later.
        /// </summary>
        private bool BeginWaiting(int timeOut_s, int waitSleep_ms)
        {
            var startOfWait = DateTime.Now;
            while ((DateTime.Now - startOfWait).TotalSeconds < timeOut_s)
            {
                if (waitMessageReceived)
                {
                    return true;
                }
                Thread.Sleep(waitSleep_ms);
            }

            return false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// batteryCounter counts SYS_STATUS messages at or below batteryAlarmLevel volts; the two
        /// alerted flags make each state-of-charge alert fire at most once per receiver.
        /// </summary>
        private double batteryCounter = 0;
        private double batteryAlarmLevel = 12;
        private bool alerted50 = false;
        private bool alerted30 = false;
        private void Transport_OnMessageReceived(object sender, MAVLink.MAVLinkMessage message)
        {
            MAVLink.mavlink_sys_status_t sys;
            MAVLink.mavlink_param_value_t param;
            string paramID;
            MAVLink.mavlink_scaled_imu2_t imu2;
            MAVLink.mavlink_raw_imu_t imu;
            EMatrix acceleration;
            MAVLink.mavlink_scaled_pressure_t sPressure;
            MAVLink.mavlink_scaled_pressure2_t sPressure2;
            double pressureOffsetMbars;
            MAVLink.mavlink_rc_channels_t rc;
            MAVLink.mavlink_attitude_t att;
            double yaw_deg, pitch_deg, roll_deg;
            SensorData iMUAttitudeData;
            MAVLink.mavlink_battery_status_t batStatus;
            MAVLink.mavlink_global_position_int_t globalPosition;
            EVector2D lonLat, ENPosition;
            MAVLink.mavlink_rangefinder_t rangeFinder;
            MAVLink.mavlink_statustext_t debugText;
            MAVLink.mavlink_ahrs_t ahrs;
            MAVLink.mavlink_ahrs2_t ahrs2;
            MAVLink.mavlink_named_value_float_t valueFloat;
            // Ids not listed below fall through to default and are ignored.
            switch ((MAVLink.MAVLINK_MSG_ID)message.msgid)
            {
                case MAVLink.MAVLINK_MSG_ID.HEARTBEAT:
                    if (waitMessage == WaitMessage.Heartbeat)
                    {
                        waitMessageReceived = true;
                    }
                    break;

                case MAVLink.MAVLINK_MSG_ID.SYS_STATUS:
                    // MAVLink reports voltage_battery in millivolts; 11800 becomes 11.8 V, which
                    // is at or below 12, so the counter advances. The counter reaches 200 after
                    // 200 low readings, the 201st low reading raises the alert and resets it to 0.
                    // Readings above the level leave the counter untouched, so low readings
                    // accumulate across recoveries.
                    sys = (MAVLink.mavlink_sys_status_t)message.data;
                    status.BatteryRemainingSystem = sys.battery_remaining;
                    status.SysStatusVoltageBattery = sys.voltage_battery / 1000.0;
                    if (status.SysStatusVoltageBattery <= batteryAlarmLevel)
                    {
                        if (batteryCounter >= 200)
                        {
                            AlertAbout.Alert(AlertType.Debug, "Low battery voltage", "Low ROV battery voltage");
                            batteryCounter = 0;
                        }
                        else
                        {
                            batteryCounter++;
                        }
                    }
                    break;

                case MAVLink.MAVLINK_MSG_ID.PARAM_VALUE:
                    param = (MAVLink.mavlink_param_value_t)message.data;
                    // Every PARAM_VALUE is passed to BlueROVParameters.Add, whether or not anyone
                    // is waiting for it.
                    paramID = CleanParameterName(Encoding.ASCII.GetString(param.param_id));
                    if (waitMessage == WaitMessage.ParamValue)
                    { //if receiving what we be waiting for
                        if (paramID == waitParameterName)
                        {
                            waitMessageReceived = true;
                        }
                    }
                    BlueROVParameters.Add(paramID, param.param_value);
                    break;

                case MAVLink.MAVLINK_MSG_ID.SCALED_IMU2:
                    imu2 = (MAVLink.mavlink_scaled_imu2_t)message.data;
                    // MAVLink gives SCALED_IMU2 acceleration in milli-g and rates in milliradians
                    // per second. Scaling by 0.001 and 9.81 turns 1000 mG into 9.81 m/s², and 500
                    // mrad/s becomes 0.5 rad/s; magnetometer values pass through unscaled.
                    // Timestamps keep only the low 32 bits of UtcNow.Ticks through the unchecked
                    // cast, so they wrap about every 429 seconds and can be negative.
                    if (isSensorIdentificationSet)
                    {
                        EMatrix magnetic = new EMatrix(3, 1) { imu2.xmag, imu2.ymag, imu2.zmag };
                        SensorData magneticData = new SensorData(magnetic, unchecked((int)DateTime.UtcNow.Ticks), payloadGUID);

                        if (isNavigator)
                        {
                            payload.SetMagneticFieldOnGUID(magnetometer2GUID, magneticData);
                        }
                        else
                        {
                            acceleration = new EMatrix(3, 1) { imu2.xacc, imu2.yacc, imu2.zacc } * 0.001 * 9.81; //milliG to meters pr s
                            SensorData accelerationData = new SensorData(acceleration, unchecked((int)DateTime.UtcNow.Ticks), payloadGUID);
                            payload.SetAccelerationOnGUID(accelerometer2GUID, accelerationData);
                            //gyroscope
                            EMatrix angularVelocity = new EMatrix(3, 1) { imu2.xgyro, imu2.ygyro, imu2.zgyro } * 0.001; //ms
                            SensorData anglularVelocityData = new SensorData(angularVelocity, unchecked((int)DateTime.UtcNow.Ticks), payloadGUID);
                            payload.SetAngularVelocitiesOnGUID(gyroscope2GUID, anglularVelocityData);

                        }
                    }
                    break;

                case MAVLink.MAVLINK_MSG_ID.RAW_IMU:
                    imu = (MAVLink.mavlink_raw_imu_t)message.data;
                    // Status rates are updated on every RAW_IMU, identified or not. Acceleration
                    // gets the 0.001 factor first and the 9.81 factor only when it is forwarded,
                    // giving the same scaling as SCALED_IMU2.
                    status.RateOfTurnX = imu.xgyro * 0.001;
                    status.RateOfTurnY = imu.ygyro * 0.001;
                    status.RateOfTurnZ = imu.zgyro * 0.001;
                    acceleration = new EMatrix(3, 1) { imu.xacc, imu.yacc, imu.zacc };
                    acceleration *= 0.001;
                    if (isSensorIdentificationSet)
                    {
                        //acceleration
                        acceleration *= 9.81; //milliG to meters pr s
                        SensorData accelerationData = new SensorData(acceleration, unchecked((int)DateTime.UtcNow.Ticks), payloadGUID);
                        payload.SetAccelerationOnGUID(accelerometer1GUID, accelerationData);


                        //gyroscope
                        EMatrix angularVelocity = new EMatrix(3, 1) { imu.xgyro, imu.ygyro, imu.zgyro } * 0.001;//ms
                        SensorData anglularVelocityData = new SensorData(angularVelocity, unchecked((int)DateTime.UtcNow.Ticks), payloadGUID);
                        payload.SetAngularVelocitiesOnGUID(gyroscope1GUID, anglularVelocityData);

                        //magnetometer
                        EMatrix magnetic = new EMatrix(3, 1) { imu.xmag, imu.ymag, imu.zmag };
                        SensorData magneticData = new SensorData(magnetic, unchecked((int)DateTime.UtcNow.Ticks), payloadGUID);
                        payload.SetMagneticFieldOnGUID(magnetometer1GUID, magneticData);
                    }

                    break;

                case MAVLink.MAVLINK_MSG_ID.SCALED_PRESSURE:
                    sPressure = (MAVLink.mavlink_scaled_pressure_t)message.data;
                    // MAVLink reports press_abs in hectopascals, which equal millibars.
                    status.Pressure_MilliBar1 = sPressure.press_abs;
                    break;

                case MAVLink.MAVLINK_MSG_ID.SCALED_PRESSURE2:
                    sPressure2 = (MAVLink.mavlink_scaled_pressure2_t)message.data;
                    status.Pressure_MilliBar2 = sPressure2.press_abs;
                    // Depth comes from the second pressure sensor minus the stored bias; a NaN
                    // bias is replaced by 0 so the depth does not become NaN. Example: 1100 mbar
                    // with a 1013 mbar bias passes 87 mbar to the depth conversion.
                    pressureOffsetMbars = ROVStatus._PressureDepthBias;
                    if (double.IsNaN(pressureOffsetMbars)) //check just in case
                    {
                        pressureOffsetMbars = 0;
                    }

                    status.PressureDepth = Utility.Convert.SimpleMBarPressureToDepth(sPressure2.press_abs - pressureOffsetMbars);
                    break;

                case MAVLink.MAVLINK_MSG_ID.RC_CHANNELS:
                    rc = (MAVLink.mavlink_rc_channels_t)message.data;
                    // Raw channel values are copied without scaling; MAVLink marks unused channels
                    // with UINT16_MAX.
                    status.rcChannel1 = rc.chan1_raw;
                    status.rcChannel2 = rc.chan2_raw;
                    status.rcChannel3 = rc.chan3_raw;
                    status.rcChannel4 = rc.chan4_raw;
                    status.rcChannel5 = rc.chan5_raw;
                    status.rcChannel6 = rc.chan6_raw;
                    status.rcChannel7 = rc.chan7_raw;
                    status.rcChannel8 = rc.chan8_raw;
                    status.rcChannel9 = rc.chan9_raw;
                    status.rcChannel10 = rc.chan10_raw;
                    status.rcChannel11 = rc.chan11_raw;
                    status.rcChannel12 = rc.chan12_raw;
                    status.rcChannel13 = rc.chan13_raw;
                    status.rcChannel14 = rc.chan14_raw;
                    status.rcChannel15 = rc.chan15_raw;
                    status.rcChannel16 = rc.chan16_raw;
                    status.rcChannel17 = rc.chan17_raw;
                    status.rcChannel18 = rc.chan18_raw;

                    break;

                case MAVLink.MAVLINK_MSG_ID.ATTITUDE:
                    att = (MAVLink.mavlink_attitude_t)message.data;
                    // Radian values are stored as received. MAVLink yaw runs from -π to π, so
                    // degrees fall between -180 and 180 and are shifted into 0 to 360: -90°
                    // becomes 270°. Pitch and roll stay signed.
                    status.HeadingRadians = att.yaw;
                    status.PitchRadians = att.pitch;
                    status.RollRadians = att.roll;
                    yaw_deg = Utility.Convert.RadToDeg(att.yaw);

                    if (yaw_deg < 0)
                    {
                        yaw_deg += 360;
                    }

                    pitch_deg = Utility.Convert.RadToDeg(att.pitch);
                    roll_deg = Utility.Convert.RadToDeg(att.roll);
                    status.ROVHeading = yaw_deg;
                    status.ROVPitch = pitch_deg;
                    status.ROVRoll = roll_deg;
                    // Attitude is pushed to IMUGUID without checking isSensorIdentificationSet,
                    // ordered yaw, pitch, roll in degrees.
                    iMUAttitudeData = new SensorData(new EMatrix(3, 1) { yaw_deg, pitch_deg, roll_deg }, unchecked((int)DateTime.UtcNow.Ticks), payloadGUID);
                    payload.SetAttitudeOnGUID(IMUGUID, iMUAttitudeData);
                    payload.GetAttitudeOnGUID(IMUGUID);

                    // Angular speeds are stored in MAVLink's radians per second, not converted to
                    // degrees.
                    status.YawSpeed = att.yawspeed;
                    status.PitchSpeed = att.pitchspeed;
                    status.RollSpeed = att.rollspeed;
                    break;

                case MAVLink.MAVLINK_MSG_ID.BATTERY_STATUS:
                    batStatus = (MAVLink.mavlink_battery_status_t)message.data;

                    // current_consumed is in mAh, so 2500 becomes 2.5 Ah; battery_remaining is a
                    // percentage, and MAVLink's -1 for unknown also counts as below 30.
                    status.CurrentConsumed = batStatus.current_consumed / 1000.0; //mAh to Ah
                    status.BatteryRemaining = batStatus.battery_remaining;
                    // The 30% test runs first. If the first reading is already 25, this message
                    // raises only the 30% alert; the next reading fails the first test because
                    // alerted30 is set and raises the 50% alert.
                    if (alerted30 == false && status.BatteryRemaining < 30)
                    {
                        AlertAbout.Alert(AlertType.Debug, "Low battery state of charge", "Remaining battery below 30%");
                        alerted30 = true;
                    }
                    else if (alerted50 == false && status.BatteryRemaining < 50)
                    {
                        AlertAbout.Alert(AlertType.Debug, "Battery state of charge halved", "Remaining battery below 50%");
                        alerted50 = true;
                    }

                    break;

                case MAVLink.MAVLINK_MSG_ID.GLOBAL_POSITION_INT:
                    globalPosition = (MAVLink.mavlink_global_position_int_t)message.data;
                    // GLOBAL_POSITION_INT carries degrees times 10^7, so 105000000 becomes 10.5°.
                    // The vector is ordered longitude then latitude and projected to easting and
                    // northing in metres by the data model's geodesy.
                    lonLat = new EVector2D((double)globalPosition.lon * 1e-7,
                        (double)globalPosition.lat * 1e-7);
                    ENPosition = GlobalSingleton.DataModel.GetGeodesy().LonLat2EN_m(lonLat);
                    status.Easting = ENPosition.x;
                    status.Northing = ENPosition.y;
                    break;

                case MAVLink.MAVLINK_MSG_ID.RANGEFINDER:
                    rangeFinder = (MAVLink.mavlink_rangefinder_t)message.data;
                    // RANGEFINDER distance is in metres per MAVLink.
                    status.AltitudeLeft = rangeFinder.distance;
                    break;

                case MAVLink.MAVLINK_MSG_ID.AHRS:
                    ahrs = (MAVLink.mavlink_ahrs_t)message.data;
                    // AHRS fields are copied as received with no unit conversion.
                    status.AHRSomegaIx = ahrs.omegaIx;
                    status.AHRSomegaIy = ahrs.omegaIy;
                    status.AHRSomegaIz = ahrs.omegaIz;
                    status.AHRSaccelWeight = ahrs.accel_weight;
                    status.AHRSrenormVal = ahrs.renorm_val;
                    status.AHRSerrorRP = ahrs.error_rp;
                    status.AHRSerrorYaw = ahrs.error_yaw;
                    break;

                case MAVLink.MAVLINK_MSG_ID.AHRS2:
                    ahrs2 = (MAVLink.mavlink_ahrs2_t)message.data;
                    // Angles stay in radians, and lat and lng keep their integer
                    // degrees-times-10^7 form, unlike the scaled GLOBAL_POSITION_INT handling.
                    status.AHRS2roll = ahrs2.roll;
                    status.AHRS2pitch = ahrs2.pitch;
                    status.AHRS2yaw = ahrs2.yaw;
                    status.AHRS2alt = ahrs2.altitude;
                    status.AHRS2lat = ahrs2.lat;
                    status.AHRS2lng = ahrs2.lng;
                    break;

                case MAVLink.MAVLINK_MSG_ID.STATUSTEXT:
                    debugText = (MAVLink.mavlink_statustext_t)message.data;
                    // The 50-byte text is NUL-trimmed with the same helper and compared
                    // case-insensitively, so "LEAK DETECTED" matches but any extra words around
                    // the phrase do not.
                    string text = CleanParameterName(Encoding.ASCII.GetString(debugText.text));
                    if (text.ToLower() == "leak detected")
                    {
                        AlertAbout.Alert(AlertType.Debug, "Leak", "Leak Detected");
                    }
                    break;

                case MAVLink.MAVLINK_MSG_ID.NAMED_VALUE_FLOAT:
                    valueFloat = (MAVLink.mavlink_named_value_float_t)message.data;
                    // The trimmed name and value are queued on the status object for a consumer to
                    // drain.
                    status.NamedFloats.Enqueue(new MavLinkNamedFloat(CleanParameterName(Encoding.ASCII.GetString(valueFloat.name)), valueFloat.value));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Removing a handler that is no longer subscribed does nothing, so a finalizer call after
        /// an explicit Dispose has no further effect.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeDataReceived();
        }
        #endregion
    }
}
