using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Rate_Handling;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using System;
namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
    /// <summary>
    /// Holds a heading relative to a wall seen by the forward sonar. The wall angle is atan of the
    /// measured slope, fused with the yaw rate by a scalar Kalman filter, and a PID controller then
    /// drives that angle toward angleReference.
    /// </summary>
    class WallFacingController : BaseBasicController
    {
        public override BasicControllerType ControllerType => BasicControllerType.HeadingCorrection;


        /// <summary>
        /// The different parameters of the controller
        /// </summary>
        private ControllerParameters<WallFacingParameter> parameters = new WallFacingParameters<WallFacingParameter>();

        /// <summary>
        /// The different parameters that the  controller has
        /// </summary>
        private enum WallFacingParameter
        {
            Prop,
            Inte,
            Deri,
            FMax,
            FMin,
            YawGain,
            DefProp,
            DefInte,
            DefDeri
        }

        private double Kp;//Proportional gain
        private double Ki;//Integral gain
        private double Kd;//Derivative gain
        private double maxMoment;//Max force output
        private double minMoment;//Min force output

        private double previousIError;//Storing the error for the next iteration
        private double previousError; //Storing the error for the next iteration
        private double angleReference;

        bool initialized = false;

        //FLS Variables
        private double filterState;
        private DateTime lastFLSuPdate;
        /// <summary>
        /// Gyro noise scaled by the square root of the 40 Hz rate; its square is used as the
        /// process noise Q.
        /// </summary>
        double sigma_gyro = 0.005 * Math.Sqrt(40);

        //Filter parameters
        private double P, K, R, Q;
        private double F = 1;
        /// <summary>
        /// G = 0.025 matches one 40 Hz step, so the yaw rate times G gives the angle change per
        /// call.
        /// </summary>
        private double G = 0.025;
        private double H = 1;

        /// <summary>
        /// A large initial variance makes the first correction take almost all of the measurement.
        /// </summary>
        private const double P0 = 1000;

        /// <summary>
        /// Initalizes a new instance of the <see cref="WallFacingController"/> class.
        /// </summary>
        public WallFacingController(ROVStatus status, ROVControlState controlState) : base(status, controlState)
        {
            InitializeControlParameters();
            Reset();
        }

        private bool InitializeControlParameters()
        {
            //Set gains according to the parameters that are saved.
            Kp = parameters.GetParameter(WallFacingParameter.Prop);
            Ki = parameters.GetParameter(WallFacingParameter.Inte);
            Kd = parameters.GetParameter(WallFacingParameter.Deri);

            //Set clamps on output
            minMoment = parameters.GetParameter(WallFacingParameter.FMin);
            maxMoment = parameters.GetParameter(WallFacingParameter.FMax);

            return true;
        }

        //in rad
        private void InitializeFilter(double measurement)
        {  
            filterState = measurement;
            P = P0;
            Q = sigma_gyro * sigma_gyro; //System noise
            R = Utility.Convert.DegToRad(1) * Utility.Convert.DegToRad(1); //Measurement noise

            initialized = true;
            // Recording the update time prevents the same sonar sample from being applied again as
            // a correction.
            lastFLSuPdate = status.LatestFLSUpdateReceived;
        }

        private void FilterCorrector(double measurement)
        {
            // Scalar Kalman gain K = P / (P + R) with H = 1. With P = 1000 and R of about 3e-4, K
            // is about 1, so the state becomes the measurement.
            K = P * H * (1/(H * P * H + R)); //Update kalman gain
            double correctedState = filterState + K * (measurement - H * filterState);
            // Joseph-form covariance update, which keeps P non-negative despite rounding.
            double correctedP = (1-K*H) * P * (1-K*H) + K * R * K;

            filterState = correctedState * F;
            P = F * correctedP * F;
            lastFLSuPdate = status.LatestFLSUpdateReceived;
        }

        private void FilterUpdate(double update)
        {
            // The yaw rate is subtracted because the wall angle turns opposite to the vehicle's
            // heading.
            filterState -= G * update; //Prediction update
            P = P + Q;
        }

        /// <summary>
        /// Clearing initialized forces the next valid slope reading to re-seed the state.
        /// </summary>
        private void ResetFilter()
        {
            P = P0;
            initialized = false;
        }

        /// <summary>
        /// Gets the wrench output.
        /// </summary>
        /// <returns>Wrench.</returns>
        public override Wrench Control()
        {
            IFLSSource distance = (IFLSSource)DistanceHandler.GetDistanceSource();

            // Without a slope reading no moment is produced, and filter and PID state stay
            // unchanged.
            if (!distance.SlopeAvailable)
                return ZeroWrench;

            // Converts the slope into an angle in radians within plus or minus pi/2.
            double currentPsi = Math.Atan(distance.Slope);

            if (!initialized)// Initialize filter
            {
                // A NaN slope cannot seed the filter, so no moment is output until a real reading
                // arrives.
                if (!double.IsNaN(currentPsi))
                {
                    InitializeFilter(currentPsi);
                }                
                else
                {
                    return ZeroWrench;
                }
            }          

            // Corrects only when a new sonar sample has arrived; otherwise the filter runs on
            // prediction alone.
            if (lastFLSuPdate != status.LatestFLSUpdateReceived && !double.IsNaN(currentPsi))  //Corrector
            {
                FilterCorrector(currentPsi);
            }

            double psiRate = RateHandler.GetRateSource().Z;
            // The prediction runs on every call, so the filter assumes calls at the 40 Hz implied
            // by G.
            FilterUpdate(psiRate);

            double filteredPsi = filterState;

            double psiError = Utility.Convert.DegToRad(angleReference) - filteredPsi;// Set point - Current Point

            if (Math.Abs(psiError) > Math.PI) //Find smallest difference
            {
                psiError -= 2 * Math.PI * Math.Sign(psiError);
            }

            // This overload also takes the previous error and uses Ki unscaled, unlike pitch and
            // roll.
            double moment = PID(psiError,
                                psiRate,
                                ref previousIError,
                                ref previousError,
                                Kp,
                                Ki,
                                Kd,
                                maxMoment,
                                minMoment);

            // The yaw moment goes in row 2 of the wrench.
            return new Wrench(new EMatrix(6, 1)
            {
                0,
                0,
                moment,
                0,
                0,
                0,
            });
        }

        /// <summary>
        /// Updates the specified object. If the object is a string, it will update the PID settings with the 
        /// next object being the 
        /// </summary>
        /// <param name="update">The object containing the new PID settings</param>
        /// <returns>The requested value, or null</returns>
        public override object Update(object update)
        {

            if (update is object[])
            {
                object[] updateData = update as object[];
                string updateKey = updateData[0] as string;

                if (updateKey != null)
                {
                    switch (updateKey)
                    {
                        case "alpha":
                            return Kp / parameters.GetParameter(WallFacingParameter.DefProp);
                        case "t200tuning":
                            if ((bool)updateData[1]) //The T200 tuning setting is activated
                            {
                                parameters = new WallFacing200Parameters<WallFacingParameter>();
                            }
                            else//The T200 tuning setting is deactivated
                            {
                                parameters = new WallFacingParameters<WallFacingParameter>();
                            }
                            InitializeControlParameters();
                            break;
                    }
                }
                else
                {
                    char updateType = (char)updateData[0];
                    double stepSize = (double)updateData[1];

                    //Update control parameters. This is done with a value in the entire interval [-Inf,Inf]
                    if (updateType == '+')
                    {
                        angleReference += stepSize;
                    }
                    else if (updateType == '-')
                    {
                        angleReference -= stepSize;
                    }
                    //  YawGain - Manual update is made relative to the ROV-operators preference. Alpha [0:1][0.5 is default]
                    else if (updateType == 'A')
                    {
                        double alpha = (double)updateData[2];
                        Kp = alpha * parameters.GetParameter(WallFacingParameter.DefProp);
                        double k = 0.2 * (alpha - 0.5) + 0.9;  // 0.2 is hardcoded max difference from default
                        Ki = k * parameters.GetParameter(WallFacingParameter.DefInte);
                        k = 0.7 * (alpha - 0.5) + 0.65;   // 0.7 is hardcoded max difference from default
                        Kd = k * parameters.GetParameter(WallFacingParameter.DefDeri);

                        ControllerParameterWriter.Write(parameters.GetControllerName(), WallFacingParameter.Prop.ToString(), Kp);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WallFacingParameter.Inte.ToString(), Ki);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WallFacingParameter.Deri.ToString(), Kd);
                    }
                    else if (updateType == 'T')
                    {
                        // Sets the raw gains directly; these are not saved, so the next
                        // InitializeControlParameters call replaces them.
                        Kp = (double)updateData[1]; // Same as the Set PID in the other controllers
                        Ki = (double)updateData[2];
                        Kd = (double)updateData[3];
                    }
                }
            }
            else if (update is bool)
            {
                //Do nothing
            }
            else if (update is double)
            {
                angleReference = (double)update;
            }
            return null;
        }

        /// <summary>
        /// Resets the controller
        /// </summary>
        public override void Reset()
        {
            angleReference = 0;
            ResetFilter();
        }

        /// <summary>
        /// Activates the Basic Controller (Sets it ready to be control the ROV)
        /// </summary>
        public override bool Activate()
        {
            // Reset already zeroes angleReference and the filter; integral and previous error are
            // cleared here.
            Reset();
            angleReference = 0;
            previousIError = 0;
            previousError = 0;

            controlState.MotorState.YawControlled = true; 
            

            return base.Activate();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            controlState.ModeState.HeadingAssistOn = false;
        }
    }
}
