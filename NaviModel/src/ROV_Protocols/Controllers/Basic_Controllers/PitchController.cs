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
    /// This controller is able to control the pitch state of the ROV to fit a desired reference value.
    /// </summary>
    class PitchController : BaseBasicController
    {
        public override BasicControllerType ControllerType => BasicControllerType.Pitch;

        /// <summary>
        /// The different parameters of the pitch controller
        /// </summary>
        private ControllerParameters<PitchParameter> parameters = new PitchParameters<PitchParameter>();

        /// <summary>
        /// The different parameters that the pitch controller has
        /// </summary>
        private enum PitchParameter
        {
            Prop,
            Inte,
            Deri,
            FMax,
            FMin,
            PitchGain,
            Deadzone,
            DefProp,
            DefInte,
            DefDeri,
            Tau
        }

        private double Kp;//Proportional gain
        private double Ki;//Integral gain
        private double Kd;//Derivative gain
        private double maxMoment;//Max force output
        private double minMoment;//Min force output        
        private double tau;//Filter time constant
        private double deadzone;
        private double previousIError;//Storing the error for the next iteration

        private double pitchReference;

        private double previousFilterState;

        /// <summary>
        /// A clock to make the ROVs pitch change its set point as the
        /// time passes, giving a smooth pitching motion
        /// </summary>
        private ROvClock clock;

        /// <summary>
        /// The set point step size of the ROVs pitch.
        /// (Measured in degrees)
        /// </summary>
        private const double DefaultStepSize = 2.0;

        /// <summary>
        /// The default rate of the ROVs pitch value. (Measured in Hz)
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
        private double maxPitchReference;

        /// <summary>
        /// Initalizes a new instance of the <see cref="PitchController"/> class.
        /// </summary>
        /// <param name="status">The status of the ROV</param>
        /// <param name="controlState">The control state of the ROV</param>
        public PitchController(ROVStatus status, ROVControlState controlState) : base(status,controlState)
        {
            InitializeControlParameters();

            this.pitchReference = 0;
            // Seeds the input filter with the measured pitch so that filtering starts from the
            // current attitude rather than from zero, avoiding a jump toward 0 degrees on the
            // first ticks.
            previousFilterState = AttitudeHandler.GetAttitudeSource().Pitch;
            maxPitchReference = 45;
            clock = new ROvClock();
        }

        /// <summary>
        /// Copies the saved gains, output clamps, filter time constant and deadzone into fields; it
        /// must be rerun whenever the parameter set is replaced, otherwise the old values stay in
        /// use.
        /// </summary>
        private bool InitializeControlParameters()
        {
            //Set gains according to the parameters that are saved.
            Kp = parameters.GetParameter(PitchParameter.Prop);
            Ki = parameters.GetParameter(PitchParameter.Inte);
            Kd = parameters.GetParameter(PitchParameter.Deri);
            //Set clamps on output
            minMoment = parameters.GetParameter(PitchParameter.FMin);
            maxMoment = parameters.GetParameter(PitchParameter.FMax);            
            tau = parameters.GetParameter(PitchParameter.Tau);
            deadzone = parameters.GetParameter(PitchParameter.Deadzone);

            return true;
        }

        /// <summary>
        /// Advances the pitch set point from the joystick and returns it in degrees, filtered when
        /// the mode state allows it; it also publishes the rounded reference to the mode state.
        /// </summary>
        private double CalculatePitchReference()
        {
            //Get value of joystick axis
            double gainValue;
            if (gamepadState.JoystickGain.IsUniversalGain)
            {
                // Dividing by the gain normalises the axis, so the deadband check below works on
                // the same scale whatever gain is selected.
                gainValue = gamepadState.AxisValues[JoystickAxis.Pitch] / gamepadState.JoystickGain.Universal;
            }
            else
            {
                gainValue = gamepadState.AxisValues[JoystickAxis.Pitch] / gamepadState.JoystickGain.Gains[JoystickAxis.Pitch];
            }

            //Define the deadband
            double pitchDeadband = 1;
            //Check if the axis input overrides the deadband
            bool isInDeadband = Math.Abs(gainValue) < pitchDeadband;
            // With the stick inside the deadband the clock still runs at the default rate, but no
            // step is applied.
            int msRate = DefaultStepStepRateInMS; //in ms
            if (!isInDeadband)
            {
                // A larger deflection gives a shorter interval, so the set point moves faster. For
                // example, with gainValue equal to half of MaxAxisValue the interval doubles and
                // is then clamped back to the default; at full deflection it equals the default.
                msRate = (int)(DefaultStepStepRateInMS * (MaxAxisValue / Math.Abs(gainValue)));
                msRate = (int)Utility.Clamp(msRate, 1, DefaultStepStepRateInMS);
            }

            // The reference only moves on clock ticks, so the rate of change depends on msRate and
            // not on how often Control is called.
            if (clock.Tic(msRate))
            {
                if (!isInDeadband && !isLocked)
                {
                    // Each step is scaled by the per-axis gain even when the universal gain was
                    // used above to normalise the input.
                    pitchReference += DefaultStepSize * gamepadState.JoystickGain.Gains[JoystickAxis.Pitch] * Math.Sign(gainValue);
                }
            }

            // A single subtraction handles only one wrap; the clamp below still bounds the result.
            if (Math.Abs(pitchReference) >= 360)
            {
                pitchReference -= 360 * Math.Sign(pitchReference);
            }
            // Limits the reference to plus or minus maxPitchReference while keeping its sign; a
            // negative maximum is treated by its magnitude.
            if (Math.Abs(pitchReference) > Math.Abs(maxPitchReference))
            {
                pitchReference = Math.Abs(maxPitchReference) * Math.Sign(pitchReference);
            }
            controlState.ModeState.PitchReference = Math.Round(pitchReference, 0);

            // Either way pitchReference itself stays unfiltered; only the returned value is
            // smoothed.
            if (controlState.ModeState.AllowPitchFiltering)
                return PitchInputFilter(pitchReference, ref previousFilterState);

            else
                return pitchReference;
        }


        /// <summary>
        /// First-order low-pass filter: alpha = 1 - exp(-dt/tau). With dt = 0.025 s and tau = 0.5
        /// s, alpha is about 0.049, so each call moves about 5% of the way toward the input. If tau
        /// is zero or negative, alpha is not a valid blend factor.
        /// </summary>
        private double PitchInputFilter(double input, ref double previousFilterState)
        {
            double dt = 1.0 / 40.0;    // This should be the actual dt, but it is assumed to be 40Hz
            double alpha = 1 - Math.Exp(-dt / tau);

            double output = (1 - alpha) * previousFilterState + alpha * input;

            previousFilterState = output; // <-- here we update the state
            return output;
        }

        /// <summary>
        /// Re-seeds the filter at the measured pitch so that a set-point jump made by an update
        /// does not ramp from a stale filter state.
        /// </summary>
        protected void ResetFilterState()
        {
            previousFilterState = AttitudeHandler.GetAttitudeSource().Pitch;
        }

        /// <summary>
        /// Gets the wrench output.
        /// </summary>
        /// <returns>The wrench.</returns>
        public override Wrench Control()
        {
            IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();
            IRateSource r = RateHandler.GetRateSource();

            double pitchError;
            double pitchRate;
            // Without rate or attitude data the error and rate are zero, so only the stored
            // integral term can drive the output.
            if (!RateHandler.RatesAvailable || !AttitudeHandler.MotionAvailable)
            {
                pitchError = 0;
                pitchRate = 0;
            }
            else
            {
                double currentPitchRads = Utility.Convert.DegToRad(attitudeSource.Pitch);
                // The Y rate is passed as the derivative input, so damping acts on the measured
                // rate and not on the changing error.
                pitchRate = r.Y;
                pitchError = Utility.Convert.DegToRad(CalculatePitchReference()) - currentPitchRads;// Set point - Current Point
            }

            // The integral gain is divided by the loop timestep before it is passed in, so the
            // saved Ki is in per-timestep units.
            double moment = PID(pitchError,
                                pitchRate,
                                ref previousIError,
                                Kp,
                                Ki / DefaultControlLoopTimestepInS,
                                Kd,
                                maxMoment,
                                minMoment);

            // Adds the deadzone in the direction of the moment and then clamps again, so a small
            // nonzero demand still clears the thruster deadzone. A moment of exactly zero stays
            // zero because Math.Sign(0) is 0.
            moment = Utility.Clamp(moment + deadzone * Math.Sign(moment), minMoment, maxMoment);

            // The moment goes in row 1 of the six-element wrench; the other rows are zero.
            return new Wrench(new EMatrix(6, 1)
            {
                0,
                moment,
                0,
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


            // Array updates use element 0 as either a string key or a char command; any other type
            // in element 0 makes the char cast throw.
            if (update is object[])
            {
                object[] updateData = update as object[];
                string updateKey = updateData[0] as string;

                if (updateKey != null)
                {
                    switch (updateKey)
                    {
                        case "alpha":
                            // Returns the current operator gain alpha, recovered as Kp divided by
                            // the default proportional gain.
                            return Kp / parameters.GetParameter(PitchParameter.DefProp);
                        case "t200tuning":
                            if ((bool)updateData[1]) //The T200 tuning setting is activated
                            {
                                parameters = new Pitch200Parameters<PitchParameter>();
                            }
                            else//The T200 tuning setting is deactivated
                            {
                                parameters = new PitchParameters<PitchParameter>();
                            }
                            // The new parameter set only takes effect after its values are copied
                            // into the fields.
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
                        pitchReference += stepSize;
                        ResetFilterState();
                    }
                    else if (updateType == '-')
                    {
                        pitchReference -= stepSize;
                        ResetFilterState();                        
                    }

                    //  PitchGain - Manual update is made relative to the ROV-operators preference. Alpha [0:1][0.5 is default]
                    else if (updateType == 'A')
                    {
                        double alpha = (double)updateData[2];
                        Kp = alpha * parameters.GetParameter(PitchParameter.DefProp);
                        // Alpha in [0,1] maps Ki to 0.8–1.0 times the default and Kd to 0.3–1.0
                        // times the default; alpha 0.5 gives 0.9 and 0.65.
                        double k = 0.2 * (alpha - 0.5) + 0.9;  // 0.2 is hardcoded max difference from default
                        Ki = k * parameters.GetParameter(PitchParameter.DefInte);
                        k = 0.7 * (alpha - 0.5) + 0.65;   // 0.7 is hardcoded max difference from default
                        Kd = k * parameters.GetParameter(PitchParameter.DefDeri);
                        
                        // Saves the new gains so that InitializeControlParameters reads them again
                        // on the next activation.
                        ControllerParameterWriter.Write(parameters.GetControllerName(), PitchParameter.Prop.ToString(), Kp);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), PitchParameter.Inte.ToString(), Ki);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), PitchParameter.Deri.ToString(), Kd);
                    }
                    else if (updateType == 'M')
                    {
                        maxPitchReference = (double)updateData[2];
                    }
                }
            }
            else if (update is bool)
            {
                // While locked, joystick steps are ignored, but direct updates still change the
                // reference.
                isLocked = (bool)update;
            }
            else if (update is double)
            {
                // A direct reference is clamped to the current maximum, and the filter is
                // re-seeded from the measured pitch.
                pitchReference = Utility.Clamp((double)update, -maxPitchReference, maxPitchReference);
                ResetFilterState ();                
            }
            return null;
        }

        /// <summary>
        /// Resets the controller
        /// </summary>
        public override void Reset()
        {
            ResetFilterState();
        }

        /// <summary>
        /// Activates the Basic Controller (Sets it ready to be control the ROV)
        /// </summary>
        public override bool Activate()
        {
            // Resetting the first time it is used since it is every time it gets called
            // And resetting in the constructor throws error
            pitchReference = 0;
            // Clears the integral so that error accumulated in a previous activation does not
            // carry over.
            previousIError = 0;

            //Initialzizing the state of the ROVControlState
            controlState.ModeState.PitchReference = 0;
            controlState.ModeState.PitchReference = pitchReference;
            controlState.ModeState.PitchAssistOn = true;
            controlState.MotorState.PitchControlled = true;

            //Initialize the Controller Parameters
            parameters.Initialize();
            InitializeControlParameters();

            return base.Activate();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            controlState.MotorState.PitchControlled = false;
            controlState.ModeState.PitchAssistOn = false;
            // NaN marks the reference as having no value while the assist is off.
            controlState.ModeState.PitchReference = double.NaN;
            isLocked = false;
            controlState.ModeState.PitchAssistLocked = false;
        }
    }
}
