/*
 * Holds the vehicle at a fixed northing/easting by feeding references to the basic controllers
 * through the UpdateBasicController delegate. Initialize captures the current heading, depth,
 * pitch/roll and position as holds, switches the Displace controller to an external trajectory and
 * sends it the station-keeping gains. Update then takes tagged packages that move the position
 * reference, retune the gains or change other holds. UpdateJoystickInput pauses displacement while
 * the stick is deflected and raises a flag on release. ReferenceControl consumes that flag by
 * re-anchoring to the current position, and it also raises OnReached once an armed wait time has
 * elapsed since startTime. Every reference change is mirrored to a named target waypoint on a
 * background task.
 */
using System;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;

namespace NaviModel.ROV_Protocols.Controllers.Complex_Controllers
{
    /// <summary>
    /// Implements both the complex-controller contract and the reachable contract, whose completion
    /// signal is OnReached.
    /// </summary>
    internal class StationKeepingController : IComplexController, IReachableController
    {
        #region EnumsAndStructs

        /// <summary>
        /// Represents the possible nudge for position station keeping control.
        /// </summary>
        public enum StationKeepingNudge
        {
            /// <summary>
            /// Used for nudging the northing reference
            /// </summary>
            Northing,
            /// <summary>
            /// Used for nudging the easting reference
            /// </summary>
            Easting,
            /// <summary>
            /// Used for nudging the surge reference
            /// </summary>
            Surge,
            /// <summary>
            /// Used for nudging the sway reference
            /// </summary>
            Sway
        }

        /// <summary>
        /// Keys used to read the northing and easting PID gains and force limits from the active
        /// parameter set.
        /// </summary>
        private enum StationKeepingParameter
        {
            PropN,
            InteN,
            DeriN,
            FMaxN,
            PropE,
            InteE,
            DeriE,
            FMaxE
        }
        #endregion EnumsAndStructs

        /// <summary>
        /// Raised by ReferenceControl with null event args, once for each time a wait time is
        /// armed.
        /// </summary>
        public event EventHandler OnReached;

        #region Constants

        private const string StationKeepingWPName = "Station Keeping";

        #endregion Constants

        #region Variables

        #region ROvClock

        private ROvClock clockSurge;
        private ROvClock clockSway;
        private ROvClock clockHeave;
        private const double DefaultStepSize = 0.01;
        private const double DefaultRate = 10;

        #endregion ROvClock

        /// <summary>
        /// -1 means no timer is armed. A "waittime" package arms it in seconds, and it returns to
        /// -1 when OnReached fires, so each arming fires at most once.
        /// </summary>
        private double waitTime = -1;
        private DateTime startTime;
        private bool initialized;
        /// <summary>
        /// Set when the joystick goes from in use to idle. It is acted on only after
        /// initialization, and ReferenceControl clears it.
        /// </summary>
        private bool positionReferenceChanged;
        /// <summary>
        /// Set from a bare bool passed to Update and restored to true by Reset.
        /// </summary>
        private bool horizonMode;

        private double northingPositionReference;
        private double eastingPositionReference;

        private double depthReference;

        /// <summary>
        /// Starts as the default set; a "t200tuning" package replaces it, after which the gain
        /// fields below must be reloaded.
        /// </summary>
        private ControllerParameters<StationKeepingParameter> parameters = new StationKeepingParameters<StationKeepingParameter>();
        private double Kp_northing;
        private double Ki_northing;
        private double Kd_northing;
        private double Fmax_northing;

        private double Kp_easting;
        private double Ki_easting;
        private double Kd_easting;
        private double Fmax_easting;

        private bool joystickPreviousUseState;


        /// <summary>
        /// Shared mode flags; this controller writes the StationKeeping and assist flags and reads
        /// the pitch/roll assist flags during initialization.
        /// </summary>
        private readonly ROVControlState controlState;
        private readonly ROVStatus status;

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Gains are loaded here, but nothing is sent to the basic controllers until Initialize.
        /// Reset leaves initialized false, so the first Initialize call runs in full.
        /// </summary>
        public StationKeepingController(ROVStatus status, ROVControlState controlState, Func<BasicControllerType, object, object> UpdateBasicController, Action<BasicControllerType, bool> SetActivationFlag)
        {
            this.status = status;
            this.controlState = controlState;
            this.UpdateBasicController = UpdateBasicController;
            this.SetActivationFlag = SetActivationFlag;
            InitializeControlParameters();
            clockSurge = new ROvClock();
            clockSway = new ROvClock();
            clockHeave = new ROvClock();
            this.Reset();
        }

        #endregion Constructors

        #region Public_Functions

        /// <summary>
        /// Called repeatedly while active, and it reasserts StationKeepingOn on each call. It
        /// returns true only when it re-anchors the reference to the current position after a
        /// joystick release. On such a call it returns early, so the wait-time check is deferred to
        /// the next call. Example: with waitTime 30 and startTime 10:00:00, a call at 10:00:31
        /// fires OnReached and disarms the timer.
        /// </summary>
        public bool ReferenceControl()
        {
            IPositionSource psource = PositionHandler.GetPositionSource();
            controlState.ModeState.StationKeepingOn = true;

			if (positionReferenceChanged && this.initialized)
			{
				northingPositionReference = psource.Northing;
				eastingPositionReference = psource.Easting;
				UpdateNewReference();
				this.positionReferenceChanged = false;
				return true;
			}

            if (waitTime != -1)
            {
                if ((DateTime.Now - startTime).TotalSeconds > waitTime)
                {
                    waitTime = -1;
                    OnReached(this, null);

                }
            }

            return false;
        }

        /// <summary>
        /// Packages are object[] with a string tag in slot 0 and the payload after it. Numeric
        /// payloads are unboxed as double, so a boxed int would throw InvalidCastException. Unknown
        /// tags are ignored, and the return value is always null.
        /// </summary>
        public object Update(object update)
        {
            object[] ppp = update as object[];
            if (ppp != null)
            {
                string packageType = ppp[0] as string;
                if (packageType != null)
                {
                    if (packageType == "newposition")
                    {
                        northingPositionReference = (double)ppp[1];
                        eastingPositionReference = (double)ppp[2];
                        UpdateNewReference();
                    }
                    else if (packageType == "t200tuning")
                    {
                        // true selects the T200 parameter set, false the default set. The reloaded
                        // gains are then pushed to Displace in the same 'T'-tagged order
                        // Initialize uses.
                        if ((bool)ppp[1])
                        {
                            parameters = new StationKeeping200Parameters<StationKeepingParameter>();
                        }
                        else
                        {
                            parameters = new StationKeepingParameters<StationKeepingParameter>();
                        }
                        InitializeControlParameters();
                        UpdateBasicController(BasicControllerType.Displace, new object[] { 'T', this.Kp_northing, this.Ki_northing, this.Kd_northing, this.Fmax_northing, this.Kp_easting, this.Ki_easting, this.Kd_easting, this.Fmax_easting });

                    }
                    else if (packageType == "heading")
                    {
                        // Setting the assist flag makes a later Initialize hold the current
                        // attitude instead of zero for roll and pitch. For heading, the new value
                        // is sent straight to the yaw controller.
                        controlState.ModeState.HeadingAssistOn = true;
                        UpdateBasicController(BasicControllerType.Yaw, (double)ppp[1]);
                    }
                    else if (packageType == "roll")
                    {
                        controlState.ModeState.RollAssistOn = true;
                        UpdateBasicController(BasicControllerType.Roll, (double)ppp[1]);
                    }
                    else if (packageType == "pitch")
                    {
                        controlState.ModeState.PitchAssistOn = true;
                        UpdateBasicController(BasicControllerType.Pitch, (double)ppp[1]);
                    }
                    else if (packageType == "waittime")
                    {
                        waitTime = (double)ppp[1];
                    }
                    else if (packageType == "depth")
                    {
                        UpdateBasicController(BasicControllerType.Depth, (double)ppp[1]);
                    }
                    else if (packageType == "incrementposition")
                    {
                        // Slot 1 is the step in position units and slot 2 is the nudge direction.
                        CalculateNewReference((double)ppp[1], ((StationKeepingNudge)ppp[2]));
                    }
                }
            }

            // A bare bool, as opposed to an object[] package, only sets horizonMode.
            if (update is bool)
            {
                bool mode = (bool)update;
                this.horizonMode = mode;
            }
            return null;
        }

        /// <summary>
        /// Each axis is divided by its gain, and the stick counts as in use when either result
        /// reaches magnitude 5. Example: surge axis 12 with gain 2 gives 6, so the stick is in use.
        /// Actions fire only on transitions: the first deflection pauses Displace, and the first
        /// idle sample after use flags a re-anchor.
        /// </summary>
        public void UpdateJoystickInput(GamepadState gamepadState)
        {
            double noMovementThreshold = 5;
            double surge = gamepadState.AxisValues[JoystickAxis.Surge] / gamepadState.JoystickGain.Gains[JoystickAxis.Surge];
            double sway = gamepadState.AxisValues[JoystickAxis.Sway] / gamepadState.JoystickGain.Gains[JoystickAxis.Sway];
            bool isSurgeMovement = Math.Abs(surge) < noMovementThreshold;
            bool isSwayMovement = Math.Abs(sway) < noMovementThreshold;
            bool useJoystick = !isSurgeMovement || !isSwayMovement;
            if (useJoystick && !joystickPreviousUseState)
            {
                UpdateBasicController(BasicControllerType.Displace, new object[] { "pausecontrol", true});
            }
            else if (joystickPreviousUseState && !useJoystick)
            {
                positionReferenceChanged = true;
            }
            joystickPreviousUseState = useJoystick;
        }

        public BasicControllerType[] GetActivationFlags()
        {
            return activationFlags;
        }

        public BasicControllerType[] GetDeactivationFlags()
        {
            return deactivationFlags;
        }

        /// <summary>
        /// initialized becomes true only when a position fix exists, so repeated calls keep
        /// retrying until one is available.
        /// </summary>
        public void Initialize()
        {
            IPositionSource psource = PositionHandler.GetPositionSource();
            if(!initialized)
                this.Initialize(psource);
        }

        /// <summary>
        /// Undoes the station-keeping side effects: clears the mode flag, deletes the waypoint in
        /// the background and hands Displace back from external trajectory mode. It does not call
        /// Reset.
        /// </summary>
        public void OnRemoved()
        {
            controlState.ModeState.StationKeepingOn = false;
            System.Threading.Tasks.Task.Run(() => Utility.RemoveTargetWaypoint(StationKeepingWPName));
            UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", false});
        }

        public void Reset()
        {
            positionReferenceChanged = false;
            initialized = false;
            this.horizonMode = true;
        }
        #endregion Public_Functions

        #region Private_Functions

        /// <summary>
        /// Copies the eight values from the current parameter set into fields; the result is always
        /// true.
        /// </summary>
        private bool InitializeControlParameters()
        {
            this.Kp_northing = parameters.GetParameter(StationKeepingParameter.PropN);
            this.Ki_northing = parameters.GetParameter(StationKeepingParameter.InteN);
            this.Kd_northing = parameters.GetParameter(StationKeepingParameter.DeriN);
            this.Fmax_northing = parameters.GetParameter(StationKeepingParameter.FMaxN);

            this.Kp_easting = parameters.GetParameter(StationKeepingParameter.PropE);
            this.Ki_easting = parameters.GetParameter(StationKeepingParameter.InteE);
            this.Kd_easting = parameters.GetParameter(StationKeepingParameter.DeriE);
            this.Fmax_easting = parameters.GetParameter(StationKeepingParameter.FMaxE);
            return true;

        }

        /// <summary>
        /// Holds yaw at the current heading. Pitch and roll are held at zero unless their assist is
        /// on, in which case they are held at the current attitude. Depth is held at the current
        /// depth. Position is latched only if available, and only then is initialized set.
        /// startTime is reset on every pass that gets past the guard.
        /// </summary>
        private void Initialize(IPositionSource positionSource)
        {
            if (initialized)
                return;

            IAttitudeSource attSource = AttitudeHandler.GetAttitudeSource();
            double heading = attSource.Heading;
            UpdateBasicController(BasicControllerType.Yaw, heading);

            if (!controlState.ModeState.PitchAssistOn)
            {
                UpdateBasicController(BasicControllerType.Pitch, 0);
            }
            else
            {
                UpdateBasicController(BasicControllerType.Pitch, attSource.Pitch);
            }

            if (!controlState.ModeState.RollAssistOn)
            {
                UpdateBasicController(BasicControllerType.Roll, 0);
            }
            else
            {
                UpdateBasicController(BasicControllerType.Roll, attSource.Roll);
            }

            IDepthSource depthSource = HeaveHandler.GetHeaveSource();
            depthReference = depthSource.Depth;

            UpdateBasicController(BasicControllerType.Depth, depthReference);
            // External trajectory mode must be on before position references are sent, so Displace
            // follows the references this controller supplies.
            UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", true});
            UpdateBasicController(BasicControllerType.Displace, new object[] { 'T', this.Kp_northing, this.Ki_northing, this.Kd_northing, this.Fmax_northing, this.Kp_easting, this.Ki_easting, this.Kd_easting, this.Fmax_easting });

            if (PositionHandler.PositionAvailable)
            {
                northingPositionReference = positionSource.Northing;
                eastingPositionReference = positionSource.Easting;
                // Position reference sent as { northing, easting, 0 }.
                UpdateBasicController(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, 0 });
                System.Threading.Tasks.Task.Run(() =>
                {
                    // The lambda captures fields rather than copies, so the waypoint uses whatever
                    // values they hold when the task runs. The depth is shifted into map
                    // coordinates by the water-level offset.
                    Utility.CreateOrUpdateTargetWaypoint(StationKeepingWPName, northingPositionReference,
                        eastingPositionReference, depthReference + status.WaterLevelMapOffset);
                }
                );

                initialized = true;
            }

            startTime = DateTime.Now;
        }

        /// <summary>
        /// The waypoint update runs asynchronously, while the Displace reference is sent
        /// synchronously.
        /// </summary>
        private void UpdateNewReference()
        {
            System.Threading.Tasks.Task.Run(() => Utility.CreateOrUpdateTargetWaypoint(StationKeepingWPName,
                northingPositionReference, eastingPositionReference, depthReference + status.WaterLevelMapOffset));
            UpdateBasicController(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, 0 });
        }

        /// <summary>
        /// Northing and Easting nudges shift one axis directly. Surge moves along the current
        /// heading and Sway moves 90° clockwise from it, both in degrees via DegToRad. Example:
        /// with heading 90 and a surge step of 2, northing gains cos(90°)·2 ≈ 0 and easting gains
        /// 2.
        /// </summary>
        private void CalculateNewReference(double stepSize, StationKeepingNudge direction)
        {
            switch (direction)
            {
                case StationKeepingNudge.Northing:

                    northingPositionReference += stepSize;
                    break;
                case StationKeepingNudge.Easting:

                    eastingPositionReference += stepSize;
                    break;
                case StationKeepingNudge.Surge:
                    IAttitudeSource attSource = AttitudeHandler.GetAttitudeSource();
                    double heading = attSource.Heading;
                    northingPositionReference += (Math.Cos(Utility.Convert.DegToRad(heading)) * stepSize);
                    eastingPositionReference += (Math.Sin(Utility.Convert.DegToRad(heading)) * stepSize);
                    break;
                case StationKeepingNudge.Sway:
                    attSource = AttitudeHandler.GetAttitudeSource();
                    heading = attSource.Heading;
                    northingPositionReference += (Math.Cos(Utility.Convert.DegToRad(heading + 90)) * stepSize);
                    eastingPositionReference += (Math.Sin(Utility.Convert.DegToRad(heading + 90)) * stepSize);
                    break;
            }

            UpdateNewReference();
        }

        #endregion Private_Functions

        #region IController_Implementation

        /// <summary>
        /// Supplied by the owner. It carries every reference and command this controller issues to
        /// the basic controllers.
        /// </summary>
        public Func<BasicControllerType, object, object> UpdateBasicController { get; set; }
        public Action<BasicControllerType, bool> SetActivationFlag { get; set; }

        /// <summary>
        /// Basic controllers the owner enables while station keeping runs.
        /// </summary>
        private readonly BasicControllerType[] activationFlags = new BasicControllerType[] { BasicControllerType.Yaw, BasicControllerType.Pitch, BasicControllerType.Roll, BasicControllerType.Depth, BasicControllerType.Displace };
        /// <summary>
        /// Only Displace is disabled when this controller is removed; the attitude and depth
        /// controllers stay as they are.
        /// </summary>
        private readonly BasicControllerType[] deactivationFlags = new BasicControllerType[] { BasicControllerType.Displace };


        #endregion IController_Implementation

    }
}
