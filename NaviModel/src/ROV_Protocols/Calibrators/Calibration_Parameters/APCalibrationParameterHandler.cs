/*
 * Connects the calibration host to the vehicle's parameter store. Each Get method matches the
 * sensor's Guid against the Guids registered through the setters, stores the host's callback in a
 * field and requests a fixed list of named parameters through BlueROVParameters. The matching
 * private callback then turns the returned floats into a CalibrationOutput and forwards it. Each
 * Save method goes the other way, splitting a CalibrationOutput into separate
 * BlueROVParameters.Set calls. The cached board rotation is shared state: a board orientation read
 * or save sets it, and it rotates magnetometer calibrations in both directions. Magnetometer
 * values therefore depend on whether board orientation was handled first; otherwise the identity
 * is used.
 */
using System; 
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL;
using static Alvetro.Common.MGeometry.SO3;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using Convert = NaviModel.ROV_Protocols.Utility.Convert;

namespace NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters
{
    class APCalibrationParameterHandler : IReadWriteCalibrationParameters
    {
        /// <summary>
        /// Guids stay Guid.Empty until their setter runs, so a sensor reporting Guid.Empty would
        /// match every unset field. Matching is plain equality, tested in the order each Get and
        /// Save method lists the sensors.
        /// </summary>
        Guid IMUGuid;
        Guid magnetometerGuid;
        Guid elCompassGuid;
        Guid accelerometer1Guid;
        Guid accelerometer2Guid;
        Guid gyroscope1Guid;
        Guid gyroscope2Guid;

        const int timeoutS = 2;

        /// <summary>
        /// Host callbacks are kept here between a request and its asynchronous reply. A second
        /// request for the same sensor before the reply replaces the stored callback, so only the
        /// latest one is invoked.
        /// </summary>
        Action<Guid, CalibrationOutput> boardCallback;
        Action<Guid, double> magneticDeclinationCallback;

        Action<Guid, CalibrationOutput> accelerometer1Callback;
        Action<Guid, CalibrationOutput> accelerometer2Callback;
        Action<Guid, CalibrationOutput> gyroscope1Callback;
        Action<Guid, CalibrationOutput> gyroscope2Callback;
        Action<Guid, CalibrationOutput> magnetometerCallback;
        Action<Guid, CalibrationOutput> elCompassCallback;


        /// <summary>
        /// Rotation cached by BoardCallback or SaveBoardOrientation. It is null until one of them
        /// runs, and the magnetometer conversions then fall back to the identity.
        /// </summary>
        EMatrix boardRotationMatrix_body_sensor;

        /// <summary>
        /// Each setter only records the Guid; nothing is requested until a Get or Save method is
        /// called.
        /// </summary>
        public void SetIMUBoardGuid(Guid IMUGuid)
        {
            this.IMUGuid = IMUGuid; 
        }
        public void SetMagnetometerGuid(Guid magnetometerGuid)
        {
            this.magnetometerGuid = magnetometerGuid; 
        }
        public void SetElectricCompassGuid(Guid elCompassGuid)
        {
            this.elCompassGuid = elCompassGuid;
        }
        public void SetAccelerometer1Guid(Guid accelerometer1Guid)
        {
            this.accelerometer1Guid = accelerometer1Guid; 
        }
        public void SetAccelerometer2Guid(Guid accelerometer2Guid)
        {
            this.accelerometer2Guid = accelerometer2Guid;
        }
        public void SetGyroscope1Guid(Guid gyroscope1Guid)
        {
            this.gyroscope1Guid = gyroscope1Guid;
        }
        public void SetGyroscope2Guid(Guid gyroscope2Guid)
        {
            this.gyroscope2Guid = gyroscope2Guid;
        }

        // Board orientation calibration

        public void GetBoardOrientation(IComplexSensor board, Action<Guid, CalibrationOutput> onReceiveCallback)      // Called from calibration host
        {
            // Stored before the Guid check so that BoardCallback can reach it when the reply
            // arrives later.
            boardCallback = onReceiveCallback;

            if (board.Guid == IMUGuid)
            {
                // BoardCallback reads the reply by index in this name order: orientation code at
                // 0, then roll, pitch and yaw at 1 to 3.
                BlueROVParameters.TryRetrieveMultipleThreaded(
                    new string[] { "AHRS_ORIENTATION", "AHRS_CUSTOM_ROLL", "AHRS_CUSTOM_PIT", "AHRS_CUSTOM_YAW" },
                    200, BoardCallback);

                return;
            }

            // Any board other than the registered IMU gets a default CalibrationOutput at once,
            // synchronously and without a parameter request.
            boardCallback(board.Guid, new CalibrationOutput()); // Return default     

        }
        /// <summary>
        /// The first value is truncated to int and cast to AhrsOrientation, so 2.0f becomes code 2.
        /// The three angle values go to APBoardOrientationConverter unchanged, and the resulting
        /// matrix becomes the rotation of a CalibrationOutput with identity scale and a new 3x1
        /// offset.
        /// </summary>
        void BoardCallback(bool received, float[] parameterValues)
        {
            // On failure the host receives null under the IMU Guid instead of a CalibrationOutput.
            if (received)
            {
                // AHRS parameters are always integer values according to documentation
                EMatrix boardRotationMatrix = new TF();
                boardRotationMatrix = APBoardOrientationConverter.GetAHRSOrientationMatrix(
                    (AhrsOrientation)(int)(parameterValues[0]), parameterValues[1], parameterValues[2], parameterValues[3]);

                // Caching here makes later magnetometer reads and saves rotate by this matrix
                // instead of the identity.
                boardRotationMatrix_body_sensor = boardRotationMatrix;

                CalibrationOutput calibrationOutput = new CalibrationOutput(EMatrix.Eye(3), new EMatrix(3, 1), boardRotationMatrix);

                boardCallback?.Invoke(IMUGuid, calibrationOutput);
            }
            else boardCallback(IMUGuid, null);
        }

        public void GetMagneticDeclination(IComplexSensor board, Action<Guid, double> onReceiveCallback)
        {
            magneticDeclinationCallback = onReceiveCallback;
            // Only the registered IMU has a declination; every other board gets 0 at once.
            if (board.Guid == IMUGuid)
            {
                BlueROVParameters.TryRetrieveThreaded(
                    "COMPASS_DEC", 200, MagneticDeclinationCallback);
                return;
            }

            magneticDeclinationCallback(board.Guid, 0);
        }
        /// <summary>
        /// On success the stored value goes through Convert.RadToDeg before it is reported. On
        /// failure the host receives NaN, which differs from the 0 given to boards that are not the
        /// IMU.
        /// </summary>
        void MagneticDeclinationCallback(bool received, float parameterValue)
        {
            if (received)
            {
                double magneticDeclination = Convert.RadToDeg(parameterValue);
                magneticDeclinationCallback?.Invoke(IMUGuid, magneticDeclination);
            }
            else magneticDeclinationCallback(IMUGuid, double.NaN);
        }


        // Accelerometer calibration

        public void GetAccelerometerCalibrationOutput(ICalibratableAccelerometer calibratableAccelerometer, Action<Guid, CalibrationOutput> onReceiveCallback)    // Called from calibration host
        {
            // Accelerometer 1 is checked first. A Guid that matches neither sensor returns without
            // calling onReceiveCallback, so the host gets no reply.
            if (calibratableAccelerometer.Guid == accelerometer1Guid)
            {
                accelerometer1Callback = onReceiveCallback;
                // The name order fixes the indices Accelerometer1Callback reads: offsets at 0 to 2
                // and scales at 3 to 5.
                BlueROVParameters.TryRetrieveMultipleThreaded(
                    new string[] { "INS_ACCOFFS_X", "INS_ACCOFFS_Y", "INS_ACCOFFS_Z", "INS_ACCSCAL_X", "INS_ACCSCAL_Y", "INS_ACCSCAL_Z" },
                    200, Accelerometer1Callback);
                return;
            }

            if (calibratableAccelerometer.Guid == accelerometer2Guid)
            {
                accelerometer2Callback = onReceiveCallback;
                BlueROVParameters.TryRetrieveMultipleThreaded(
                    new string[] { "INS_ACC2OFFS_X", "INS_ACC2OFFS_Y", "INS_ACC2OFFS_Z", "INS_ACC2SCAL_X", "INS_ACC2SCAL_Y", "INS_ACC2SCAL_Z" },
                    200, Accelerometer2Callback);
                return;
            }
        }
        /// <summary>
        /// Offsets are negated here and negated again in SaveAccelerometerCalibrationOutput, so
        /// they round-trip: a stored INS_ACCOFFS_X of 0.5 becomes an offset of -0.5 here and is
        /// written back as 0.5. Scales fill only the diagonal, so the matrix does not depend on
        /// fill order. Nothing is invoked when received is false.
        /// </summary>
        void Accelerometer1Callback(bool received, float[] parameterValues)
        {
            if (received)
            {
                float offset_x = -parameterValues[0];
                float offset_y = -parameterValues[1];
                float offset_z = -parameterValues[2];

                float cal_x = parameterValues[3];
                float cal_y = parameterValues[4];
                float cal_z = parameterValues[5];

                CalibrationOutput calibrationOutput = new CalibrationOutput(
                    new EMatrix(3, 3) { cal_x, 0, 0, 0, cal_y, 0, 0, 0, cal_z },
                    new EMatrix(3, 1) { offset_x, offset_y, offset_z });
                accelerometer1Callback?.Invoke(Guid.Empty, calibrationOutput);
            }
        }
        /// <summary>
        /// Same mapping as Accelerometer1Callback, applied to the second accelerometer's parameter
        /// set.
        /// </summary>
        void Accelerometer2Callback(bool received, float[] parameterValues)
        {
            if (received)
            {
                float offset_x = -parameterValues[0];
                float offset_y = -parameterValues[1];
                float offset_z = -parameterValues[2];

                float cal_x = parameterValues[3];
                float cal_y = parameterValues[4];
                float cal_z = parameterValues[5];

                CalibrationOutput calibrationOutput = new CalibrationOutput(
                    new EMatrix(3, 3) { cal_x, 0, 0, 0, cal_y, 0, 0, 0, cal_z },
                    new EMatrix(3, 1) { offset_x, offset_y, offset_z });
                accelerometer2Callback?.Invoke(Guid.Empty, calibrationOutput);
            }
        }


        // Gyroscope calibration

        public void GetGyroscopeCalibrationOutput(ICalibratableGyroscope calibratableGyroscope, Action<Guid, CalibrationOutput> onReceiveCallback)       // Called from calibration host
        {
            // Gyroscopes carry offsets only, three parameters each. Guids that match neither
            // gyroscope get no reply.
            if (calibratableGyroscope.Guid == gyroscope1Guid)
            {
                gyroscope1Callback = onReceiveCallback;
                BlueROVParameters.TryRetrieveMultipleThreaded(
                    new string[] { "INS_GYROFFS_X", "INS_GYROFFS_Y", "INS_GYROFFS_Z"},
                    200, Gyroscope1Callback);
                return;
            }

            if (calibratableGyroscope.Guid == gyroscope2Guid)
            {
                gyroscope2Callback = onReceiveCallback;
                BlueROVParameters.TryRetrieveMultipleThreaded(
                    new string[] { "INS_GYR2OFFS_X", "INS_GYR2OFFS_Y", "INS_GYR2OFFS_Z" },
                    200, Gyroscope2Callback);

                return;
            }
        }
        /// <summary>
        /// Offsets are negated as for the accelerometers. The calibration matrix is the identity
        /// because no gyroscope scale parameters are read. Nothing is invoked on failure.
        /// </summary>
        void Gyroscope1Callback(bool received, float[] parameterValues)
        {
            if (received)
            {
                float offset_x = -parameterValues[0];
                float offset_y = -parameterValues[1];
                float offset_z = -parameterValues[2];

                CalibrationOutput calibrationOutput = new CalibrationOutput(
                    EMatrix.Eye(3),
                    new EMatrix(3, 1) { offset_x, offset_y, offset_z });
                gyroscope1Callback?.Invoke(Guid.Empty, calibrationOutput);
            }
        }
        /// <summary>
        /// Same mapping as Gyroscope1Callback, for the second gyroscope.
        /// </summary>
        void Gyroscope2Callback(bool received, float[] parameterValues)
        {
            if (received)
            {
                float offset_x = -parameterValues[0];
                float offset_y = -parameterValues[1];
                float offset_z = -parameterValues[2];

                CalibrationOutput calibrationOutput = new CalibrationOutput(
                    EMatrix.Eye(3),
                    new EMatrix(3, 1) { offset_x, offset_y, offset_z }
                    );
                gyroscope2Callback?.Invoke(Guid.Empty, calibrationOutput);
            }
        }

        // Magnetometer calibration

        public void GetMagnetometerCalibrationOutput(ICalibratableMagnetometer calibratableMagnetometer, Action<Guid, CalibrationOutput> onReceiveCallback)      // Called from calibration host
        {
            // Nine values per compass, requested in the order CreateMagnetometersCalibration
            // indexes them: offsets, then diagonal terms, then off-diagonal terms.
            if (calibratableMagnetometer.Guid == magnetometerGuid)
            {
                magnetometerCallback = onReceiveCallback;
                BlueROVParameters.TryRetrieveMultipleThreaded(
                    new string[] { "COMPASS_OFS_X", "COMPASS_OFS_Y", "COMPASS_OFS_Z",
                    "COMPASS_DIA_X", "COMPASS_DIA_Y", "COMPASS_DIA_Z",
                    "COMPASS_ODI_X", "COMPASS_ODI_Y", "COMPASS_ODI_Z" },
                    200, MagnetometerCallback);
                return;
            }

            // The electric compass uses the second compass parameter set and replies through
            // CompassCallback.
            if (calibratableMagnetometer.Guid == elCompassGuid)
            {
                elCompassCallback = onReceiveCallback;
                BlueROVParameters.TryRetrieveMultipleThreaded(
                    new string[] { "COMPASS_OFS2_X", "COMPASS_OFS2_Y", "COMPASS_OFS2_Z",
                    "COMPASS_DIA2_X", "COMPASS_DIA2_Y", "COMPASS_DIA2_Z",
                    "COMPASS_ODI2_X", "COMPASS_ODI2_Y", "COMPASS_ODI2_Z" },
                    200, CompassCallback);


                return;
            }
        }
        /// <summary>
        /// A failed read invokes nothing; a success is reported under magnetometerGuid.
        /// </summary>
        void MagnetometerCallback(bool received, float[] parameterValues)
        {
            if (received)
            {
                // Convert parameters into calibration
                CalibrationOutput calibration = CreateMagnetometersCalibration(parameterValues);
                magnetometerCallback?.Invoke(magnetometerGuid, calibration);
            }
        }
        void CompassCallback(bool received, float[] parameterValues)
        {
            if (received)
            {
                CalibrationOutput calibration = CreateMagnetometersCalibration(parameterValues);
                elCompassCallback?.Invoke(elCompassGuid, calibration);
            }
        }

        // Save parameters
        public bool SaveBoardOrientation(EMatrix rotationMatrix, IComplexSensor board = null)
        {
            // Cached first, so later magnetometer reads and saves rotate by this matrix even
            // before the vehicle reports it back.
            boardRotationMatrix_body_sensor = rotationMatrix;
            Convert.SO3ToEuler(boardRotationMatrix_body_sensor, out double rollDeg, out double pitchDeg, out double yawDeg);

            // The orientation code is fixed at 100. Angles are rounded to whole degrees with
            // Math.Round, which rounds halves to even: 12.6 gives 13, 2.5 gives 2 and 3.5 gives 4.
            // The board argument is not consulted, and the method returns true regardless.
            BlueROVParameters.Set("AHRS_ORIENTATION", 100, MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);
            BlueROVParameters.Set("AHRS_CUSTOM_ROLL", (int)Math.Round(rollDeg), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);
            BlueROVParameters.Set("AHRS_CUSTOM_PIT", (int)Math.Round(pitchDeg), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);
            BlueROVParameters.Set("AHRS_CUSTOM_YAW", (int)Math.Round(yawDeg), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);
            return true;
        }
        public bool SaveMagneticDeclination(double magneticDeclination, IComplexSensor board)
        {
            // Only the registered IMU accepts a declination; any other board returns false without
            // writing. The loops wrap the angle into -180..180 degrees, so 190 becomes -170 and
            // -200 becomes 160, while exactly 180 and -180 stay as they are.
            if (board.Guid == IMUGuid)
            {
                while (magneticDeclination > 180) magneticDeclination -= 360.0;
                while (magneticDeclination < -180) magneticDeclination += 360.0;

                // The wrapped degree value passes through Convert.DegToRad and is stored as a
                // 32-bit float.
                BlueROVParameters.Set(
                       "COMPASS_DEC", (float)Convert.DegToRad(magneticDeclination), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                return true;
            }
            return false; // Not supported



        }

        public bool SaveAccelerometerCalibrationOutput(ICalibratableAccelerometer calibratableAccelerometer)
        {
            // Offsets are negated to undo the negation in Accelerometer1Callback. Only the
            // diagonal of CalibrationMatrix is stored, so any off-diagonal terms are dropped.
            if (calibratableAccelerometer.Guid == accelerometer1Guid)
            {

                BlueROVParameters.Set(
                    "INS_ACCOFFS_X", (float)(-calibratableAccelerometer.Calibration.Offset[0, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACCOFFS_Y", (float)(-calibratableAccelerometer.Calibration.Offset[1, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACCOFFS_Z", (float)(-calibratableAccelerometer.Calibration.Offset[2, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACCSCAL_X", (float)(calibratableAccelerometer.Calibration.CalibrationMatrix[0, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACCSCAL_Y", (float)(calibratableAccelerometer.Calibration.CalibrationMatrix[1, 1]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACCSCAL_Z", (float)(calibratableAccelerometer.Calibration.CalibrationMatrix[2, 2]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);

                // Only accelerometer 1 also pushes its RotationMatrix as the board orientation,
                // which updates the cached rotation and the AHRS parameters. Accelerometer 2
                // writes its six values only.
                SaveBoardOrientation(calibratableAccelerometer.Calibration.RotationMatrix);
                return true;
            }

            if (calibratableAccelerometer.Guid == accelerometer2Guid)
            {
                BlueROVParameters.Set(
                    "INS_ACC2OFFS_X", (float)(-calibratableAccelerometer.Calibration.Offset[0, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACC2OFFS_Y", (float)(-calibratableAccelerometer.Calibration.Offset[1, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACC2OFFS_Z", (float)(-calibratableAccelerometer.Calibration.Offset[2, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACC2SCAL_X", (float)(calibratableAccelerometer.Calibration.CalibrationMatrix[0, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACC2SCAL_Y", (float)(calibratableAccelerometer.Calibration.CalibrationMatrix[1, 1]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_ACC2SCAL_Z", (float)(calibratableAccelerometer.Calibration.CalibrationMatrix[2, 2]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                return true;

            }

            return false; // Not supported
        }

        public bool SaveGyroscopeCalibrationOutput(ICalibratableGyroscope calibratableGyroscope)
        {
            // Only the offsets are written, negated to mirror Gyroscope1Callback; the gyroscope's
            // calibration matrix is not saved.
            if (calibratableGyroscope.Guid == gyroscope1Guid)
            {
                BlueROVParameters.Set(
                    "INS_GYROFFS_X", (float)(-calibratableGyroscope.Calibration.Offset[0, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_GYROFFS_Y", (float)(-calibratableGyroscope.Calibration.Offset[1, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_GYROFFS_Z", (float)(-calibratableGyroscope.Calibration.Offset[2, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);

                return true;
            }

            if (calibratableGyroscope.Guid == gyroscope2Guid)
            {
                BlueROVParameters.Set(
                    "INS_GYR2OFFS_X", (float)(-calibratableGyroscope.Calibration.Offset[0, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_GYR2OFFS_Y", (float)(-calibratableGyroscope.Calibration.Offset[1, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set(
                    "INS_GYR2OFFS_Z", (float)(-calibratableGyroscope.Calibration.Offset[2, 0]),
                    MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);

                return true;
            }

            return false; // Not supported
        }

        public bool SaveMagnetometerCalibrationOutput(ICalibratableMagnetometer calibratableMagnetometer)
        {
            // The calibration is rotated as R * C * R.t() and R * offset, with R the cached
            // rotation. This is the inverse of the R.t() * C * R and R.t() * offset applied in
            // CreateMagnetometersCalibration. So when R is a rotation, with R.t() * R equal to the
            // identity, a read followed by a save returns the same numbers.
            CalibrationOutput calibration = calibratableMagnetometer.Calibration;
            // Without a cached board orientation, sensor coordinates are taken as body coordinates.
            EMatrix toApplicationBodyCoordinates = boardRotationMatrix_body_sensor ?? EMatrix.Eye(3);
            // Convert calibration from sensor coordinates to application body coordinates.
            CalibrationOutput calibrationInBodyCoordinates = new CalibrationOutput(
                toApplicationBodyCoordinates * calibration.CalibrationMatrix * toApplicationBodyCoordinates.t(),
                toApplicationBodyCoordinates * calibration.Offset);


            if (calibratableMagnetometer.Guid == magnetometerGuid)
            {
                // Primary offsets are cast to int, which truncates toward zero: 12.7 becomes 12
                // and -12.7 becomes -12.
                BlueROVParameters.Set("COMPASS_OFS_X", (int)(calibrationInBodyCoordinates.Offset[0, 0]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);
                BlueROVParameters.Set("COMPASS_OFS_Y", (int)(calibrationInBodyCoordinates.Offset[1, 0]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);
                BlueROVParameters.Set("COMPASS_OFS_Z", (int)(calibrationInBodyCoordinates.Offset[2, 0]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);

                BlueROVParameters.Set("COMPASS_DIA_X", (float)(calibrationInBodyCoordinates.CalibrationMatrix[0, 0]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_DIA_Y", (float)(calibrationInBodyCoordinates.CalibrationMatrix[1, 1]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_DIA_Z", (float)(calibrationInBodyCoordinates.CalibrationMatrix[2, 2]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                // Only the upper triangle [0,1], [0,2], [1,2] is written, matching the symmetric
                // layout CreateMagnetometersCalibration rebuilds from these three values.
                BlueROVParameters.Set("COMPASS_ODI_X", (float)(calibrationInBodyCoordinates.CalibrationMatrix[0, 1]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_ODI_Y", (float)(calibrationInBodyCoordinates.CalibrationMatrix[0, 2]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_ODI_Z", (float)(calibrationInBodyCoordinates.CalibrationMatrix[1, 2]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_USE", (int)1, MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                return true;
            }

            if (calibratableMagnetometer.Guid == elCompassGuid)
            {
                // The second compass follows the same layout, with offsets passed as float under
                // the INT16 type tag, and COMPASS_USE2 is set to 1 at the end.
                BlueROVParameters.Set("COMPASS_OFS2_X", (float)(calibrationInBodyCoordinates.Offset[0, 0]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);
                BlueROVParameters.Set("COMPASS_OFS2_Y", (float)(calibrationInBodyCoordinates.Offset[1, 0]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);
                BlueROVParameters.Set("COMPASS_OFS2_Z", (float)(calibrationInBodyCoordinates.Offset[2, 0]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT16);

                BlueROVParameters.Set("COMPASS_DIA2_X", (float)(calibrationInBodyCoordinates.CalibrationMatrix[0, 0]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_DIA2_Y", (float)(calibrationInBodyCoordinates.CalibrationMatrix[1, 1]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_DIA2_Z", (float)(calibrationInBodyCoordinates.CalibrationMatrix[2, 2]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_ODI2_X", (float)(calibrationInBodyCoordinates.CalibrationMatrix[0, 1]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_ODI2_Y", (float)(calibrationInBodyCoordinates.CalibrationMatrix[0, 2]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_ODI2_Z", (float)(calibrationInBodyCoordinates.CalibrationMatrix[1, 2]), MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
                BlueROVParameters.Set("COMPASS_USE2", (int)1, MAVLink.MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                return true;
            }

            return false; // Not supported

        }

        /// <summary>
        /// Expects nine values: offsets at 0 to 2, the diagonal at 3 to 5, and the xy, xz and yz
        /// terms at 6 to 8. The off-diagonal terms are mirrored into a symmetric matrix, so the
        /// result does not depend on row or column fill order. Offsets are taken as stored, not
        /// negated as on the accelerometer and gyroscope paths.
        /// </summary>
        CalibrationOutput CreateMagnetometersCalibration(float[] parameters_b)
        {
            float offset_x = parameters_b[0];
            float offset_y = parameters_b[1];
            float offset_z = parameters_b[2];
            float c_x_x = parameters_b[3];
            float c_y_y = parameters_b[4];
            float c_z_z = parameters_b[5];
            float c_x_y = parameters_b[6];
            float c_x_z = parameters_b[7];
            float c_y_z = parameters_b[8];

            CalibrationOutput calibrationInSensorCoordinates = new CalibrationOutput(
                new EMatrix(3, 3) { c_x_x, c_x_y, c_x_z, c_x_y, c_y_y, c_y_z, c_x_z, c_y_z, c_z_z },
                new EMatrix(3, 1) { offset_x, offset_y, offset_z }
                );

            // Without a cached board orientation, sensor coordinates are taken as body coordinates.
            EMatrix sensorToBody = boardRotationMatrix_body_sensor ?? EMatrix.Eye(3);

            // Multiplying by sensorToBody.t() on the left and sensorToBody on the right keeps the
            // symmetric matrix symmetric. With no cached rotation both factors are the identity
            // and the values pass through unchanged.
            CalibrationOutput bodyCalibration = new CalibrationOutput(
                sensorToBody.t() * calibrationInSensorCoordinates.CalibrationMatrix * sensorToBody,
                sensorToBody.t() * calibrationInSensorCoordinates.Offset);
            return bodyCalibration;
        }
    }
}
