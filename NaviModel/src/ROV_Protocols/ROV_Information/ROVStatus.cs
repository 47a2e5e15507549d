/*
 * Keeps a vehicle's sensor, attitude, position, battery, manipulator and RC channel values as
 * public fields and publishes them as live data. The constructor uses reflection to scan public
 * fields and then public properties for ROVLiveDataAttribute, and builds a list of entries bound
 * to this instance. AddLiveData later walks that list and sends each set value to
 * GlobalSingleton.LiveDataHandler. It skips values still at NaN or double.MinValue. Queued named
 * floats are sent separately by PopulateLiveDataNamedFloats, two text sentences are built from the
 * attitude, heave and position sources, and Serialize persists two settings.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Utils.LiveData;
using Alvetro.MGeodesy;
using NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Message_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Information.Live_Data;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using PhotogrammetryUtils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace NaviModel.ROV_Protocols.ROV_Information
{
    /// <summary>
    /// A value's initial state decides when it first appears as live data. Fields left at their C#
    /// default of 0 are published at once, and fields starting at NaN or double.MinValue stay
    /// hidden until written. Members without the attribute are plain state and never reach the
    /// live-data list.
    /// </summary>
    public class ROVStatus
    {
        /// <summary>
        /// Static, so one value is shared by every ROVStatus. It stays 0 until _PressureDepthBias
        /// is assigned.
        /// </summary>
        private static double _pressureDepthBias;
        /// <summary>
        /// Both tares start at 0 and carry no attribute, so the reflection scans never publish
        /// them.
        /// </summary>
        public double PitchTare = 0;
        public double RollTare = 0;
        
        /// <summary>
        /// This field and the other attributed doubles up to the velocity fields have no
        /// initialiser, so they start at 0 rather than NaN. AddLiveData therefore publishes them as
        /// 0 before any reading is written.
        /// </summary>
        [ROVLiveDataAttribute("Pitch Radians", "Internal IMU Data", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double PitchRadians;
        [ROVLiveDataAttribute("Roll Radians", "Internal IMU Data", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RollRadians;
        /// <summary>
        /// These AHRS angles are labelled in degrees, while the AHRS2 angles further down are
        /// labelled in radians. The two sets are separate entries.
        /// </summary>
        [ROVLiveDataAttribute("AHRS Heading", "AHRS Data", "deg", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSHeading;
        [ROVLiveDataAttribute("AHRS Pitch", "AHRS Data", "deg", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSPitch;
        [ROVLiveDataAttribute("AHRS Roll", "AHRS Data", "deg", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSRoll;
        [ROVLiveDataAttribute("Error AHRS Heading", "AHRS Data", "deg", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSHeadingError;
        [ROVLiveDataAttribute("Error AHRS Pitch", "AHRS Data", "deg", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSPitchError;
        [ROVLiveDataAttribute("Error AHRS Roll", "AHRS Data", "deg", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSRollError;
        /// <summary>
        /// Raw and processed velocities are separate fields, and each is published under its own
        /// name.
        /// </summary>
        [ROVLiveDataAttribute("Raw Velocity X", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawXVelocity;
        [ROVLiveDataAttribute("Raw Velocity Y", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawYVelocity;
        [ROVLiveDataAttribute("Raw Velocity Z", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawZVelocity;
        [ROVLiveDataAttribute("Velocity X", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double XVelocity;
        [ROVLiveDataAttribute("Velocity Y", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double YVelocity;
        [ROVLiveDataAttribute("Velocity Z", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double ZVelocity;

        /// <summary>
        /// No initialiser, so this is null until assigned. It has no attribute, so nothing here
        /// reads it during publishing.
        /// </summary>
        public EMatrix Velocity_body_w_body;

        /// <summary>
        /// Not published. Serialize persists it with a default of 0, which matches the field's
        /// initial value.
        /// </summary>
        public double WaterLevelMapOffset;
        
        /// <summary>
        /// Like the fields above, these counters start at 0 and are published from the first
        /// AddLiveData call.
        /// </summary>
        [ROVLiveDataAttribute("Turns", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double TurnCounter;
        [ROVLiveDataAttribute("Angle Travelled", "Sensor Data", "°", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AngleTravelled;
        [ROVLiveDataAttribute("Total Angle Travelled", "Sensor Data", "°", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double TotalAngleTravelled;
        [ROVLiveDataAttribute("Local Northing Dead Reckoning", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double LocalDeadReckoningNorthing;
        [ROVLiveDataAttribute("Local Easting Dead Reckoning", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double LocalDeadReckoningEasting;
        /// <summary>
        /// Read in degrees by Rz_local_inertial_frame. At its initial value of 0, that matrix is
        /// the identity.
        /// </summary>
        public double LocalDeadReckoningInitialHeading;
        /// <summary>
        /// A plain flag that defaults to false and carries no attribute.
        /// </summary>
        public bool SimulatePositionBehaiourFlag;
        [ROVLiveDataAttribute("Fore Dead Reckoning", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double LocalDeadReckoningForePosition;
        [ROVLiveDataAttribute("Starboard Dead Reckoning", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double LocalDeadReckoningStarboardPosition;
        [ROVLiveDataAttribute("Simulator Easting", "Simulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double SimulatorEasting;
        [ROVLiveDataAttribute("Simulator Northing", "Simulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double SimulatorNorthing;
        /// <summary>
        /// Both arrays are null until assigned. Neither they nor the timestamp below carry an
        /// attribute, so the live-data scans skip them.
        /// </summary>
        public double[] FLSDistances;
        public double[] FLSAngles;
        /// <summary>
        /// Defaults to DateTime.MinValue until an FLS update is recorded.
        /// </summary>
        public DateTime LatestFLSUpdateReceived;

        /// <summary>
        /// The property is static and has no attribute, so the property scan adds no entry for it
        /// even though GetProperties returns public static properties.
        /// </summary>
        public static double _PressureDepthBias
        {
            get { return ROVStatus._pressureDepthBias; }
            // The stored bias is the assigned value minus 1013, so reading back does not return
            // what was written; assigning 1020 stores 7 and the getter then gives 7. The field is
            // static, so every ROVStatus instance shares one bias.
            set { ROVStatus._pressureDepthBias = value - 1013; }
        }

        /// <summary>
        /// Tagged with XYZ_TYPE.Z, so AddLiveData sends it through AddDoubleWithZUnit instead of
        /// using the attribute's unit. It is published through the property scan.
        /// </summary>
        [ROVLiveDataAttribute("Depth", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.Z)]
        public double PressureDepth
        {
            get
            {
                return this.pressureDepth;
            }
            // The setter stores the value as given. Neither _PressureDepthBias nor
            // WaterLevelMapOffset is applied on the way in or out.
            set
            {
                this.pressureDepth = value;
            }
        }

        /// <summary>
        /// Published through the property scan. Because the getter returns 0 rather than NaN when
        /// no heading is available, AddLiveData still publishes a value then, namely 0.
        /// </summary>
        [ROVLiveDataAttribute("Opposite Heading", "IMU Data", "deg", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double OppositeHeading
        {
            get
            {
                // The attitude source is fetched before the availability check, so the check must
                // stay ahead of the Heading read.
                IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();
                // Returns 0 when no heading is available. A real heading of 180 also gives 0 or
                // 360, so 0 is not a unique "no data" marker.
                if (!AttitudeHandler.HeadingAvailable) return 0;
                double heading = attitudeSource.Heading;
                // Flips the heading by half a turn and keeps the result between 0 and 360. For
                // example, 200 gives 20 and 90 gives 270. An input of exactly 180 gives 360 rather
                // than 0.
                if (heading > 180)
                {
                    return heading - 180;
                }
                // For inputs from 0 to 180 the result lies from 180 to 360, so a heading of 0
                // gives 180 and 45 gives 225.
                return 180 + heading;
            }
        }

        /// <summary>
        /// Created in the constructor and filled by PopulateLiveData. Nothing clears it, so calling
        /// PopulateLiveData a second time appends a second entry for every tagged member.
        /// AddLiveData would then send each value twice.
        /// </summary>
        private readonly List<ROVLiveData> liveDataList;

        /// <summary>
        /// Rotation about the vertical axis by the initial dead-reckoning heading in degrees, in
        /// the standard form [cos -sin 0; sin cos 0; 0 0 1]. At a heading of 90 it maps (1,0,0) to
        /// (0,1,0). A new matrix is built on every read.
        /// </summary>
        public EMatrix Rz_local_inertial_frame
        {
            // Four trigonometric terms are worked out from the same heading. For example, a
            // heading of 0 gives cos 1 and sin 0, which yields the identity, and a heading of 180
            // gives cos -1 and sin 0, which flips the x and y axes.
            get
            {
                return new EMatrix(3, 3)
                {
                    Math.Cos(Utility.Convert.DegToRad(LocalDeadReckoningInitialHeading)), -Math.Sin(Utility.Convert.DegToRad(LocalDeadReckoningInitialHeading)), 0,
                    Math.Sin(Utility.Convert.DegToRad(LocalDeadReckoningInitialHeading)), Math.Cos(Utility.Convert.DegToRad(LocalDeadReckoningInitialHeading)), 0,
                    0, 0, 1
                };
            }
        }
        /// <summary>
        /// Each ROVStatus gets its own five geometry instances, created as the object is built.
        /// None carries an attribute, so they are not published.
        /// </summary>
        public InstrumentGeometry PayloadGeometry = new InstrumentGeometry();
        public InstrumentGeometry DVLGeometry = new InstrumentGeometry();
        public InstrumentGeometry PositionGeometry = new InstrumentGeometry();
        public InstrumentGeometry BathyGeometry = new InstrumentGeometry();
        public InstrumentGeometry MotionGeometry = new InstrumentGeometry();
        /// <summary>
        /// Another per-instance object, created at construction and not published.
        /// </summary>
        public EMatrix rotationIMU = new TF();

        // PositionInformation
        public double ExternalHeading = double.NaN;
        /// <summary>
        /// These external and vehicle attitude values start at NaN and carry no attribute. They are
        /// never published, and NaN marks a value that has not been set.
        /// </summary>
        public double ExternalPitch = double.NaN;
        public double ExternalRoll = double.NaN;
        public double ROVHeading = double.NaN;
        public double ROVPitch = double.NaN;
        public double ROVRoll = double.NaN;

        /// <summary>
        /// From here on, most attributed doubles start at NaN, so AddLiveData holds each one back
        /// until a real reading is written into it.
        /// </summary>
        [ROVLiveDataAttribute("Raw Acceleration X", "Sensor Data", "m/s^2", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawAccelerationX = double.NaN;
        
        [ROVLiveDataAttribute("Raw Acceleration Y", "Sensor Data", "m/s^2", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawAccelerationY = double.NaN;
        
        [ROVLiveDataAttribute("Raw Acceleration Z", "Sensor Data", "m/s^2", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawAccelerationZ = double.NaN;
        
        [ROVLiveDataAttribute("Rate Of Turn X", "Sensor Data", "rad/s", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RateOfTurnX = double.NaN;
        
        [ROVLiveDataAttribute("Rate Of Turn Y", "Sensor Data", "rad/s", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RateOfTurnY = double.NaN;
        
        [ROVLiveDataAttribute("Rate Of Turn Z", "Sensor Data", "rad/s", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RateOfTurnZ = double.NaN;
        
        [ROVLiveDataAttribute("Magnetic Field X", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawMagX = double.NaN;
        
        [ROVLiveDataAttribute("Magnetic Field Y", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawMagY = double.NaN;
        
        [ROVLiveDataAttribute("Magnetic Field Z", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RawMagZ = double.NaN;
        
        /// <summary>
        /// Unlike PitchRadians and RollRadians, which start at 0 and are published at once, the
        /// heading in radians starts at NaN and stays hidden until written.
        /// </summary>
        [ROVLiveDataAttribute("Heading Radians", "Internal IMU Data", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double HeadingRadians = double.NaN;
        
        /// <summary>
        /// The values grouped under "Ardusub message AHRS" are each a separate live-data entry.
        /// Each appears only after its own first write.
        /// </summary>
        [ROVLiveDataAttribute("X gyro drift estimation", "Ardusub message AHRS", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSomegaIx = double.NaN;
        
        [ROVLiveDataAttribute("Y gyro drift estimation", "Ardusub message AHRS", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSomegaIy = double.NaN;
        
        [ROVLiveDataAttribute("Z gyro drift estimation", "Ardusub message AHRS", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSomegaIz = double.NaN;
        
        [ROVLiveDataAttribute("Average accel_weight", "Ardusub message AHRS", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSaccelWeight = double.NaN;
        
        [ROVLiveDataAttribute("Average renormalisation value", "Ardusub message AHRS", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSrenormVal = double.NaN;
        
        [ROVLiveDataAttribute("Average error roll pitch value", "Ardusub message AHRS", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSerrorRP = double.NaN;
        
        [ROVLiveDataAttribute("Average error yaw value", "Ardusub message AHRS", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRSerrorYaw = double.NaN;
        
        /// <summary>
        /// The three AHRS2 angles are labelled in radians. They are published separately from the
        /// AHRS degree fields above.
        /// </summary>
        [ROVLiveDataAttribute("AHRS2 Roll", "Ardusub message AHRS2", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRS2roll = double.NaN;
        
        [ROVLiveDataAttribute("AHRS2 Pitch", "Ardusub message AHRS2", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRS2pitch = double.NaN;
        
        [ROVLiveDataAttribute("AHRS2 Yaw", "Ardusub message AHRS2", "rad", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRS2yaw = double.NaN;
        
        [ROVLiveDataAttribute("AHRS2 Altitude", "Ardusub message AHRS2", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRS2alt = double.NaN;
        
        [ROVLiveDataAttribute("AHRS2 Longitude", "Ardusub message AHRS2", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRS2lng = double.NaN;
        
        [ROVLiveDataAttribute("AHRS2 Latitude", "Ardusub message AHRS2", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AHRS2lat = double.NaN;
        
        /// <summary>
        /// Of the three temperature fields, only the water temperature names a unit in its
        /// attribute.
        /// </summary>
        [ROVLiveDataAttribute("Internal Temp", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double InternalTemperature = double.NaN;
        
        [ROVLiveDataAttribute("IMU Temp", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMUTemperature = double.NaN;

        [ROVLiveDataAttribute("Water Temp", "Sensor Data", "°C", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double WaterTemperature = double.NaN;
                
        [ROVLiveDataAttribute("Yaw Speed", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double YawSpeed = double.NaN;
        
        [ROVLiveDataAttribute("Pitch Speed", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double PitchSpeed = double.NaN;
        
        [ROVLiveDataAttribute("Roll Speed", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double RollSpeed = double.NaN;
        
        [ROVLiveDataAttribute("IMU Raw Acceleration X", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMURawAccelerationX = double.NaN;
        
        [ROVLiveDataAttribute("IMU Raw Acceleration Y", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMURawAccelerationY = double.NaN;
        
        [ROVLiveDataAttribute("IMU Raw Acceleration Z", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMURawAccelerationZ = double.NaN;
        
        [ROVLiveDataAttribute("IMU Raw Mag X", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMURawMagX = double.NaN;
        
        [ROVLiveDataAttribute("IMU Raw Mag Y", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMURawMagY = double.NaN;
        
        [ROVLiveDataAttribute("IMU Raw Mag Z", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMURawMagZ = double.NaN;
        
        [ROVLiveDataAttribute("Gyro Bias X", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GyroBiasX = double.NaN;
        
        [ROVLiveDataAttribute("Gyro Bias Y", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GyroBiasY = double.NaN;
        
        [ROVLiveDataAttribute("Gyro Bias Z", "IMU Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GyroBiasZ = double.NaN;

        /// <summary>
        /// The quaternion components are four independent doubles. Each one is published on its own
        /// once set, and nothing here checks or normalises them as a set.
        /// </summary>
        [ROVLiveDataAttribute("Quaternion 0", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double Quaternion0 = double.NaN;
        
        [ROVLiveDataAttribute("Quaternion 1", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double Quaternion1 = double.NaN;
        
        [ROVLiveDataAttribute("Quaternion 2", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double Quaternion2 = double.NaN;
        
        [ROVLiveDataAttribute("Quaternion 3", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double Quaternion3 = double.NaN;
        
        [ROVLiveDataAttribute("IMU Quaternion 0", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMUQuaternion0 = double.NaN;
        
        [ROVLiveDataAttribute("IMU Quaternion 1", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMUQuaternion1 = double.NaN;
        
        [ROVLiveDataAttribute("IMU Quaternion 2", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMUQuaternion2 = double.NaN;
        
        [ROVLiveDataAttribute("IMU Quaternion 3", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double IMUQuaternion3 = double.NaN;
        
        /// <summary>
        /// These are published as LINKED_DOUBLE. The instance is created once here, so live-data
        /// entries rely on this reference staying the same.
        /// </summary>
        [ROVLiveDataAttribute("Linked Northing", "Sensor Data", "", ROVLiveData.DATA_TYPE.LINKED_DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public LinkedDouble LinkedNorthing = new LinkedDouble();
        
        /// <summary>
        /// The attribute marks this as LINKED_DOUBLE, like LinkedNorthing. The field is initialised
        /// once and is not otherwise changed in this class.
        /// </summary>
        [ROVLiveDataAttribute("Linked Easting", "Sensor Data", "", ROVLiveData.DATA_TYPE.LINKED_DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public LinkedDouble LinkedEasting = new LinkedDouble();

        /// <summary>
        /// These plain Northing and Easting fields are separate from the linked values above.
        /// GetNaviScanPositionString does not read them, because it takes its position from
        /// PositionHandler.
        /// </summary>
        [ROVLiveDataAttribute("Northing", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double Northing = double.NaN;

        [ROVLiveDataAttribute("Easting", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double Easting = double.NaN;

        // Altitude Below Seafloor
        [ROVLiveDataAttribute("DVL Altitude", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double DVLAltitude = double.NaN;

        // Altitude Below Seafloor for external payload
        [ROVLiveDataAttribute("External Altitude", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double ExternalAltitude = double.NaN;

        /// <summary>
        /// Starts at 0.1 rather than NaN, so it is published from the start. Serialize also uses
        /// 0.1 as its default.
        /// </summary>
        [ROVLiveDataAttribute("Minimum Altitude", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double MinimumAltitude = 0.1;

        /// <summary>
        /// Backing field for PressureDepth. Its attribute sits on the property, so it is published
        /// through the property scan rather than the field scan.
        /// </summary>
        private double pressureDepth = double.NaN;

        /// <summary>
        /// Also tagged XYZ_TYPE.Z, so it takes the same Z-unit path in AddLiveData as
        /// PressureDepth.
        /// </summary>
        [ROVLiveDataAttribute("External Depth", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.Z)]
        public double ExternalDepth = double.NaN;
        
        /// <summary>
        /// The two pressure readings are separate fields, published as "Internal Pressure" and
        /// "Pressure".
        /// </summary>
        [ROVLiveDataAttribute("Internal Pressure", "Sensor Data", "mBar", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double Pressure_MilliBar1 = double.NaN;
        
        [ROVLiveDataAttribute("Pressure", "Sensor Data", "mBar", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double Pressure_MilliBar2 = double.NaN;
        
        /// <summary>
        /// The battery fields start at double.MinValue rather than NaN. AddLiveData treats both
        /// values as "not yet received".
        /// </summary>
        [ROVLiveDataAttribute("Current Consumed", "Battery Data", "Ah", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double CurrentConsumed = double.MinValue;
        
        /// <summary>
        /// Starts at double.MinValue like the other battery fields, so it is hidden until written.
        /// </summary>
        [ROVLiveDataAttribute("Battery Remaining", "Battery Data", "%", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double BatteryRemaining = double.MinValue;

        [ROVLiveDataAttribute("Voltage", "Battery Data", "V", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double SysStatusVoltageBattery = double.MinValue;

        [ROVLiveDataAttribute("Battery Remaining System", "Battery Data", "V", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double BatteryRemainingSystem = double.MinValue;
        
        /// <summary>
        /// These scalar gripper and wrist readings are published as normal. The per-device
        /// dictionaries further down carry no attribute and are not published by AddLiveData.
        /// </summary>
        [ROVLiveDataAttribute("Gripper Current", "Manipulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GripperCurrent = double.NaN;
        
        [ROVLiveDataAttribute("Gripper Temperature", "Manipulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GripperTemperature = double.NaN;
        
        [ROVLiveDataAttribute("Gripper Humidity", "Manipulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GripperHumidity = double.NaN;
        
        [ROVLiveDataAttribute("Gripper Voltage", "Manipulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GripperVoltage = double.NaN;
        
        [ROVLiveDataAttribute("Wrist Current", "Manipulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double WristCurrent = double.NaN;
        
        [ROVLiveDataAttribute("Wrist Temperature", "Manipulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double WristTemperature = double.NaN;
        
        [ROVLiveDataAttribute("Wrist Humidity", "Manipulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double WristHumidity = double.NaN;
        
        [ROVLiveDataAttribute("Wrist Voltage", "Manipulator Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double WristVoltage = double.NaN;
        
        /// <summary>
        /// The three velocity components start at NaN and appear only once written.
        /// </summary>
        [ROVLiveDataAttribute("Northing Velocity", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double velNorthing = double.NaN;
        
        [ROVLiveDataAttribute("Easting Velocity", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double velEasting = double.NaN;
        
        [ROVLiveDataAttribute("Down Velocity", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double velDown = double.NaN;

        /// <summary>
        /// There are eighteen RC channel fields, each its own live-data entry. A channel that has
        /// never been written stays at NaN and is not shown.
        /// </summary>
        [ROVLiveDataAttribute("RC channel 1", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel1 = double.NaN;
        [ROVLiveDataAttribute("RC channel 2", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel2 = double.NaN;
        [ROVLiveDataAttribute("RC channel 3", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel3 = double.NaN;
        [ROVLiveDataAttribute("RC channel 4", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel4 = double.NaN;
        [ROVLiveDataAttribute("RC channel 5", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel5 = double.NaN;
        [ROVLiveDataAttribute("RC channel 6", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel6 = double.NaN;
        [ROVLiveDataAttribute("RC channel 7", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel7 = double.NaN;
        [ROVLiveDataAttribute("RC channel 8", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel8 = double.NaN;
        [ROVLiveDataAttribute("RC channel 9", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel9 = double.NaN;
        [ROVLiveDataAttribute("RC channel 10", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel10 = double.NaN;
        [ROVLiveDataAttribute("RC channel 11", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel11 = double.NaN;
        [ROVLiveDataAttribute("RC channel 12", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel12 = double.NaN;
        [ROVLiveDataAttribute("RC channel 13", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel13 = double.NaN;
        [ROVLiveDataAttribute("RC channel 14", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel14 = double.NaN;
        [ROVLiveDataAttribute("RC channel 15", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel15 = double.NaN;
        [ROVLiveDataAttribute("RC channel 16", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel16 = double.NaN;
        [ROVLiveDataAttribute("RC channel 17", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel17 = double.NaN;
        [ROVLiveDataAttribute("RC channel 18", "Channel data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double rcChannel18 = double.NaN;
        
        /// <summary>
        /// Taken from PositionHandler's initial values when the object is built. Later changes to
        /// those initial values do not update this field.
        /// </summary>
        [ROVLiveDataAttribute("Northing Dead Reckoning", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GlobalDeadReckoningNorthing = PositionHandler.InitialNorthing;
        
        /// <summary>
        /// Field initialisers run before the constructor body, so both global dead-reckoning values
        /// hold PositionHandler's initial values by the time PopulateLiveData builds the list. If
        /// an initial value is NaN, the entry stays hidden.
        /// </summary>
        [ROVLiveDataAttribute("Easting Dead Reckoning", "DVL Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double GlobalDeadReckoningEasting = PositionHandler.InitialEasting;

        /// <summary>
        /// The INS position fields start at NaN and are separate from both the dead-reckoning
        /// values and the Northing and Easting fields.
        /// </summary>
        [ROVLiveDataAttribute("INS Easting", "INS Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double INSEasting = double.NaN;

        [ROVLiveDataAttribute("INS Northing", "INS Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double INSNorthing = double.NaN;

        /// <summary>
        /// The left and right altitude values are independent fields. Each is published once it is
        /// no longer NaN.
        /// </summary>
        [ROVLiveDataAttribute("Altitude Left", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AltitudeLeft = double.NaN;

        [ROVLiveDataAttribute("Altitude Right", "Sensor Data", "", ROVLiveData.DATA_TYPE.DOUBLE, ROVLiveData.XYZ_TYPE.NONE)]
        public double AltitudeRight = double.NaN;

        /// <summary>
        /// Concurrent dictionaries keyed by manipulator device, so they can be written and read
        /// from different threads without extra locking.
        /// </summary>
        public ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float> DeviceCurrents = new ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float>();
        /// <summary>
        /// Like DeviceCurrents, each dictionary holds one float per device ID. A device with no
        /// entry simply has no value, and these are not part of the reflection-built live-data
        /// list.
        /// </summary>
        public ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float> DevicePositions = new ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float>();
        public ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float> DeviceTemperatures = new ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float>();
        public ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float> DeviceVelocities = new ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float>();
        public ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float> DeviceVoltages = new ConcurrentDictionary<Reach5MiniFooter.DEVICE_ID, float>();

        /// <summary>
        /// Producers enqueue here, and PopulateLiveDataNamedFloats drains the queue.
        /// </summary>
        public ConcurrentQueue<BLUEROVPROTOCOL.MavLinkNamedFloat> NamedFloats = new ConcurrentQueue<BLUEROVPROTOCOL.MavLinkNamedFloat>();

        /// <summary>
        /// Builds the list and fills it at once, so a newly built status is ready for AddLiveData
        /// without any further call.
        /// </summary>
        public ROVStatus()
        {
            // This must come before PopulateLiveData, because both scan methods add to the list.
            liveDataList = new List<ROVLiveData>();
            PopulateLiveData();
        }

        /// <summary>
        /// Fields are scanned first and properties second, which fixes the order in which
        /// AddLiveData publishes entries.
        /// </summary>
        public void PopulateLiveData()
        {
            PopulateLiveDataFields();
            PopulateLiveDataProperties();
        }

        /// <summary>
        /// Walks the public fields and adds a field-backed entry for each one that carries the
        /// attribute.
        /// </summary>
        private void PopulateLiveDataFields()
        {
            // GetFields with no flags returns only public instance and static fields. A private
            // field is never published even when it carries the attribute, and neither is a field
            // that is only shown through a property.
            FieldInfo[] myFieldInfo = typeof(ROVStatus).GetFields();
            
            // Each field is checked once per call, in the order reflection returns them.
            for (int i = 0; i < myFieldInfo.Length; i++)
            {
                // SingleOrDefault throws if a member carries the attribute more than once, so each
                // member may be tagged at most once.
                ROVLiveDataAttribute attr = myFieldInfo[i].GetCustomAttributes<ROVLiveDataAttribute>().SingleOrDefault();
                
                // Fields without the attribute, such as the geometry objects and dictionaries, are
                // skipped here.
                if (attr != null)
                {
                    // Each entry keeps a reference to this instance and reads the live value when
                    // it is asked for, so the list stays in step with later writes to the fields.
                    liveDataList.Add(new ROVLiveFieldData(myFieldInfo[i], this, attr.Name, attr.Category, attr.Unit, attr.DataType, attr.XYZType));
                }
            }
        }
        /// <summary>
        /// Works like PopulateLiveDataFields, but builds property-backed entries, which go through
        /// each property's getter.
        /// </summary>
        private void PopulateLiveDataProperties()
        {
            // Only public properties are scanned. Properties are added after fields, so their
            // entries come last in the list and are published last.
            PropertyInfo[] myPropertyInfo = typeof(ROVStatus).GetProperties();

            for (int i = 0; i < myPropertyInfo.Length; i++)
            {
                // As with fields, SingleOrDefault throws if a property carries the attribute more
                // than once.
                ROVLiveDataAttribute attr = myPropertyInfo[i].GetCustomAttributes<ROVLiveDataAttribute>().SingleOrDefault();
                if (attr != null)
                {
                    // For OppositeHeading this binds the computed getter, so each read of the
                    // entry repeats the attitude lookup.
                    liveDataList.Add(new ROVLivePropertyData(myPropertyInfo[i], this, attr.Name, attr.Category, attr.Unit, attr.DataType, attr.XYZType));
                }

            }
        }

        /// <summary>
        /// Named floats bypass the reflection list. Each one is sent under the name it carries, in
        /// the fixed category "Sensor Data" and with no unit.
        /// </summary>
        public void PopulateLiveDataNamedFloats(ILiveDataProvider provider)
        {
            // Drains the queue completely on each call, so every named float is published once and
            // then dropped. A failed TryDequeue ends the loop, which stops it from spinning when
            // another reader empties the queue between the Count check and the dequeue.
            while (NamedFloats.Count > 0)
            {
                // Filled by TryDequeue below. It is only used when the dequeue succeeds.
                BLUEROVPROTOCOL.MavLinkNamedFloat mlnf;
                if (!NamedFloats.TryDequeue(out mlnf)) break;
                // Items are published in the order they were queued. Two items with the same name
                // are both sent, one after the other.
                string name = mlnf.Name;
                double value = mlnf.Value;
                GlobalSingleton.LiveDataHandler.AddData(provider, value, name, "Sensor Data");
            }
        }

        /// <summary>
        /// Returns the list itself, not a copy, so any change a caller makes to it also changes
        /// what AddLiveData publishes.
        /// </summary>
        public List<ROVLiveData> GetLiveDataList()
        {
            return liveDataList;
        }

        /// <summary>
        /// Sends every tagged value that has been set to the live-data handler under the given
        /// provider. Entries go out in list order, with fields before properties.
        /// </summary>
        public void AddLiveData(ILiveDataProvider provider)
        {
            // Every entry is checked on each call, so a value is sent again each time this runs,
            // not only when it changes.
            foreach (var liveData in liveDataList)
            {
                // Unset readings are skipped by value: NaN covers most fields, and double.MinValue
                // covers the battery fields, which start at that value instead of NaN. A new field
                // must start at one of these two values or it is published before any data
                // arrives.
                if ((liveData.GetData() != double.MinValue) && !double.IsNaN(liveData.GetData()))
                {
                    // The unit and formatting depend on the XYZ type: NONE uses the unit given in
                    // the attribute, while XY, Z and KP hand the value to unit-specific methods. A
                    // type not listed in the switch is silently skipped.
                    switch (liveData.XYZType)
                    {
                        // Almost all members in this class are tagged NONE and are sent with the
                        // unit from their attribute.
                        case ROVLiveData.XYZ_TYPE.NONE:
                            // GetData is called again here instead of reusing the value that was
                            // checked, so each entry is read twice before it is sent. If the value
                            // changes between the two reads, the newer value is the one published.
                            GlobalSingleton.LiveDataHandler.AddData(provider, liveData.GetData(), liveData.Name, liveData.Category, liveData.Unit);
                            break;

                        // No member in this class is tagged XY.
                        case ROVLiveData.XYZ_TYPE.XY:
                            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(provider, liveData.GetData(), liveData.Name, liveData.Category);
                            break;

                        // PressureDepth and ExternalDepth are the members that take this path.
                        case ROVLiveData.XYZ_TYPE.Z:
                            GlobalSingleton.LiveDataHandler.AddDoubleWithZUnit(provider, liveData.GetData(), liveData.Name, liveData.Category);
                            break;

                        // No member in this class is tagged KP.
                        case ROVLiveData.XYZ_TYPE.KP:
                            GlobalSingleton.LiveDataHandler.AddDoubleWithKPUnit(provider, liveData.GetData(), liveData.Name, liveData.Category);
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Builds a comma-separated $MOATT sentence ending in CR LF, with fields in this order:
        /// depth, heading, roll, pitch. For example, "$MOATT,12.5,90,1.2,-0.4\r\n". Depth comes
        /// from the heave source and not from PressureDepth.
        /// </summary>
        public String GetNaviScanAttitudeString()
        {
            // Both sources are fetched on every call. Unlike OppositeHeading, there is no
            // availability check, so the sentence holds whatever values the sources report.
            IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();
            // The depth comes from the heave source.
            IDepthSource depthSource = HeaveHandler.GetHeaveSource();
            // InvariantCulture keeps the decimal point as '.', so the commas stay unambiguous as
            // field separators under any system locale.
            string message = "$MOATT," + depthSource.Depth.ToString(CultureInfo.InvariantCulture) + "," + attitudeSource.Heading.ToString(CultureInfo.InvariantCulture) + "," + attitudeSource.Roll.ToString(CultureInfo.InvariantCulture) + "," + attitudeSource.Pitch.ToString(CultureInfo.InvariantCulture) + "\r\n";
            // The sentence is returned, not sent, so the caller decides where it goes.
            return message;
        }

        /// <summary>
        /// Builds a $MOPOS sentence ending in CR LF, with easting first and northing second, for
        /// example "$MOPOS,500000.1,6600000.2\r\n".
        /// </summary>
        public string GetNaviScanPositionString()
        {
            // Fetched on every call, so the sentence follows whichever position source
            // PositionHandler is using at that moment.
            IPositionSource positionSource = PositionHandler.GetPositionSource();
            // InvariantCulture is used here too, so a value such as 500000.1 keeps '.' as its
            // decimal mark and the comma stays a field separator.
            string message = "$MOPOS," + positionSource.Easting.ToString(CultureInfo.InvariantCulture) + "," + positionSource.Northing.ToString(CultureInfo.InvariantCulture) + "\r\n";
            // Like the attitude sentence, this is returned to the caller rather than sent.
            return message;
        }

        /// <summary>
        /// Only these two settings are persisted. The third argument is the default, which should
        /// match the field initialiser: 0.1 for MinimumAltitude.
        /// </summary>
        public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            // The field is passed by ref, so the serializer can both read and assign it directly.
            ser.SerializeDouble(ref MinimumAltitude, "MinimumAltitude", 0.1);
            // The default of 0 matches the field's uninitialised value, so a missing entry leaves
            // the map offset at 0.
            ser.SerializeDouble(ref WaterLevelMapOffset, "WaterLevelMapOffset", 0);
        }
    }
}
