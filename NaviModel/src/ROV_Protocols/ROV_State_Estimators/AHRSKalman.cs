/*
 * Runs an attitude Kalman filter from repeated calls to RunAHRSKalman. Until setup succeeds, each
 * call only ticks initializationClock and, when it fires, runs Initialize, which builds the Filter
 * with gyro process noise, resets the bias estimate and runTime, and swaps in the main-cycle
 * clock. After that, each call ticks that clock, reads the shared attitude from AttitudeHandler,
 * stores heading, roll and pitch differences against the status's AHRS values, and advances
 * runTime by one 25 ms cycle. Update takes string-tagged object arrays.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.KalmanSE23;
using Alvetro.Common.Utils;
using NaviModel.ROV_Protocols.Controllers;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_State_Estimators
{
    class AHRSKalman: IUpdateable
    {
        #region Local variables
        /// <summary>
        /// Replaced in Initialize before RunAHRSKalman ever ticks it.
        /// </summary>
        ROV_Protocols.Controllers.ROvClock ROvClock = new Controllers.ROvClock();
        /// <summary>
        /// Gates setup: while initialized is false, Initialize runs only on calls where this
        /// clock's Tic returns true, including retries after a failed Init.
        /// </summary>
        ROvClock initializationClock = new Controllers.ROvClock(8);
        private ROVStatus status;
        private readonly SensorPayload payload;
        private CompositeSensor correctionSensors;
        private Filter ahrsFilter;

        private EMatrix gyroBiasEstimate_body;
        /// <summary>
        /// Set in Initialize to sqrt(3/4) × RateOfBiasDrift ≈ 0.866 × 0.017453 ≈ 0.015115.
        /// </summary>
        private double iBiasFeedbackGain;
        
        const double RateOfBiasDrift = 0.0174532925;// rad/s
        const double InitializationTime = 15.0;
        /// <summary>
        /// Reset to 0 by each Initialize and advanced by a fixed 0.025 s per running cycle, not by
        /// measured elapsed time.
        /// </summary>
        double runTime;

        #endregion

        #region Constructor

        public AHRSKalman(ROVStatus status, SensorPayload payload)
        {
            this.status = status;
            this.payload = payload;
        }
        #endregion

        #region Timer

        const double gyroscopeNoise = 4;     // [rad/s/sqrt(Hz)].
        const string Compass1Name = "Digital Magnetometer";
        const string Compass2Name = "Electronic Compass";

        /// <summary>
        /// Becomes true only after ahrsFilter.Init returns without throwing; RunAHRSKalman and the
        /// gyro branch of Update both check it.
        /// </summary>
        bool initialized = false;
        #endregion
        private void Initialize()
        {
            ahrsFilter = new Filter();

            // process noise covariance matris Q = I * (gyro_noise * sqrt(40Hz))^2
            double gyrostd = GyroStd();
            // Eye(6) scaled by the variance gives a 6×6 diagonal Q with gyrostd² on every diagonal
            // entry and no cross terms.
            this.ahrsFilter.SetProcessNoise(EMatrix.Eye(6) * gyrostd * gyrostd);

            // Correction sensors of the Kalman Filter.
            List<Sensor> sensorList = new List<Sensor>();
            this.correctionSensors = new CompositeSensor(sensorList);

            // Setup the measurement vector.
            List<EMatrix> measure = new List<EMatrix>();

            ROvClock = new ROV_Protocols.Controllers.ROvClock(1);//main filtercycle: 40hz


            // Gyro bias estimation.
            this.gyroBiasEstimate_body = new EMatrix(3, 1);
            this.iBiasFeedbackGain = Math.Sqrt(3.0 / 4) * RateOfBiasDrift;
            this.runTime = 0.0;

            // Any exception from Init leaves initialized false, so the next firing of
            // initializationClock calls Initialize again from scratch.
            try
            {
                this.ahrsFilter.Init(EMatrix.StackY(measure), this.correctionSensors);
                initialized = true;
            }
            catch
            {
                initialized = false;
            }
        }


        /// <summary>
        /// DegToRad(gyroscopeNoise) × 1e-3 × sqrt(40) ≈ DegToRad(4) × 6.325e-3; Initialize squares
        /// this for Q.
        /// </summary>
        private double GyroStd()
        {
            return Utility.Convert.DegToRad(gyroscopeNoise) * 1e-3 * Math.Sqrt(40);
        }

        public void RunAHRSKalman()
        {
            if (!initialized)
            {
                if (initializationClock.Tic())
                {
                    this.Initialize();
                }
                // Returns even on the call that initialises, so the first regular cycle happens on
                // the next call.
                return;
            }

            ROvClock.Tic();

            #region Change TF
            var RotXP = new EMatrix(3, 3);
            RotXP.Add(1);
            RotXP.Add(0);
            RotXP.Add(0);
            RotXP.Add(0);
            RotXP.Add(Math.Cos(Math.PI));
            RotXP.Add(-Math.Sin(Math.PI));
            RotXP.Add(0);
            RotXP.Add(Math.Sin(Math.PI));
            RotXP.Add(Math.Cos(Math.PI));

            var RotYP = new EMatrix(3, 3);
            RotYP.Add(Math.Cos(Math.PI));
            RotYP.Add(0);
            RotYP.Add(Math.Sin(Math.PI));
            RotYP.Add(0);
            RotYP.Add(1);
            RotYP.Add(0);
            RotYP.Add(-Math.Sin(Math.PI));
            RotYP.Add(0);
            RotYP.Add(Math.Cos(Math.PI));

            var RotZP = new EMatrix(3, 3);
            RotZP.Add(Math.Cos(Math.PI));
            RotZP.Add(-Math.Sin(Math.PI));
            RotZP.Add(0);
            RotZP.Add(Math.Sin(Math.PI));
            RotZP.Add(Math.Cos(Math.PI));
            RotZP.Add(0);
            RotZP.Add(0);
            RotZP.Add(0);
            RotZP.Add(1);
            #endregion

            IAttitudeSource attitude = AttitudeHandler.GetAttitudeSource();
            // Plain subtraction of the status AHRS value from the shared source value, e.g. source
            // heading 10 and AHRSHeading 8 give 2.
            status.AHRSHeadingError = attitude.Heading - status.AHRSHeading;
            status.AHRSRollError = attitude.Roll - status.AHRSRoll;
            status.AHRSPitchError = attitude.Pitch - status.AHRSPitch;

            runTime = runTime + 0.025;
        }


        public object Update(object update)
        {
            // Non-array input, including null, gives null; every path here returns null.
            if (!(update is object[])) return null;
            var obj = (object[])update;

            // An empty array throws IndexOutOfRangeException here; a non-string first element
            // skips the switch.
            string str = obj[0] as string;
            if (str != null)
            {
                switch (str)
                {
                    case "acc":
                        // obj[1] must be a boxed double, or the unboxing cast throws
                        // InvalidCastException.
                        double accTs = (double)(obj[1]);
                        break;
                    case "mag":
                        double magTs = (double)(obj[1]);
                        break;
                    case "gyr":
                        // Gyro messages are dropped before reading the timestamp while setup has
                        // not succeeded.
                        if (!initialized) return null;
                        double gyrTs = (double)(obj[1]);
                        break;
                }
            }

            return null;
        }
    }
}
