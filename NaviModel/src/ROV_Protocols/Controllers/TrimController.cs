/*
 * Keeps trim values and turns them into a thruster force request. Trims are stored normalised, set
 * from outside through Update commands or nudged by the joystick in cruise control. Control scales
 * them by per-axis maximum forces from the active joystick parameter set, optionally rotates them
 * by the vehicle's pitch and roll, and zeroes the axes an active assist mode controls. Control
 * reads state left by the constructor, Update and UpdateJoystickInput, so those calls decide what
 * the next Control returns.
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
	internal class TrimController : ITrimController
	{
		private readonly ROVControlState         controlState;
		private readonly ROVStatus                 status;
		private          GamepadState           gamepadState;
		private          Wrench                     maxForce;
		private          bool                       initialized;
		/// <summary>
		/// Active parameter set. It is replaced by the t200tuning command, after which maxForce
		/// must be recomputed.
		/// </summary>
		private          ControllerParameters<JoystickParameter> parameters = new JoystickParameters<JoystickParameter>();
		/// <summary>
		/// Normalised trims: a trim of 50 sent with updatetrims is stored as 0.5, and gettrims
		/// reports it back as 50.
		/// </summary>
		private          Wrench                     trims        = new Wrench();
		private const    double                          trimScale       = 100;
		/// <summary>
		/// Divides raw joystick axis values in cruise control and multiplies the parameter values
		/// that make up maxForce.
		/// </summary>
		private const    double                          joystickScale   = 1000;
		private          bool                       horizonEnabled = true;

		public TrimController(ROVStatus status, ROVControlState controlState)
		{
			this.status       = status;
			this.controlState = controlState;

			InitializeControlParameters();
			Initialize();
		}

		/// <summary>
		/// The order matters. Scaling first gives forces, and rotation then moves the translational
		/// part into the body frame. Assist removal runs last so that rotation cannot put force
		/// back on an axis an assist mode owns.
		/// </summary>
		public Wrench Control()
		{
			var inputForceTorqueInHUD    = ApplyTrimScale(trims);
			var inputForceTorqueInBody   = ApplyOrientation(inputForceTorqueInHUD);
			var inputForceTorqueInBodyXX = RemoveControllerDOF(inputForceTorqueInBody);

			return inputForceTorqueInBodyXX;
		}

		public void OnRemoved()
		{
		}

		public void Reset()
		{
			trims = new Wrench();
		}

		/// <summary>
		/// The payload is either an object array, whose first element names the command and whose
		/// second carries its argument, or a bare command string. Only gettrims returns a value;
		/// every other case, including any unrecognised payload, returns null.
		/// </summary>
		public object Update(object update)
		{
			if(!initialized)
			{
				Initialize();
			}

			switch(update)
			{
				case object[] updates when updates[0] as string is"updatetrims":
				{
					UpdateTrims(updates);
					break;
				}
				case object[] updates when updates[0] as string is"orientation":
				{
					UpdateOrientation(updates);
					break;
				}
				case object[] updates when updates[0] as string is"t200tuning":
				{
					// Switching parameter sets keeps the current trims but recomputes maxForce, so
					// the same normalised trim yields a different force afterwards.
					var t200Version = (bool) updates[1];

					if(t200Version)
					{
						parameters = new Joystick200Parameters<JoystickParameter>();
					}
					else
					{
						parameters = new JoystickParameters<JoystickParameter>();
					}

					InitializeControlParameters();
					break;
				}
				// Uses the joystick state last stored by UpdateJoystickInput, and each call adds
				// to the trims rather than replacing them.
				case string command when command is"cruisecontrol":
				{
					UpdateFromJoystick();
					break;
				}
				case string command when command is"gettrims":
				{
					return UpdateGetTrims();
				}
			}

			return null;
		}

		public void UpdateJoystickInput(GamepadState gamepadState)
		{
			this.gamepadState = gamepadState;
		}

		private void Initialize()
		{
			Reset();
			initialized = true;
		}

		private void UpdateTrims(object[] updates)
		{
			trims = new Wrench((EMatrix) (Wrench) updates[1] / trimScale);
		}

		private void UpdateOrientation(object[] updates)
		{
			horizonEnabled = (bool) updates[1];
		}

		private void UpdateFromJoystick()
		{
			// Entries 3, 4 and 5 take the surge, sway and heave axes. Each call adds the axis
			// value divided by 1000 and clamps the sum to [-1, 1]. For example, a surge value of
			// 200 moves a trim of 0.9 to 1.1, which is clamped to 1.0.
			trims[3,0] = Utility.Clamp(trims[3,0]                            + gamepadState.AxisValues[JoystickAxis.Surge] / joystickScale, -1, 1);
			trims[4,0] = Utility.Clamp(trims[4,0]                            + gamepadState.AxisValues[JoystickAxis.Sway] / joystickScale,  -1, 1);
			trims[5,0] = Utility.Clamp(trims[5,0]                            +
			                            gamepadState.AxisValues[JoystickAxis.Heave] /
			                            joystickScale,
			                            -1, 1);
		}

		private Wrench UpdateGetTrims() => new Wrench((EMatrix) trims * trimScale);

		private void InitializeControlParameters()
		{
			// The rotational entries get zero maximum force, so element-wise scaling cancels
			// whatever trims hold there. Entries 3 to 5 are the fore, sway and heave parameters
			// times 1000.
			maxForce = new Wrench
			{
				0,
				0,
				0,
				parameters.GetParameter(JoystickParameter.Fore)  * joystickScale,
				parameters.GetParameter(JoystickParameter.Sway)  * joystickScale,
				parameters.GetParameter(JoystickParameter.Heave) * joystickScale
			};
		}

		/// <summary>
		/// Element-wise product: a trim of 0.5 on entry 3 with a fore parameter of 0.04 gives 0.5 ×
		/// 40 = 20.
		/// </summary>
		private Wrench ApplyTrimScale(Wrench inputTrims) => new Wrench(EMatrix.ElementMul(inputTrims, maxForce));

		private Wrench ApplyOrientation(Wrench wrench)
		{
			if(horizonEnabled)
			{
				// The attitude source gives pitch and roll in degrees, which are converted to
				// radians for the trigonometry below.
				var          AttitudeData = AttitudeHandler.GetAttitudeSource();
				double       Pitch      = Utility.Convert.DegToRad(AttitudeData.Pitch);
				double       Roll       = Utility.Convert.DegToRad(AttitudeData.Roll);
				
				var HUDtoB_pitch = new EMatrix(3, 3)
			    {
					Math.Cos(Pitch), 0, -Math.Sin(Pitch),  
				    0,                  1,           0,  
				    Math.Sin(Pitch), 0,  Math.Cos(Pitch)
				 };

				// Only entries 3 to 5 are rotated, by the roll matrix times the pitch matrix. At
				// zero pitch and roll both matrices are the identity and the wrench passes
				// unchanged. Yaw is not applied.
				var HUDtoB_roll = new EMatrix(3, 3)
		    	{
					1,              0,             0,
					0, Math.Cos(Roll), Math.Sin(Roll),
				    0, -Math.Sin(Roll), Math.Cos(Roll)
				 }*HUDtoB_pitch;

				var HUDtoB = HUDtoB_roll;

				var trims_body = HUDtoB*new EMatrix(3, 1)
	            {
					wrench[3, 0],
					wrench[4, 0],
					wrench[5, 0]
				 };

				wrench[3, 0] = trims_body[0, 0];
				wrench[4, 0] = trims_body[1, 0];
				wrench[5, 0] = trims_body[2, 0];
			}

			return wrench;
		}

		private Wrench RemoveControllerDOF(Wrench wrench)
		{
			if(controlState.ModeState.RollAssistOn)
			{
				wrench[0, 0] = 0;
			}

			if(controlState.ModeState.PitchAssistOn)
			{
				wrench[1, 0] = 0;
			}

			if(controlState.ModeState.HeadingAssistOn)
			{
				wrench[2, 0] = 0;
			}

			// Depth hold and altitude hold both control vertical motion, so either one zeroes
			// entry 5.
			if(controlState.ModeState.DepthAssistOn || controlState.ModeState.AltitudeAssistOn)
			{
				wrench[5, 0] = 0;
			}

			// Orbit control removes the horizontal trims unless station keeping is also on.
			if(controlState.ModeState.OrbitControlOn && !controlState.ModeState.StationKeepingOn)
			{
				wrench[3, 0] = 0;
				wrench[4, 0] = 0;
			}

			return wrench;
		}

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
	}
}
