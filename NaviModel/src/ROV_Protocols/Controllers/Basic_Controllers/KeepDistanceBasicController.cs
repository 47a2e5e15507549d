/*
 * Holds a set distance to a range measurement by driving one component of the output wrench with a
 * PID loop. Each Control call turns surge stick input into stepwise changes of the distance
 * reference, smooths that reference with a first-order filter, and feeds it with the measured
 * distance into the base-class PID, whose state lives in fields passed by ref. Update lets callers
 * set or step the reference, lock it against the stick, swap tuning sets or rescale the gains
 * through an alpha value. Activate takes the current distance as the reference, and OnRemoved
 * clears the mode flags the controller published.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling;
using System;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;

namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
    class KeepDistanceBasicController : BaseBasicController
    {

        /* Dynamic parameter to alter control boundaries. */
        enum KeepDistanceParameter
        {
            Prop,
            Inte,
            Deri,
            FMax,
            FMin,
            DefProp,
            DefInte,
            DefDeri
        }

        /// <summary>
        /// Source of the gains and force limits. The "t200tuning" update replaces it, and
        /// InitializeControlParameters must then run before the new values are used.
        /// </summary>
        ControllerParameters<KeepDistanceParameter> parameters = new KeepDistanceParameters<KeepDistanceParameter>();

        // Distance parameters
        private double distanceReference;
        /// <summary>
        /// Floor for the distance reference in the constructor and in the double form of Update.
        /// For example, a setpoint of 0.3 becomes 0.5.
        /// </summary>
        private double minimumDistance = 0.5;

        //PID controller parameters
        private double Kp_holder = 35;
        /// <summary>
        /// Base gains, together with Kp_holder above, loaded from the Def* parameters. The 'A'
        /// update scales them by alpha.
        /// </summary>
        private double Ki_holder = 4;
        private double Kd_holder = 2.9;

        /// <summary>
        /// Working gains passed to PID. InitializeControlParameters, the 'T' update and the 'A'
        /// update overwrite them.
        /// </summary>
        private double Kp = 35;
        private double Ki = 4;
        private double Kd = 2.9;

        // filter time constant (in seconds)
        private double tau_f = 0.05; 

        /// <summary>
        /// Output limits handed to PID, reloaded from the parameter set by
        /// InitializeControlParameters.
        /// </summary>
        private double Fmax = 100.0;
        private double Fmin = -100.0;

        /// <summary>
        /// Fixed force placed in the keepBackguard vector when no valid distance is available but
        /// the sensor reads too close or under range.
        /// </summary>
        private const double UnderRangeForce = -25;

        // Control errors
        private double previousDistanceError;
        /// <summary>
        /// Together with u_km1 and ud_km1, this is PID state carried between Control calls by ref.
        /// Reset zeroes the outputs and seeds the measurement with the reference.
        /// </summary>
        private double previousDistanceMeasurement;

        /// <summary>
        /// While true, stick input no longer moves the reference. Only the bool form of Update sets
        /// it, and OnRemoved clears it.
        /// </summary>
        private bool isLocked = false;

        private double u_km1;
        private double ud_km1;

        /// <summary>
        /// Control returns a zero wrench while this is true.
        /// </summary>
        private bool paused;
        /// <summary>
        /// Stretches the reference filter's time constant. Reset sets it to 1, and a new setpoint
        /// from Update sets it to the size of the jump.
        /// </summary>
        private double filterScaling;
        private double previousFilterState;

        /// <summary>
        /// Paces how often the stick may step the reference in CalculateDistanceReference.
        /// </summary>
        protected ROvClock clock;
        /// <summary>
        /// Reference change per clock tick, before scaling by the surge gain.
        /// </summary>
        protected const double DefaultStepSize = 0.05;
        protected const double DefaultRate = 4;

        public override BasicControllerType ControllerType
        {
            get
            {
                return BasicControllerType.KeepDistance;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="status">Current ROV status</param>
        public KeepDistanceBasicController(ROVStatus status, ROVControlState controlState) : base(status,controlState)
        {
            InitializeControlParameters();

            paused = false;

            // Without a valid reading the reference keeps its default of 0. Otherwise readings at
            // or below minimumDistance are raised to it, so a reading of 0.2 gives 0.5.
            if (DistanceHandler.DistanceAvailable)
            {
                IDistanceSource source = DistanceHandler.GetDistanceSource();
                if (source.Distance <= minimumDistance)
                {
                    distanceReference = minimumDistance;
                    
                } else
                {
                    distanceReference = source.Distance;
                }
                    
            }

            previousFilterState = distanceReference;
            clock = new ROvClock();

            // Reset seeds previousDistanceMeasurement with the reference and reloads
            // previousFilterState from the sensor, replacing the value just stored.
            Reset();
        }

        /// <summary>
        /// Copies the working gains, the alpha base gains and the force limits out of the current
        /// parameter set, and always returns true.
        /// </summary>
        private bool InitializeControlParameters()
        {
            Kp = parameters.GetParameter(KeepDistanceParameter.Prop);
            Ki = parameters.GetParameter(KeepDistanceParameter.Inte);
            Kd = parameters.GetParameter(KeepDistanceParameter.Deri);

            Kp_holder = parameters.GetParameter(KeepDistanceParameter.DefProp);
            Ki_holder = parameters.GetParameter(KeepDistanceParameter.DefInte);
            Kd_holder = parameters.GetParameter(KeepDistanceParameter.DefDeri);

            Fmax = parameters.GetParameter(KeepDistanceParameter.FMin);
            Fmin = parameters.GetParameter(KeepDistanceParameter.FMax);

            return true;
        }
        
        /// <summary>
        /// Smooths out the distance reference
        /// </summary>
        /// <param name="input">Latest distance</param>
        /// <returns>Filtered distance</returns>
        private double DistanceInputFilter(double input, ref double previousFilterState)
        {
            // First-order time constant of the filter, scaled by filterScaling
            double tau_f = 0.5;

            // calculate the filter coefficient based on a sample rate
            double alpha = 1 - Math.Exp(-0.025 / (tau_f * filterScaling));

            // recursively calculate the filter
            double computedInput = (1 - alpha) * previousFilterState + alpha * input;

            // keep track of the state of the filter
            previousFilterState = computedInput;

            // output the final value
            return computedInput;
        }

        /// <summary>
        /// Calculates the distance reference based on gamepad state
        /// </summary>
        /// <returns>Distance reference</returns>
        private double CalculateDistanceReference()
        {
            // Stick deflection is normalised by either the universal gain or the per-axis surge
            // gain, depending on the gain mode.
            double heaveUi;
            // If the gain is set to a universal gain
            if (gamepadState.JoystickGain.IsUniversalGain)
            {
                // Then the heave is calculated from the universal gain
                heaveUi = gamepadState.AxisValues[JoystickAxis.Surge] / gamepadState.JoystickGain.Universal;
            }
            else
            {
                // Otherwise the heave gain is calculated
                heaveUi = gamepadState.AxisValues[JoystickAxis.Surge] / gamepadState.JoystickGain.Gains[JoystickAxis.Surge];
            }

            double threshold = 5.0;

            int changeDelay = 40;
            // Normalised deflections under 5 leave the reference alone. Stronger ones also shorten
            // the step interval.
            bool allowChange = Math.Abs(heaveUi) < threshold;

            if (!allowChange)
            {
                // A value of 50 gives 10 * 20 = 200, which is clamped to 40. A value of 500 gives
                // 20, and 10000 gives 1, so the interval falls as the stick goes further.
                changeDelay = (int)(10 * (1000 / Math.Abs(heaveUi)));
                changeDelay = (int)Utility.Clamp(changeDelay, 1, 40);

            }

            // The reference moves only when the clock reports a tick for this interval. The step
            // always uses the per-axis surge gain, so positive input shrinks the distance: with
            // gain 2 it subtracts 0.05 * 2 = 0.1.
            if (clock.Tic(changeDelay))
            {
                if (!allowChange && !isLocked)
                {
                    this.distanceReference -= DefaultStepSize * gamepadState.JoystickGain.Gains[JoystickAxis.Surge] * Math.Sign(heaveUi);
                }
            }

            return this.distanceReference;
        }

        /// <summary>
        /// Performs the actual control using the gamepad input and distance sensor
        /// </summary>
        /// <returns>Force/torque vector</returns>
        public override Wrench Control()
        {
            // Zero vector returned whenever the controller should apply no force.
            EMatrix nothing = new EMatrix(6,1) {
                { 0 },
                { 0 },
                { 0 },
                { 0 },
                { 0 },
                { 0 }};

            // Same layout as the normal output, with UnderRangeForce in the slot that Control
            // drives.
            EMatrix keepBackguard = new EMatrix(6, 1) {
                { 0 },
                { 0 },
                { 0 },
                { UnderRangeForce },
                { 0 },
                { 0 }
            };

            if (paused)
            {
                return new Wrench(nothing);
            }

            IDistanceSource source = DistanceHandler.GetDistanceSource();

            // With no valid distance the loop does not run. The raw reading, or an altimeter
            // UnderRange error, still decides between pushing with UnderRangeForce and outputting
            // nothing.
            if (!DistanceHandler.DistanceAvailable)
            {
                if(source.Distance < 0.5)
                {
                    return new Wrench(keepBackguard);
                }

                if (source.DistanceInstrumentSource == DistanceInstrumentSource.Altimeter)
                { 
                    if(((IAltimeterSource)source).Error == AltimeterError.UnderRange)
                    {
                        return new Wrench(keepBackguard);
                    }
                    else
                    {
                        return new Wrench(nothing);
                    }          
                }

                return new Wrench(nothing) ;
            }

            // Compute the latest reference
            this.distanceReference = CalculateDistanceReference();

            // Filter the reference
            double input = DistanceInputFilter(distanceReference, ref previousFilterState);

            // The measured distance and the filtered reference feed the base-class PID, whose
            // previous measurement, error and output state persist through the ref fields. Its
            // result is negated before it enters the wrench.
            double output = -1 * PID(source.Distance, input, ref previousDistanceMeasurement, ref previousDistanceError, ref u_km1, ref ud_km1,
                                                                                        Kp, Ki, Kd, Fmax, Fmin, tau_f, 0.025);

            // Publishes the unfiltered reference, not the filtered value sent to PID.
            controlState.ModeState.KeepDistanceReference = distanceReference;

            // Generate the force/moment vector
            return new Wrench(new EMatrix(6, 1) {
                { 0 },
                { 0 },
                { 0 },
                { output },
                { 0 },
                { 0 } });
        }

        /// <summary>
        /// Reset the controller
        /// </summary>
        public override void Reset()
        {
            // Clears the pause, restores the nominal filter time constant and restarts the PID
            // state from the current reference.
            paused = false;
            filterScaling = 1;

            previousDistanceError = 0;
            ud_km1 = 0;
            u_km1 = 0;
            previousDistanceMeasurement = distanceReference;
            previousDistanceError = 0;

            ResetFilterState();
        }

        /// <summary>
        /// Resets the filter state to the latest sensor input.
        /// </summary>
        protected void ResetFilterState()
        {
            IDistanceSource source = DistanceHandler.GetDistanceSource();
            // Restarting the filter from the measured distance makes the filtered reference ramp
            // from the current position rather than from an older setpoint.
            previousFilterState = source.Distance;
        }

        /// <summary>
        /// Updates the controller with additional parameters and settings
        /// </summary>
        /// <param name="update">Specific update parameters</param>
        /// <returns>Requested value, otherwise null</returns>
        public override object Update(object update)
        {
            if (update is object[])
            {
                object[] updateList = (object[])update;

                if(updateList[0] as string != null)
                {
                    switch (updateList[0] as string)
                    {
                        case "alpha":
                            // Reports the current alpha as the ratio of the working Kp to the
                            // default Kp.
                            return Kp / parameters.GetParameter(KeepDistanceParameter.DefProp);

                        case "t200tuning":
                            if ((bool)updateList[1])
                            {
                                parameters = new KeepDistance200Parameters<KeepDistanceParameter>();
                            }
                            else
                            {
                                parameters = new KeepDistanceParameters<KeepDistanceParameter>();
                            }
                            InitializeControlParameters();
                            // The break leads to the final return null.
                            break;
                    }
                } else if (updateList[0] is char)
                {
                    char header = (char)updateList[0];
                    switch (header)
                    {
                        // The '+' and '-' steps come from index 1 and skip the minimumDistance
                        // floor and filter reset of the double form.
                        case '+':
                            double distanceStep = (double)updateList[1];
                            distanceReference += distanceStep;
                            break;

                        case '-':
                            double distanceStepInv = (double)updateList[1];
                            distanceReference -= distanceStepInv;
                            break;

                        // Sets the working gains directly. Unlike 'A', these values are not
                        // written out.
                        case 'T':
                            this.Kp = (double)updateList[1];
                            this.Ki = (double)updateList[2];
                            this.Kd = (double)updateList[3];
                            break;

                        case 'A':
                            // Alpha is read from index 2. At alpha 1 all three gains equal the
                            // base gains; at 0.5 they are 0.5, 0.9 and 0.65 times the base gains.
                            // The results are stored through ControllerParameterWriter.
                            double alpha = (double)updateList[2];
                            Kp = alpha * Kp_holder;

                            double Kii = 0.20 * (alpha - 0.5) + 0.9;
                            Ki = Kii * Ki_holder;

                            double Kdd = 0.70 * (alpha - 0.5) + 0.65;
                            Kd = Kdd * Kd_holder;

                            ControllerParameterWriter.Write(parameters.GetControllerName(), KeepDistanceParameter.Prop.ToString(), Kp);
                            ControllerParameterWriter.Write(parameters.GetControllerName(), KeepDistanceParameter.Inte.ToString(), Ki);
                            ControllerParameterWriter.Write(parameters.GetControllerName(), KeepDistanceParameter.Deri.ToString(), Kd);

                            break;
                    }

                    return null;
                }
                
            }
            else if (update is double)
            {
                double newDistanceReference = (double)update;
                // Repeating the current value changes nothing, so the filter is not restarted.
                if(newDistanceReference != distanceReference)
                {
                    distanceReference = newDistanceReference;
                    if (distanceReference < minimumDistance)
                    {
                        distanceReference = minimumDistance;
                    }

                    IDistanceSource source = DistanceHandler.GetDistanceSource();
                    // A larger jump slows the filter. Going from 1 to 3 gives scaling 2, a time
                    // constant of 1 s and alpha 1 - e^-0.025 ≈ 0.025, against 0.049 at scaling 1.
                    // A new reference equal to the reading gives scaling 0, which makes alpha 1
                    // and passes the reference through unfiltered.
                    filterScaling = Math.Abs(distanceReference - source.Distance);

                    ResetFilterState();
                }
            }
            else if (update is bool)
            {
                // Mirrors the lock into ModeState.
                isLocked = (bool)update;
                controlState.ModeState.KeepDistanceLocked = isLocked;
            }
            return null;
        }

        /// <summary>
        /// Activates the controller
        /// </summary>
        /// <returns>True if activation successful</returns>
        public override bool Activate()
        {
            IDistanceSource source = DistanceHandler.GetDistanceSource();
            // Takes the current reading as is, without the availability check or floor the
            // constructor applies.
            this.distanceReference = source.Distance;

            controlState.ModeState.KeepDistanceReference = this.distanceReference;
            controlState.ModeState.KeepDistanceOn = true;

            ResetFilterState();
            return base.Activate();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            controlState.ModeState.KeepDistanceOn = false;
            // NaN marks that no distance reference is active.
            controlState.ModeState.KeepDistanceReference = double.NaN;
            isLocked = false;
            controlState.ModeState.KeepDistanceLocked = false;
        }
    }
}
