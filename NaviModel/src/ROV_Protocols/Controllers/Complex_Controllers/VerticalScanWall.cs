using System;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Controllers.Pattern_Handling;
using NaviModel.ROV_Protocols.Controllers.Trajectory_Handling;
using NaviModel.ROV_Protocols.ROV_Information;

namespace NaviModel.ROV_Protocols.Controllers.Complex_Controllers
{
    /// <summary>
    /// Scans a vertical wall in front of the vehicle in a lawn-mower pattern (ScanWallPatternHandler):
    /// KeepDistance holds the distance to the wall, DisplaceBodyFrame follows the sideways legs,
    /// Depth the downward legs, which go from the start depth down to Min altitude above the
    /// seabed. Yaw holds the start heading, or HeadingCorrection keeps the vehicle facing the wall
    /// when heading correction is on.
    /// </summary>
    internal class VerticalScanWall : IComplexController
    {
        private readonly ROVStatus status;
        private readonly ROVControlState controlState;

        private ScanWallPatternHandler patternHandler;
        private bool paused;
        private bool correctHeading;
        private double alphaDistance = 1;
        private double alphaNav = 1;
        private double alphaHeading = 1;

        public Func<BasicControllerType, object, object> UpdateBasicController { get; set; }
        public Action<BasicControllerType, bool> SetActivationFlag { get; set; }

        private readonly BasicControllerType[] activationFlags = { BasicControllerType.KeepDistance, BasicControllerType.DisplaceBodyFrame, BasicControllerType.Depth, BasicControllerType.Yaw };
        private readonly BasicControllerType[] deactivationFlags = { BasicControllerType.KeepDistance, BasicControllerType.DisplaceBodyFrame, BasicControllerType.HeadingCorrection };

        public VerticalScanWall(ROVStatus status, ROVControlState controlState, Func<BasicControllerType, object, object> UpdateBasicController, Action<BasicControllerType, bool> SetActivationFlag)
        {
            this.status = status;
            this.controlState = controlState;
            this.UpdateBasicController = UpdateBasicController;
            this.SetActivationFlag = SetActivationFlag;
        }

        /// <summary>
        /// Holds depth and heading where the vehicle is; sideways motion follows the pattern's
        /// trajectory and surge is left to the distance keeping.
        /// </summary>
        public void Initialize()
        {
            controlState.ModeState.ScanWallControlOn = true;
            UpdateBasicController(BasicControllerType.Depth, status.PressureDepth);
            UpdateBasicController(BasicControllerType.Yaw, status.ROVHeading);
            UpdateBasicController(BasicControllerType.DisplaceBodyFrame, new object[] { "externaltrajectory", true });
            UpdateBasicController(BasicControllerType.DisplaceBodyFrame, new object[] { "blockforward", true });
        }

        /// <summary>
        /// One control cycle: the next trajectory point of the current leg becomes the sideways or
        /// depth reference. True when the pattern has just moved to its next leg.
        /// </summary>
        public bool ReferenceControl()
        {
            if (patternHandler == null || paused)
                return false;

            TrajectoryPoint point = patternHandler.Advance();
            if (patternHandler.IsOnHorizontalPatternElement)
            {
                UpdateBasicController(BasicControllerType.DisplaceBodyFrame, new object[] { "reference", status.LocalDeadReckoningForePosition, point.Position, 0.0, point.Velocity });
                UpdateBasicController(BasicControllerType.Depth, patternHandler.DepthReference);
            }
            else
            {
                UpdateBasicController(BasicControllerType.DisplaceBodyFrame, new object[] { "reference", status.LocalDeadReckoningForePosition, patternHandler.SwayRefernce });
                UpdateBasicController(BasicControllerType.Depth, point.Position);
            }
            return patternHandler.PatternElementSwitched;
        }

        /// <summary>
        /// Start: distance, max horizontal, min altitude, start to starboard, spacing, velocity.
        /// Tuning: 'T' distance gain, 'N' navigation gain, 'A' heading gain (alpha 0..1, 0.5
        /// default). Named: the three gains read back, "correctheading" and "pauseunpause".
        /// </summary>
        public object Update(object update)
        {
            // A single value comes unwrapped from the controller manager.
            object[] o = update as object[] ?? new object[] { update };

            if (o[0] is string name)
            {
                switch (name)
                {
                    case "alphadistance": return alphaDistance;
                    case "alphanav": return alphaNav;
                    case "alphaheading": return alphaHeading;
                    case "correctheading":
                        correctHeading = (bool)o[1];
                        SetActivationFlag(BasicControllerType.HeadingCorrection, correctHeading);
                        SetActivationFlag(BasicControllerType.Yaw, !correctHeading);
                        if (!correctHeading)
                            UpdateBasicController(BasicControllerType.Yaw, status.ROVHeading);
                        return null;
                    case "pauseunpause":
                        paused = (bool)o[1];
                        UpdateBasicController(BasicControllerType.DisplaceBodyFrame, new object[] { "pausecontrol", paused });
                        return null;
                }
                return null;
            }

            if (o[0] is char c)
            {
                switch (c)
                {
                    case 'T':
                        alphaDistance = (double)o[1];
                        UpdateBasicController(BasicControllerType.KeepDistance, new object[] { 'A', 0.0, alphaDistance });
                        break;
                    case 'N':
                        // The sideways controller takes full gains only, so this value is kept for
                        // the panel.
                        alphaNav = (double)o[1];
                        break;
                    case 'A':
                        alphaHeading = (double)o[2];
                        UpdateBasicController(BasicControllerType.HeadingCorrection, new object[] { 'A', 0.0, alphaHeading });
                        break;
                }
                return null;
            }

            if (o.Length == 6)
                Start((double)o[0], (double)o[1], (double)o[2], (bool)o[3], (double)o[4], (double)o[5]);
            return null;
        }

        /// <summary>
        /// The pattern starts at the vehicle's present local position and depth and goes down as
        /// far as the altitude allows (no altitude: one sideways leg only).
        /// </summary>
        private void Start(double distance, double maxHorizontal, double minAltitude, bool startStarboard, double spacing, double velocity)
        {
            UpdateBasicController(BasicControllerType.KeepDistance, distance);
            double altitude = status.DVLAltitude;
            double maxVertical = double.IsNaN(altitude) ? 0 : Math.Max(0, altitude - minAltitude);
            double[] start = { status.LocalDeadReckoningForePosition, status.LocalDeadReckoningStarboardPosition, status.PressureDepth };
            velocity = Utility.Clamp(velocity, ScanWallPatternHandler.AverageScaningVelocityMin, ScanWallPatternHandler.AverageScaningVelocityMax);
            patternHandler = new ScanWallPatternHandler(maxHorizontal, maxVertical, spacing, start, velocity, startStarboard);
            paused = false;
        }

        public void UpdateJoystickInput(GamepadState gamepadState)
        {
        }

        public void Reset()
        {
            patternHandler = null;
            paused = false;
        }

        public void OnRemoved()
        {
            controlState.ModeState.ScanWallControlOn = false;
            UpdateBasicController(BasicControllerType.DisplaceBodyFrame, new object[] { "blockforward", false });
            UpdateBasicController(BasicControllerType.DisplaceBodyFrame, new object[] { "externaltrajectory", false });
        }

        public BasicControllerType[] GetActivationFlags()
        {
            return activationFlags;
        }

        public BasicControllerType[] GetDeactivationFlags()
        {
            return deactivationFlags;
        }
    }
}
