using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Rate_Handling;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using System;
namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
    /// <summary>
    /// This controller is able to control the roll state of the ROV to fit a desired reference value.
    /// </summary>
    class RollController : BaseBasicController
    {
        public override BasicControllerType ControllerType => BasicControllerType.Roll;

        /// <summary>
        /// The different parameters of the roll controller
        /// </summary>
        private ControllerParameters<RollParameter> parameters = new RollParameters<RollParameter>();

        /// <summary>
        /// The different parameters that the roll controller has
        /// </summary>
        private enum RollParameter
        {
            Prop,
            Inte,
            Deri,
            FMax,
            FMin,
            RollGain,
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

        private double rollReference;

        /// <summary>
        /// A clock to make the ROVs roll change its set point as the
        /// time passes, giving a smooth rolling motion
        /// </summary>
        private ROvClock clock;

        /// <summary>
        /// The set point step size of the ROVs roll.
        /// (Measured in degrees)
        /// </summary>
        private const double DefaultStepSize = 2.0;

        /// <summary>
        /// The default rate of the ROVs roll value. (Measured in Hz)
        /// </summary>
        private const double DefaultRate = 1.0;

        /// <summary>
        /// The interval between set point steps at full stick, one step per 1/DefaultRate seconds.
        /// </summary>
        private const int DefaultStepStepRateInMS = (int)(1000 / DefaultRate);

        /// <summary>
        /// A stick axis at full deflection (the gamepad's range).
        /// </summary>
        private const double MaxAxisValue = 1000;

        /// <summary>
        /// The period the vehicle loop runs the controllers at (seconds).
        /// </summary>
        private const double DefaultControlLoopTimestepInS = ROV.SampleTime;
        private bool isLocked;
        private double maxRollReference;

        /// <summary>
        /// Initalizes a new instance of the <see cref="RollController"/> class.
        /// </summary>
        public RollController(ROVStatus status, ROVControlState controlState):base(status, controlState)
        {
            // Unlike pitch, roll applies no input filter, so no filter state needs seeding here.
            this.rollReference = 0;
            InitializeControlParameters();
            maxRollReference = 45;
            clock = new ROvClock();
        }

        /// <summary>
        /// Copies the saved gains and output clamps into fields; it must be rerun after the
        /// parameter set is replaced.
        /// </summary>
        private bool InitializeControlParameters()
        {
            //Set gains according to the parameters that are saved.
            Kp = parameters.GetParameter(RollParameter.Prop);
            Ki = parameters.GetParameter(RollParameter.Inte);
            Kd = parameters.GetParameter(RollParameter.Deri);

            //Set clamps on output
            minMoment = parameters.GetParameter(RollParameter.FMin);
            maxMoment = parameters.GetParameter(RollParameter.FMax);

            return true;
        }

        /// <summary>
        /// Advances the roll set point from the joystick in degrees and keeps it within plus or
        /// minus maxRollReference.
        /// </summary>
        private double CalculateRollReference()
        {
            //Get value of joystick axis
            double gainValue;
            if (gamepadState.JoystickGain.IsUniversalGain)
            {
                gainValue = gamepadState.AxisValues[JoystickAxis.Roll] / gamepadState.JoystickGain.Universal;
            }
            else
            {
                // Normalising by the gain lets the deadband of 5 apply on a gain-independent
                // scale.
                gainValue = gamepadState.AxisValues[JoystickAxis.Roll] / gamepadState.JoystickGain.Gains[JoystickAxis.Roll];
            }
            //Define the deadband
            double rollDeadband = 5;
            //Check if the axis input overrides the deadband
            bool isInDeadband = Math.Abs(gainValue) < rollDeadband;
            int msRate = DefaultStepStepRateInMS;//in ms
            if (!isInDeadband)
            {
                // The step interval shrinks as deflection grows and is clamped to between 1 ms and
                // the default.
                msRate = (int)(DefaultStepStepRateInMS * (MaxAxisValue / Math.Abs(gainValue)));
                msRate = (int)Utility.Clamp(msRate, 1, DefaultStepStepRateInMS);
            }

            if (clock.Tic(msRate))
            {
                if (!isInDeadband && !isLocked)
                {
                    // Steps of 2 degrees times the roll gain are taken only on clock ticks outside
                    // the deadband and while unlocked.
                    rollReference += DefaultStepSize * gamepadState.JoystickGain.Gains[JoystickAxis.Roll] * Math.Sign(gainValue);
                }
            }


            // Only one 360-degree wrap is removed per call, and the clamp below then applies.
            if (Math.Abs(rollReference) >= 360)
            {
                rollReference -= 360 * Math.Sign(rollReference);
            }
            if (Math.Abs(rollReference) > Math.Abs(maxRollReference))
            {
                rollReference = Math.Abs(maxRollReference) * Math.Sign(rollReference);
            }
            return rollReference;
        }

        /// <summary>
        /// Second-order-style recursive filter: output = 0.8462 * previous output + 0.07692 *
        /// (input + previous input). Its DC gain is 2 * 0.07692 / (1 - 0.8462), which is about 1.0.
        /// </summary>
        private double RollInputFilter(double rollReference, ref double previousRollReference, ref double previousOutput)
        {
            double gain = 0.07692;
            double LaprayCoefficient = 0.8462;
            double output = LaprayCoefficient * previousOutput + gain * (rollReference + previousRollReference);
            previousRollReference = rollReference; // <-- here we update the state
            previousOutput = output;
            return output;
        }

        /// <summary>
        /// Gets the wrench output.
        /// </summary>
        /// <returns>The wrench.</returns>
        public override Wrench Control()
        {
            IAttitudeSource a = AttitudeHandler.GetAttitudeSource();
            IRateSource r = RateHandler.GetRateSource();

            double rollError;
            double rollRate;
            if (!RateHandler.RatesAvailable || !AttitudeHandler.MotionAvailable)
            {
                rollError = 0;
                rollRate = 0;
            }
            else
            {
                double currentRollRads = Utility.Convert.DegToRad(a.Roll);
                // The X rate is the derivative input for roll.
                rollRate = r.X;

                double angleReference = CalculateRollReference();
                // Maps references above 180 degrees into the negative range before comparing them
                // with the measured roll.
                if (angleReference > 180)
                    angleReference = angleReference - 360;

                rollError = Utility.Convert.DegToRad(angleReference) - currentRollRads;// Set point - Current Point
                // Wraps the error into plus or minus pi, so a target of 170 degrees from a
                // measured -170 degrees gives -20 degrees, not 340 degrees.
                if (Math.Abs(rollError) > Math.PI) //Find smallest difference
                {
                    rollError -= 2 * Math.PI * Math.Sign(rollError);
                }
            }
            // Ki is divided by the loop timestep, as in pitch, so the saved Ki is per timestep.
            double moment = PID(rollError,
                                rollRate,
                                ref previousIError,
                                Kp,
                                Ki / DefaultControlLoopTimestepInS,
                                Kd,
                                maxMoment,
                                minMoment);

            // Roll moment goes in row 0; the elements are appended in row order.
            EMatrix temp = new EMatrix(6, 1);
            temp.Add(moment);
            temp.Add(0);
            temp.Add(0);
            temp.Add(0);
            temp.Add(0);
            temp.Add(0);


            // Publishes the rounded, unfiltered reference after the moment is computed.
            controlState.ModeState.RollReference = Math.Round(rollReference, 0);
            return new Wrench(temp);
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
                            return Kp / parameters.GetParameter(RollParameter.DefProp);
                        case "t200tuning":
                            if ((bool)updateData[1]) //The T200 tuning setting is activated
                            {
                                parameters = new Roll200Parameters<RollParameter>();
                            }
                            else//The T200 tuning setting is deactivated
                            {
                                parameters = new RollParameters<RollParameter>();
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
                        // These steps bypass the lock and the clamp until the next
                        // CalculateRollReference call.
                        rollReference += stepSize;
                    }
                    else if (updateType == '-')
                    {
                        rollReference -= stepSize;
                    }

                    //  RollGain - Manual update is made relative to the ROV-operators preference. Alpha [0:1][0.5 is default]
                    else if (updateType == 'A')
                    {
                        double alpha = (double)updateData[2];
                        // Alpha 0.5 gives Kp at its default, Ki at 0.9 times its default and Kd at
                        // 0.65 times its default.
                        Kp = alpha * parameters.GetParameter(RollParameter.DefProp);
                        double k = 0.2 * (alpha - 0.5) + 0.9;  // 0.2 is hardcoded max difference from default
                        Ki = k * parameters.GetParameter(RollParameter.DefInte);
                        k = 0.7 * (alpha - 0.5) + 0.65;   // 0.7 is hardcoded max difference from default
                        Kd = k * parameters.GetParameter(RollParameter.DefDeri);

                        ControllerParameterWriter.Write(parameters.GetControllerName(), RollParameter.Prop.ToString(), Kp);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), RollParameter.Inte.ToString(), Ki);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), RollParameter.Deri.ToString(), Kd);
                    }
                    else if (updateType == 'M')
                    {
                        maxRollReference = (double)updateData[2];
                    }
                }
            }
            else if (update is bool)
            {
                isLocked = (bool)update;
            }
            else if (update is double)
            {
                // Direct references are stored unclamped; CalculateRollReference clamps them on
                // the next control cycle.
                rollReference = (double)update;
            }
            return null;
        }

        /// <summary>
        /// Resets the controller
        /// </summary>
        public override void Reset()
        {
            //Do nothing.
        }

        /// <summary>
        /// Activates the Basic Controller (Sets it ready to be control the ROV)
        /// </summary>
        public override bool Activate()
        {
            // Resetting the first time it is used since it is every time it gets called
            // And resetting in the constructor throws error
            rollReference = 0;
            // Clears the integral so that a previous activation does not bias the new one.
            previousIError = 0;

            //Initialzizing the state of the ROVControlState
            controlState.ModeState.RollReference = 0;
            controlState.ModeState.RollReference = rollReference;
            controlState.ModeState.RollAssistOn = true;
            controlState.MotorState.RollControlled = true;

            //Initialize the Controller Parameters
            parameters.Initialize();
            InitializeControlParameters();

            return base.Activate();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            controlState.MotorState.RollControlled = false;
            controlState.ModeState.RollAssistOn = false;
            controlState.ModeState.RollReference = double.NaN;
            isLocked = false;
            controlState.ModeState.RollAssistLocked = false;
        }
    }
}
