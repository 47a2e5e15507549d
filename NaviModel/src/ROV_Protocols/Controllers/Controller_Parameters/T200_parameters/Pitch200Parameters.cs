/*
 * Gives the PITCH200 controller its default settings: a PID gain triple, force limits of plus and
 * minus 12, a joystick pitch gain, a deadzone, Def* copies of the gains and a Tau value.
 * InitializeDefaultParameters parses each name into a TParameter value and stores the eleven pairs
 * in the inherited defaultParameters dictionary.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class Pitch200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = "PITCH200";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        /// <summary>
        /// TParameter must declare PitchGain and Deadzone with this exact casing, or Enum.Parse
        /// throws ArgumentException.
        /// </summary>
        private const string PARAMETER_NAME_JOYSTICK_PITCH_GAIN = "PitchGain";
        private const string PARAMETER_NAME_DEADZONE = "Deadzone";

        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        private const string PARAMETER_NAME_TAU = "Tau";

        /// <summary>
        /// These gains and the 12.0 limit match the pitch group in Depth200Parameters, which keeps
        /// its own constants, so edits here do not carry over.
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL = 6.0;
        private const double DEFAULT_PID_INTEGRAL = 1.9;
        private const double DEFAULT_PID_DERIVATIVE = 2.0;

        private const double DEFAULT_FORCE_OUTPUT_MAX = 12.0;
        private const double DEFAULT_FORCE_OUTPUT_MIN = -12.0;

        /// <summary>
        /// This joystick pitch gain is negative, unlike the positive Pitch gain in
        /// Joystick200Parameters. The sign is stored as is.
        /// </summary>
        private const double DEFAULT_JOYSTICK_PITCH_GAIN = -0.01;
        private const double DEFAULT_DEADZONE = 0.05;

        /// <summary>
        /// Tau has the same name as the Tau entry in YawParameters, but each controller holds its
        /// own value: 2.0 here and 0.5 there.
        /// </summary>
        private const double DEFAULT_TAU = 2.0;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // Replaces defaultParameters with a fresh dictionary. The Def* entries get the same
            // constants as Prop, Inte and Deri.
            this.defaultParameters = new Dictionary<TParameter, double>
            {
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE), DEFAULT_PID_DERIVATIVE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX), DEFAULT_FORCE_OUTPUT_MAX },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN), DEFAULT_FORCE_OUTPUT_MIN },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_JOYSTICK_PITCH_GAIN), DEFAULT_JOYSTICK_PITCH_GAIN },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_DEADZONE), DEFAULT_DEADZONE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE), DEFAULT_PID_DERIVATIVE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_TAU), DEFAULT_TAU },
            };
        }
    }
}
