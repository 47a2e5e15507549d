/*
 * Produces a yaw moment that drives the measured heading toward a reference. The reference is
 * stepped by the joystick yaw axis on a timed clock, wrapped, optionally smoothed by a first-order
 * filter, and compared with the measured heading as a shortest-way error fed to PID. Control
 * returns a 6x1 wrench whose third appended value is the yaw moment and whose other values are
 * zero. Update takes tagged commands, reference offsets and gain changes. Activate seeds the
 * reference from the current heading and reloads gains; OnRemoved clears the shared mode flags.
 */
using System;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Rate_Handling;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Math = System.Math;

namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
	class YawController : BaseBasicController
	{
		double Kp;
		double Ki;
		double Kd;

		double maxMoment;
		double minMoment;
		double tau; //Filter bandwidth
		double previousIError;
		double previousError;

		/// <summary>
		/// Heading target in degrees. Joystick steps keep it within ±360, but Update offsets and
		/// direct sets are unbounded, so CalculateYawReference folds a copy back.
		/// </summary>
		double headingReference;
		/// <summary>
		/// Last filter output in degrees, re-seeded from the measured heading whenever the
		/// reference jumps or the filtering mode toggles.
		/// </summary>
		double previousFilterState;
		bool allowHeadingFilteringPrevState;

		ROvClock clock;

		/// <summary>
		/// Degrees added per joystick tick before scaling by the yaw gain.
		/// </summary>
		const double DefaultStepSize = 4;
		const double DefaultRate = 15;

		/// <summary>
		/// While true, joystick ticks leave the reference unchanged.
		/// </summary>
		bool isLocked;
		/// <summary>
		/// When false the joystick is not read at all; Reset sets it back to true.
		/// </summary>
		bool allowJoysticReferenceChange;

		private enum YawParameter
		{
			Prop,
			Inte,
			Deri,
			FMax,
			FMin,
			YawGain,
			DefProp,
			DefInte,
			DefDeri,
			Tau,
		}


		public override BasicControllerType ControllerType => BasicControllerType.Yaw;


		/// <summary>
		/// The filter starts at the measured heading; headingReference stays 0 until Activate or
		/// Update sets it.
		/// </summary>
		public YawController(ROVStatus status, ROVControlState controlState) : base(status, controlState)
		{
			InitializeControlParameters();

			clock = new ROvClock();
			allowJoysticReferenceChange = true;

			previousFilterState = AttitudeHandler.GetAttitudeSource().Heading;
		}


		/// <summary>
		/// Default gain set; the t200tuning tag swaps it for the Yaw200 set.
		/// </summary>
		ControllerParameters<YawParameter> parameters = new YawParameters<YawParameter>();

		bool InitializeControlParameters()
		{
			Kp = parameters.GetParameter(YawParameter.Prop);
			Ki = parameters.GetParameter(YawParameter.Inte);
			Kd = parameters.GetParameter(YawParameter.Deri);

			minMoment = parameters.GetParameter(YawParameter.FMin);
			maxMoment = parameters.GetParameter(YawParameter.FMax);

			tau = parameters.GetParameter(YawParameter.Tau); //Filter bandwidth

			return true;
		}



		double CalculateYawReference()
		{
			if (allowJoysticReferenceChange)
			{
				double signal;
				if (gamepadState.JoystickGain.IsUniversalGain)
					signal = gamepadState.AxisValues[JoystickAxis.Yaw] / gamepadState.JoystickGain.Universal;
				else
					signal = gamepadState.AxisValues[JoystickAxis.Yaw] / gamepadState.JoystickGain.Gains[JoystickAxis.Yaw];

				// A gain-scaled signal below 5 in magnitude counts as a centred stick.
				double stopThreshold = 5;
				bool isStationary = Math.Abs(signal) < stopThreshold;

				int delay = 40;
				if (!isStationary)
				{
					// Tick interval shrinks with deflection: signal 100 gives 40/15*10 ≈ 26;
					// signal 5 gives 533, clamped to 40.
					delay = (int)(40.0 / 15 * (1000 / Math.Abs(signal)));
					delay = (int)Utility.Clamp(delay, 1, 40);
				}

				if (clock.Tic(delay) && !isStationary && !isLocked)
				{
					// Each tick moves the reference by 4 times the yaw gain in the stick's
					// direction and wraps once past ±360.
					headingReference += DefaultStepSize * gamepadState.JoystickGain.Gains[JoystickAxis.Yaw] * Math.Sign(signal);
					if (Math.Abs(headingReference) >= 360)
						headingReference -= 360 * Math.Sign(headingReference);

					// Moving the filter state with the reference means joystick steps pass through
					// unsmoothed.
					previousFilterState = headingReference;
				}
			}

			double reference = headingReference;
			// Empty-bodied loops bring a copy into (-360, 360) without changing headingReference.
			for (; reference >= 360; reference -= 360) ;
			for (; reference <= -360; reference += 360) ;


			// Re-seeding on a toggle starts the smoothing from where the vehicle points.
			if (controlState.ModeState.AllowHeadingFiltering != allowHeadingFilteringPrevState)
			{
				ResetFilterState();

				allowHeadingFilteringPrevState = controlState.ModeState.AllowHeadingFiltering;
			}

			if (controlState.ModeState.AllowHeadingFiltering)
				reference = HeadingInputFilter(reference, ref previousFilterState);

			/// This will change domain [0, 360] to [-180, 180]
			/// Required by control to work correctly.
			if (reference > 180)
				reference -= 360;

			return reference;
		}

		/// <summary>
		/// E.g. input 350 with state 10: the gap of 340 exceeds 180, so the state becomes 370 and
		/// the output moves down toward 350.
		/// </summary>
		double HeadingInputFilter(double input, ref double previousFilterState)
		{
			/// This will always lead to the shortest route when change is made.
			/// If using [0, 360] on reference, heading will go in the long way
			/// around if reference jumps over the 0/360 interface.
			if (Math.Abs(input - previousFilterState) > 180)
				previousFilterState -= 360 * Math.Sign(previousFilterState - input);

			// With a = 1 - exp(-Ts/tau), tau 0.5 gives a ≈ 0.049, so each call moves about 5% of
			// the way to the input.
			double Ts = 0.025;
			double a = 1 - Math.Exp(-Ts / tau);

			double output = (1 - a) * previousFilterState + a * input;

			previousFilterState = output;

			return output;
		}


		protected void ResetFilterState()
		{
			previousFilterState = AttitudeHandler.GetAttitudeSource().Heading;
		}


		public override Wrench Control()
		{
			IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();
			IRateSource rateSource = RateHandler.GetRateSource();

			double error, deriState;

			//References
			double yawReference = CalculateYawReference();

			// Without rates or attitude, PID gets zero error and zero derivative state; the
			// reference is still computed so joystick steps keep counting.
			if (!RateHandler.RatesAvailable || !AttitudeHandler.MotionAvailable)
			{
				error = 0;
				deriState = 0;
			}
			else
			{
				double currentHeading = Utility.Convert.DegToRad(attitudeSource.Heading);

				//States
				deriState = rateSource.Z;
				// The measured yaw rate is the derivative state. E.g. reference -170° against
				// heading 170° gives -340°, which the check below turns into +20°.
				error = Utility.Convert.DegToRad(yawReference) - currentHeading;

				//Shortest rotation
				if (Math.Abs(error) > Math.PI)
					error -= 2 * Math.PI * Math.Sign(error);
			}

			double yawMoment = PID(error, deriState, ref previousIError, ref previousError, Kp, Ki, Kd, maxMoment, minMoment);

			EMatrix moments = new EMatrix(6, 1); //6DOF force/moment vector
			moments.Add(0);
			moments.Add(0);
			moments.Add(yawMoment);
			moments.Add(0);
			moments.Add(0);
			moments.Add(0);

			double headingReferenceViz;

			if (headingReference < 0)
				yawReference += 360;

			//Display domain pi - pi in cockpit [0;360[ ...
			headingReferenceViz = headingReference;
			// Cockpit shows [0, 360): e.g. -30 becomes 330, then rounded to a whole degree.
			if (headingReferenceViz < 0)
				headingReferenceViz += 360;


			controlState.ModeState.HeadingReference = Math.Round(headingReferenceViz, 0);

			return new Wrench(moments);

		}





		/// <summary>
		/// Only the query tags return a value; every other path returns null.
		/// </summary>
		public override object Update(object update)
		{
			if (update is object[])
			{
				object[] input = (object[])update;

				if (input[0] is string)
				{
					string tag = (string)input[0];
					if (tag == "adjustablereference")
						allowJoysticReferenceChange = (bool)input[1];
					else if (tag == "defaultrate")
						return DefaultRate;
					else if (tag == "defaultstepsize")
						return DefaultStepSize;
					else if (tag == "alpha")
						return Kp / parameters.GetParameter(YawParameter.DefProp);
					else if (tag == "t200tuning")
					{
						if ((bool)input[1])
							this.parameters = new Yaw200Parameters<YawParameter>();
						else
							this.parameters = new YawParameters<YawParameter>();

						InitializeControlParameters();
					}

				}
				else
				{
					char type = (char)input[0];
					// For every char tag input[1] is unboxed as a double first, so 'A' and 'T'
					// also need a double there.
					double value = (double)input[1];

					if (type == '+')
					{
						headingReference += value;
						ResetFilterState();
					}
					else if (type == '-')
					{
						headingReference -= value;
						ResetFilterState();
					}
					else if (type == 'A')
					{
						// Kp scales with alpha; Ki and Kd factors pass through 0.9 and 0.65 at
						// alpha 0.5, e.g. alpha 1 gives 1.0 and 1.0, alpha 0 gives 0.8 and 0.3.
						double alpha = (double)input[2];
						Kp = alpha * parameters.GetParameter(YawParameter.DefProp);
						double factorInte = 0.20000000000000007 * (alpha - 0.5) + 0.9;
						Ki = factorInte * parameters.GetParameter(YawParameter.DefInte);
						double factorDeri = 0.7000000000000001 * (alpha - 0.5) + 0.65;
						Kd = factorDeri * parameters.GetParameter(YawParameter.DefDeri);

						ControllerParameterWriter.Write(parameters.GetControllerName(), YawParameter.Prop.ToString(), Kp);
						ControllerParameterWriter.Write(parameters.GetControllerName(), YawParameter.Inte.ToString(), Ki);
						ControllerParameterWriter.Write(parameters.GetControllerName(), YawParameter.Deri.ToString(), Kd);
					}
					else if (type == 'T')
					{
						Kp = (double)input[1];
						Ki = (double)input[2];
						Kd = (double)input[3];
					}
				}
			}
			else if (update is bool)
			{
				isLocked = (bool)update;
			}
			else if (update is double)
			{
				headingReference = (double)update;
				ResetFilterState();
			}

			return null;
		}



		public override void Reset()
		{
			allowJoysticReferenceChange = true;
			ResetFilterState();
		}
		/// <summary>
		/// Also clears the PID error memory, so nothing accumulated before activation carries over.
		/// </summary>
		public override bool Activate()
		{
			Reset();

			IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();

			headingReference = attitudeSource.Heading;

			previousIError = 0;
			previousError = 0;

			controlState.ModeState.HeadingReference = headingReference;
			controlState.ModeState.HeadingAssistOn = true;
			controlState.MotorState.YawControlled = true;

			/// Will only set parameters to most recent on activate.
			/// OBS! Will overwrite any parameters made in session.
			parameters.Initialize();

			InitializeControlParameters();


			return base.Activate();
		}


		/// <summary>
		/// Undoes the flags Activate set, sets the shown reference to NaN and drops any lock.
		/// </summary>
		public override void OnRemoved()
		{
			base.OnRemoved();

			controlState.MotorState.YawControlled = false;
			controlState.ModeState.HeadingAssistOn = false;
			controlState.ModeState.HeadingReference = double.NaN;
			isLocked = false;
			controlState.ModeState.HeadingAssistLocked = false;
		}
	}
}
