/*
 * Turns the latest gamepad axes into a six-component wrench: roll, pitch and yaw moments followed
 * by surge, sway and heave forces, each axis multiplied by a gain from the current parameter set.
 * UpdateJoystickInput stores the gamepad state, and Control reads whatever state was stored most
 * recently. When horizon mode is on, the three forces are rotated by the vehicle's pitch and roll.
 * Afterwards, components held by active assist modes are set to zero, and so are all forces while
 * trims are locked. Update switches the parameter set, the horizon and reverse options, and the
 * trim lock.
 */
using System;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;

namespace NaviModel.ROV_Protocols.Controllers
{
    /// <summary>
    /// The body frame joystick controller calculates the joystick control in the ROV body-fixed frame.
    /// </summary>
    internal class JoystickBodyFrameController : IJoystickController, IControl
    {
        private readonly ROVControlState controlState;
        private readonly ROVStatus status;
        private GamepadState gamepadState;

        private enum JoystickParameter
        {
            Fore,
            Aft,
            Heave,
            Sway,
            Pitch,
            Roll,
            Yaw
        }

        /// <summary>
        /// Set through Update: key "1" switches horizon correction and key "2" reverses surge and
        /// sway. lockTrimsDOF is set by "cruisecontrol" and cleared once the translational stick
        /// returns to zero.
        /// </summary>
        private bool horizonEnabled = true;
        private bool lockTrimsDOF = false;
        private bool reverseXYEnabled = false;

        private double maxSurge;
        private double maxSway;
        private double maxHeave;

        /// <summary>
        /// When null, Control fetches AttitudeHandler.GetAttitudeSource() on every call.
        /// </summary>
        private IAttitudeSource attitudeSource;

        /// <summary>
        /// Replaced by a "t200tuning" update, after which the limits below are recomputed.
        /// </summary>
        private ControllerParameters<JoystickParameter> parameters = new JoystickParameters<JoystickParameter>();
        private EMatrix previousInput = new EMatrix(6, 1);

        public JoystickBodyFrameController(ROVStatus status, ROVControlState controlState, IAttitudeSource attitudeSource = null)
        {
            this.status = status;
            this.controlState = controlState;
            this.attitudeSource = attitudeSource;

            InitializeControlParameters();
        }

        /// <summary>
        /// Sets up the control parameters
        /// </summary>
        /// <returns>Initialized or not</returns>
        private bool InitializeControlParameters()
        {
            // Limits are derived from the current gains and recomputed each time the parameter set
            // is replaced. maxSurge takes the larger of 900/Fore and 900/Aft, so it follows the
            // smaller of the two gains.
            maxSurge = (0.0005 * Math.Max(900 / parameters.GetParameter(JoystickParameter.Fore), 900 / parameters.GetParameter(JoystickParameter.Aft)));
            maxSway = 0.45 / parameters.GetParameter(JoystickParameter.Sway);
            maxHeave = 0.45 / parameters.GetParameter(JoystickParameter.Heave);
            return true;
        }

        /// <summary>
        /// Removes assisted DOFs from the control.
        /// </summary>
        /// <param name="wrench">The control.</param>
        /// <returns>Wrench, only with controller free DOFs</returns>
        private EMatrix RemoveControllerDOF(EMatrix wrench)
        {
            // Indices 0 to 2 are the roll, pitch and yaw moments and index 5 is heave, so each
            // assist mode zeroes the component it controls. The matrix is changed in place, and
            // the same instance is returned.
            if (controlState.ModeState.RollAssistOn)
            {
                wrench[0, 0] = 0;
            }
            if (controlState.ModeState.PitchAssistOn)
            {
                wrench[1, 0] = 0;
            }
            if (controlState.ModeState.HeadingAssistOn)
            {
                wrench[2, 0] = 0;
            }
            if (controlState.ModeState.DepthAssistOn || controlState.ModeState.AltitudeAssistOn)
            {
                wrench[5, 0] = 0;
            }

            // Surge and sway are left to orbit control, except when station keeping is also on.
            if (controlState.ModeState.OrbitControlOn && !controlState.ModeState.StationKeepingOn)
            {
                wrench[3, 0] = 0;
                wrench[4, 0] = 0;
            }

            return wrench;
        }
        /// <summary>
        /// Removes trim DOFs from the result, so the controller works independent of the trims.
        /// </summary>
        /// <param name="wrench">Wrench, with trims DOF disabled</param>
        /// <returns></returns>
        private EMatrix RemoveTrimDOF(EMatrix wrench)
        {
            // Zeroes all three forces while the rotational moments pass through.
            if (lockTrimsDOF)
            {
                wrench[3, 0] = 0;
                wrench[4, 0] = 0;
                wrench[5, 0] = 0;
            }
            return wrench;
        }

        public Wrench Control()
        {
            IAttitudeSource source = attitudeSource;
            if (source == null)
                source = AttitudeHandler.GetAttitudeSource();

            // Attitude arrives in degrees and is converted for the trigonometric functions below.
            double pitch = Utility.Convert.DegToRad(source.Pitch);
            double roll = Utility.Convert.DegToRad(source.Roll);

            // The Fore gain is the default, and the Aft gain applies when the commanded motion is
            // aft. Without reversal, that means a negative surge axis. With reversal, the axis is
            // negated later, so a positive axis becomes aft: with surge 0.5 the gain is Aft and
            // the surge force is 0.5 × Aft × −1.
            double surgeForceGain = parameters.GetParameter(JoystickParameter.Fore);
            if (gamepadState.AxisValues[JoystickAxis.Surge] < 0 &&
                reverseXYEnabled == false)
            {
                surgeForceGain = parameters.GetParameter(JoystickParameter.Aft);
            }
            else if (gamepadState.AxisValues[JoystickAxis.Surge] > 0 &&
                reverseXYEnabled)
            {
                surgeForceGain = parameters.GetParameter(JoystickParameter.Aft);
            }

            double reverse = 1;
            if (reverseXYEnabled)
            {
                reverse = -1;
            }

            EMatrix result = new EMatrix(6, 1) {
                gamepadState.AxisValues[JoystickAxis.Roll] * parameters.GetParameter(JoystickParameter.Roll),
                gamepadState.AxisValues[JoystickAxis.Pitch] * parameters.GetParameter(JoystickParameter.Pitch),
                gamepadState.AxisValues[JoystickAxis.Yaw] * parameters.GetParameter(JoystickParameter.Yaw),
                (gamepadState.AxisValues[JoystickAxis.Surge] * surgeForceGain) * reverse,
                (gamepadState.AxisValues[JoystickAxis.Sway] * parameters.GetParameter(JoystickParameter.Sway) )* reverse,
                gamepadState.AxisValues[JoystickAxis.Heave] * parameters.GetParameter(JoystickParameter.Heave) };
            // Only the three forces are rotated, by pitch first and then by roll. At zero pitch
            // and roll, both matrices are the identity, so the forces pass through unchanged.
            if (horizonEnabled)
            {
                EMatrix RotPitch = new EMatrix(3, 3) {
                    Math.Cos(pitch),0,-Math.Sin(pitch),
                     0,1,0,
                     Math.Sin(pitch),0,Math.Cos(pitch) };
                EMatrix RotRoll = new EMatrix(3, 3);
                RotRoll.Add(1);
                RotRoll.Add(0);
                RotRoll.Add(0);

                RotRoll.Add(0);
                RotRoll.Add(Math.Cos(roll));
                RotRoll.Add(Math.Sin(roll));

                RotRoll.Add(0);
                RotRoll.Add(-Math.Sin(roll));
                RotRoll.Add(Math.Cos(roll));

                EMatrix fin = new EMatrix(3, 1) { result[3, 0], result[4, 0], result[5, 0] };
                EMatrix r = RotRoll * RotPitch * fin;
                result[3, 0] = r[0, 0];
                result[4, 0] = r[1, 0];
                result[5, 0] = r[2, 0];
            }
            EMatrix controlResult = new EMatrix(6, 1);
            controlResult = result;

            // The assist and trim masks run after the horizon rotation, so a zeroed component
            // stays zero even if the rotation moved force into it.
            controlResult = RemoveControllerDOF(controlResult);
            controlResult = RemoveTrimDOF(controlResult);

            return new Wrench(controlResult);            // N and Nm
        }

        public void OnRemoved() { }
        /// <summary>
        /// Accepts three forms and always returns null. The first is an object array starting with
        /// "t200tuning", whose second element picks Joystick200Parameters when true and
        /// JoystickParameters otherwise. The second is a two-element array with key "1" or "2" and
        /// a bool. The third is the string "cruisecontrol". Other keys and values are ignored.
        /// </summary>
        public object Update(object update)
        {
            if (update is object[])
            {
                object[] param = (object[])update;

                if (param[0] as string == "t200tuning")
                {
                    if ((bool)param[1])
                    { parameters = new Joystick200Parameters<JoystickParameter>(); }

                    else { parameters = new JoystickParameters<JoystickParameter>(); }
                    InitializeControlParameters();
                }

                else if (param[0] is string && param.Length == 2)
                {
                    switch ((string)param[0])
                    {
                        case "1":
                            horizonEnabled = (bool)param[1];
                            break;
                        case "2":
                            reverseXYEnabled = (bool)param[1];
                            break;
                    }
                }
            }
            else if (update is string && (string)update == "cruisecontrol")
            {
                if (ROV.DebugMode)
                    GlobalSingleton.LogError("[JBFC_Debug] Trim DOF locked.");
                lockTrimsDOF = true;
            }
            return null;
        }

        public void UpdateJoystickInput(GamepadState gamepadState)
        {
            this.gamepadState = gamepadState;
            // Unlocking needs surge, sway and heave to read exactly zero at the same time; any
            // remaining deflection keeps the lock.
            if (lockTrimsDOF)
            {
                double surge = gamepadState.AxisValues[JoystickAxis.Surge];
                double sway = gamepadState.AxisValues[JoystickAxis.Sway];
                double heave = gamepadState.AxisValues[JoystickAxis.Heave];
                if (surge == 0 && sway == 0 && heave == 0)
                {
                    if (ROV.DebugMode)
                        GlobalSingleton.LogError("[JBFC_Debug] Trim DOF unlocked..");
                    lockTrimsDOF = false;
                }
            }
        }

        /// <summary>
        /// Does nothing, so a reset leaves the parameter set, the options and the trim lock as they
        /// are.
        /// </summary>
        public void Reset()
        {
        }
    }
}
