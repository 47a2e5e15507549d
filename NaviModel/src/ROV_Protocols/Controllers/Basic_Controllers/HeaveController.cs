using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using System;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;

namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
    /// <summary>
    /// HeaveController is a abstract class that inherits from BaseBasicController. The 
    /// purpose of the controller is to control specific heave references, depending on 
    /// the controller implementation. 
    /// </summary>
    abstract class HeaveController : BaseBasicController
    {
        /* Dynamic parameter to alter control boundaries. */
        enum DepthParameter
        {
            Prop,
            Inte,
            Deri,
            FMax,
            FMin,
            DepthGain,
            PitchProp,
            PitchInt,
            PitchDer,
            PitchMaxTorque,
            Deadzone,
            // Alpha parameters
            DefProp,
            DefInte,
            DefDeri
        }

        /// <summary>
        /// The gain set is chosen by the "t200tuning" update, which swaps this object and reloads
        /// the gains.
        /// </summary>
        ControllerParameters<DepthParameter> parameters = new DepthParameters<DepthParameter>();

        /// <summary>
        /// No upper bound applies by default, so only the zero floor in CalculateDepthReference
        /// limits the reference.
        /// </summary>
        protected double MaxDepthReference = double.MaxValue;
        protected double MinDepthReference;
        protected const double MinAltitudeReference = 1;
        protected double heaveReference;

        protected ROvClock clock;
        protected const double DefaultStepSize = 0.05;
        protected const double DefaultRate = 4;
        protected bool isLocked;

        private bool allowReferenceFiltering;
        private double previousFilterState;

        bool isAltitudeController = false;
        protected double altitudeReference;

        /* Controller variables */
        private double Kp;
        private double Ki;
        private double Kd;
        private double maxForce;
        private double minForce;
        private double deadzone;
        private double previousError;
        private double previousIError;
        private double u_km1;
        private double ud_km1;
        private double previousDepthMeasurement;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="status">Current ROV status</param>
        public HeaveController(ROVStatus status, ROVControlState controlState) : base(status,controlState)
        {
            isAltitudeController = false;

            IDepthSource source = HeaveHandler.GetHeaveSource();
            previousDepthMeasurement = source.Depth;
            // Initial setup of control parameters
            InitializeControlParameters();

            allowReferenceFiltering = true;
            previousFilterState = source.Depth;

            clock = new ROvClock();
        }

        /// <summary>
        /// Method for checking whether the reference is achieved
        /// </summary>
        /// <param name="tolerance">Tolerance on the reference</param>
        /// <param name="finalDepth">Difference to check</param>
        /// <returns>True if depth reached</returns>
        protected bool Reached(double tolerance, double finalDepth)
        {
            double depth = HeaveHandler.GetHeaveSource().Depth;
            // While a minimum-altitude climb is in progress, any non-zero adjustment counts as
            // reached, whatever the depth error.
            if(depthAdjusting != 0)
            {
                return true;
            }
            return Math.Abs(finalDepth - depth) <= tolerance;
        }

        /// <summary>
        /// Method for checking whether the reference is achieved
        /// </summary>
        /// <param name="tolerance">Tolerance on the reference</param>
        /// <returns>True if reference is reached</returns>
        protected bool Reached(double tolerance)
        {
            double depth = HeaveHandler.GetHeaveSource().Depth;
            if (depthAdjusting != 0)
            {
                return true;
            }
            // The tolerance is inclusive; with heaveReference 10 and tolerance 0.2, a depth of
            // 10.2 counts as reached.
            return Math.Abs(heaveReference - depth) <= tolerance;
        }

        /// <summary>
        /// Intialize the control parameters
        /// </summary>
        /// <returns>True if parameters initialized</returns>
        private bool InitializeControlParameters()
        {
            // Only the gains, force limits and deadzone are loaded here; the Def* values are read
            // only when alpha is used.
            this.Kp = parameters.GetParameter(DepthParameter.Prop);
            this.Ki = parameters.GetParameter(DepthParameter.Inte);
            this.Kd = parameters.GetParameter(DepthParameter.Deri);
            this.maxForce = parameters.GetParameter(DepthParameter.FMax);
            this.minForce = parameters.GetParameter(DepthParameter.FMin);
            this.deadzone = parameters.GetParameter(DepthParameter.Deadzone);
            return true;
        }

        /// <summary>
        /// Calculates the heave reference based on gamepad state
        /// </summary>
        /// <returns>Depth reference</returns>
        private double CalculateDepthReference()
        {
            double heaveUi = gamepadState.AxisValues[JoystickAxis.Heave] / gamepadState.JoystickGain.Gains[JoystickAxis.Heave];
            double threshold = 5.0;

            // changeDelay is worked out but not used further in this method.
            int changeDelay = 40;
            if (Math.Abs(heaveUi) >= threshold)
            {
                // Larger stick deflection gives a shorter delay; heaveUi 50 gives
                // 10*(1000/50)=200, which is clamped to 40, and heaveUi 500 gives 20.
                changeDelay = (int)(10 * (1000 / Math.Abs(heaveUi)));
                changeDelay = (int)Utility.Clamp(changeDelay, 1, 40);
            }

            heaveReference = ComputeHeaveReference();

            // Depth cannot go negative, so the reference never points above the surface.
            heaveReference = Utility.Clamp(heaveReference, 0, double.MaxValue);

            double output = heaveReference;

            // The altitude lock acts on the clamped reference before filtering, so a climb is
            // smoothed like any other reference change.
            if (controlState.ModeState.AltitudeSafeLock)
            {
                output = MinimumAltitudeAdjusting();

            }
            
            if (allowReferenceFiltering)
            {
                // The filter state is kept in a field, so turning filtering off and back on
                // resumes from a stale value unless ResetFilterState runs.
                return DepthInputFilter(output, ref previousFilterState);
            }
            else
            {
                return output;
            }
        }

        private double depthAdjusting = 0;
        private double adjustedDepth;
        /// <summary>
        /// Hysteresis in metres above MinimumAltitude; the adjustment is released only past this
        /// band, which stops it toggling at the boundary.
        /// </summary>
        const double Hysteresis = 0.1;

        /// <summary>
        /// Adjusts the heave reference to a MAD reference.
        /// </summary>
        /// <returns>Adjusted depth reference</returns>
        private double MinimumAltitudeAdjusting()
        {
            IAltitudeSource source = HeaveHandler.GetHeaveSource();
            
            // If the data are not available the return the current heave reference
            if (!HeaveHandler.AltitudeAvailable)
            {
                // Without altitude data the lock has no effect, and any adjustment in progress
                // stays as it is.
                return this.heaveReference;
            }


            bool isUnderMinimumAltitude = source.Altitude < status.MinimumAltitude;
            bool isOverMinimumAltitude =
                source.Altitude > (status.MinimumAltitude + Hysteresis)
                                &&
                !(depthAdjusting == 0);
            
            if (isUnderMinimumAltitude)
            {
                // The target is 5% above the minimum altitude; with a minimum of 2 and altitude
                // 1.5, depthAdjusting = 2.1-1.5 = 0.6 and the target is 0.6 m shallower.
                depthAdjusting = 1.05 * status.MinimumAltitude - source.Altitude;
                adjustedDepth = HeaveHandler.GetHeaveSource().Depth - depthAdjusting;
            }
            else if(isOverMinimumAltitude)
            {
                adjustedDepth = this.heaveReference;
                depthAdjusting = 0;
            }

            // The shallower of the operator reference and the adjusted depth wins, so the operator
            // can still climb further but cannot descend below it.
            if(this.heaveReference < adjustedDepth || depthAdjusting == 0)
            {
                adjustedDepth = this.heaveReference;
            }

            return adjustedDepth;
        }

        /// <summary>
        /// The preferreable filter scaling time
        /// </summary>
        const double filterScaling = 0.5;

        /// <summary>
        /// Smoothens the depth reference input
        /// </summary>
        /// <param name="input">Latest depth reference</param>
        /// <param name="previousFilterState">Filter state, updated in place</param>
        /// <returns>Filtered depth reference</returns>
        private double DepthInputFilter(double input, ref double previousFilterState)
        {
            // First-order time constant of the filter
            double tau_f = filterScaling;

            // calculate the filter coefficient based on a sample rate
            double alpha = 1 - Math.Exp( -0.025 / tau_f);

            // recursively calculate the filter
            double computedInput = (1 - alpha) * previousFilterState + alpha * input;

            // keep track of the state of the filter
            previousFilterState = computedInput;

            // output the final value
            return computedInput;
        }

        /// <summary>
        /// The depth reference for the ROV 
        /// </summary>
        public double DepthReference
        {
            // This returns the unfiltered, unadjusted reference, not the value the PID tracks.
            get
            {
                return this.heaveReference;
            }
        }
        /// <summary>
        /// Performs the actual control using the gamepad input and heave sensor
        /// </summary>
        /// <returns>Force/torque vector</returns>
        public override Wrench Control()
        {
            // Keep a local reference to save memory access delay
            IDepthSource source = HeaveHandler.GetHeaveSource();
            // Only attempt to control if measurement is available, otherwise return empty wrench
            if (!HeaveHandler.DepthAvailable) 
            {
                // With no depth measurement this returns an empty wrench, and the PID state is
                // left untouched.
                return new Wrench(); 
            }
            // Get latest heave measurement
            double depth = source.Depth;

            // Compute the latest reference
            double reference = CalculateDepthReference(); 
            // Compute the control error
            double error = reference - depth;

            // initialize control output
            double output = 0;

            // PID controller with explicit velocity variable
            if(controlState.InstrumentState.DVLOn && controlState.InstrumentState.DVLDataValid)
            {
                // When DVL velocity is valid, it serves as the derivative term instead of
                // differentiating depth.
                double w = status.ZVelocity;
                output = PID(error, w, ref previousIError, Kp, Ki, Kd, maxForce, minForce);
            }
            else
            {
                // PID controller with PVL filtered inputs
                output = PID(depth, reference, ref previousDepthMeasurement, ref previousError, ref u_km1, ref ud_km1, Kp, Ki, Kd, maxForce, minForce, DefaultStepSize, 0.025);
            }
            
            // push computed value in the appropriate direction by deadzone
            output = Utility.Clamp(output + (deadzone * Math.Sign(output)), minForce, maxForce);

            // Establish the a vector in the defined "home" direction
            Alvetro.Common.MGeometry.EMatrix output_local_direction = new EMatrix(3, 1) { { 0 }, { 0 }, { output } };
            // Current attitude
            IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();

            // Calculate the appropriate direction in order to maintain horisontal serge/sway
            EMatrix out_dir = Utility.R_y(Utility.Convert.DegToRad(attitudeSource.Pitch)).i() * output_local_direction;

            // If in roll assist mode
            if(controlState.ModeState.RollAssistOn && Math.Abs(controlState.ModeState.RollReference) > 10)
            {
                // Then also calculate the roll compensation according to the reference
                out_dir = Utility.R_x(Utility.Convert.DegToRad(attitudeSource.Roll)).i() *
                        Utility.R_y(Utility.Convert.DegToRad(attitudeSource.Pitch)).i() *
                        output_local_direction;
            }

            // Insert result into twist coordinate vector space
            EMatrix output_body_direction = new EMatrix(6, 1) { { 0 }, { 0 }, { 0 }, { out_dir[0, 0] }, { out_dir[1, 0] }, { out_dir[2, 0] } };

            // Put it into standardizeed coords (w v)
            EMatrix output_body_standard_coords = new EMatrix(6, 1) { { output_body_direction[3, 0] }, { output_body_direction[4, 0] }, { output_body_direction[5, 0] }, { output_body_direction[0, 0] }, { output_body_direction[1, 0] }, { output_body_direction[2, 0] } };
            
            // Compute the final force in the world frame without regard to current attitude of the ROV
            EMatrix output_world_standard_coords = SE3.ADjoint(SE3.TF.H_waypoint_world(0, 0, 0, 0, 0, 0)).t() * output_body_standard_coords;

            // Restore to (v w) coords
            EMatrix output_world_coords = new EMatrix(6, 1) { { output_world_standard_coords[3, 0] }, { output_world_standard_coords[4, 0] }, { output_world_standard_coords[5, 0] }, { output_world_standard_coords[0, 0] }, { output_world_standard_coords[1, 0] }, { output_world_standard_coords[2, 0] } };

            // Generate the force/moment vector
            return new Wrench(output_world_coords);
        }

        /// <summary>
        /// Updates the controller with additional parameters and settings
        /// </summary>
        /// <param name="update">Specific update parameters</param>
        /// <returns>Requested value, otherwise null</returns>
        public override object Update(object update)
        {
            if(update is object [])
            {
                object[] updateList = (object[])update;

                // Any string command returns from this branch, so the char commands below are
                // reached only for non-string first elements.
                if (updateList[0] as string != null)
                {
                    switch (updateList[0] as string)
                    {
                        case "isaltitude":
                            // The value is assumed to be a bool; any other type throws on the
                            // cast.
                            isAltitudeController = (bool)updateList[1];

                            if (!HeaveHandler.AltitudeAvailable)
                            {
                                return null;
                            }

                            IAltitudeSource source = HeaveHandler.GetHeaveSource();
                            this.altitudeReference = source.Altitude;
                            return null;

                        case "alpha":
                            // Reports the current alpha as the ratio of Kp to its default value.
                            return Kp / parameters.GetParameter(DepthParameter.DefProp);

                        case "t200tuning":
                            if ((bool)updateList[1])
                            {
                                this.parameters = new Depth200Parameters<DepthParameter>();
                            }
                            else
                            {
                                this.parameters = new DepthParameters<DepthParameter>();
                            }
                            InitializeControlParameters();
                            break;

                        case "allowfiltering":
                            allowReferenceFiltering = (bool)updateList[1];
                            return null;
                    }

                    return null;
                    
                } 

                // The cast throws if the first element is neither a string nor a char.
                if ((char)updateList[0] == 'A')
                {
                    // Alpha is read from index 2, not index 1.
                    double alpha = (double)updateList[2];
                    Kp = alpha * parameters.GetParameter(DepthParameter.DefProp);

                    // At alpha 0.5 the gains are 0.5·DefProp, 0.9·DefInte and 0.65·DefDeri; at
                    // alpha 1 they are 1·DefProp, 1.0·DefInte and 1.0·DefDeri.
                    double Kii = 0.20 * (alpha - 0.5) + 0.9;
                    Ki = Kii * parameters.GetParameter(DepthParameter.DefInte);

                    double Kdd = 0.70 * (alpha - 0.5) + 0.65;
                    Kd = Kdd * parameters.GetParameter(DepthParameter.DefDeri);

                    // The new gains are stored so that later InitializeControlParameters calls
                    // read them back.
                    ControllerParameterWriter.Write(parameters.GetControllerName(), DepthParameter.Prop.ToString(), Kp);
                    ControllerParameterWriter.Write(parameters.GetControllerName(), DepthParameter.Inte.ToString(), Ki);
                    ControllerParameterWriter.Write(parameters.GetControllerName(), DepthParameter.Deri.ToString(), Kd);
                }
                
            }
            else if (update is bool)
            {
                isLocked = (bool)update;
            }

            return null;
        }

        /// <summary>
        /// Reset the controller
        /// </summary>
        public override void Reset()
        {
            this.Kp = this.parameters.GetParameter(DepthParameter.Prop);
            this.Ki = this.parameters.GetParameter(DepthParameter.Inte);
            this.Kd = this.parameters.GetParameter(DepthParameter.Deri);
            this.maxForce = this.parameters.GetParameter(DepthParameter.FMax);
            this.minForce = this.parameters.GetParameter(DepthParameter.FMin);
            this.deadzone = this.parameters.GetParameter(DepthParameter.Deadzone);

            // The filter restarts from the measured depth, so the reference does not jump when the
            // controller resumes.
            ResetFilterState();
        }

        /// <summary>
        /// Resets the filter state to the latest sensor input.
        /// </summary>
        protected void ResetFilterState()
        {
            IDepthSource source = HeaveHandler.GetHeaveSource();
            previousFilterState = source.Depth;
        }

        /// <summary>
        /// Computes the reference for the controller
        /// </summary>
        /// <returns>Reference</returns>
        protected abstract double ComputeHeaveReference();

        /// <summary>
        /// Activates the controller
        /// </summary>
        /// <returns>True if activation successful</returns>
        public override bool Activate()
        {
            IDepthSource source = HeaveHandler.GetHeaveSource();
            // Seeding the previous measurement with the current depth keeps the first derivative
            // term from spiking.
            previousDepthMeasurement = source.Depth;
            previousError = 0;
            previousIError = 0;

            // Marks heave as controller-owned; OnRemoved clears it again.
            controlState.MotorState.HeaveControlled = true;

            // Parameters are re-read on every activation, so stored tuning changes take effect
            // here.
            this.parameters.Initialize();

            InitializeControlParameters();
            return base.Activate();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            controlState.MotorState.HeaveControlled = false;
        }
    }
}
