/*
 * Supplies the default tuning table for the controller named WALLFACING200 as nine enum-keyed
 * doubles. These are one PID gain triple, a symmetric output limit pair, a joystick yaw gain, and
 * a second Def triple. InitializeDefaultParameters converts each name string to a member of
 * TParameter with Enum.Parse and stores the result in the inherited defaultParameters dictionary.
 * TParameter must therefore declare every name listed here, with matching case.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class WallFacing200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = $"WALLFACING200";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = $"Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = $"Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = $"Deri";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = $"FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = $"FMin";
        private const string PARAMETER_NAME_JOYSTICK_YAW_GAIN = $"YawGain";
        /// <summary>
        /// The Def names have no value constants of their own. InitializeDefaultParameters fills
        /// them from the same values as Prop, Inte and Deri, so both triples start at 6, 2 and 1.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = $"DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = $"DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = $"DefDeri";

        private const double DEFAULT_PID_PROPORTIONAL = 6.0d;
        private const double DEFAULT_PID_INTEGRAL = 2.0d;
        private const double DEFAULT_PID_DERIVATIVE = 1.0d;
        /// <summary>
        /// FMax and FMin mirror each other, giving an output range of -3.5 to 3.5. Editing only one
        /// makes the range asymmetric.
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX = 3.5d;
        private const double DEFAULT_FORCE_OUTPUT_MIN = -3.5d;
        private const double DEFAULT_JOYSTICK_YAW_GAIN = 0.0025d;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // A name missing from TParameter, or two names parsing to the same enum value, makes
            // Add throw ArgumentException before defaultParameters is assigned.
            defaultParameters = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL), DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE), DEFAULT_PID_DERIVATIVE},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX), DEFAULT_FORCE_OUTPUT_MAX},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN), DEFAULT_FORCE_OUTPUT_MIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_JOYSTICK_YAW_GAIN), DEFAULT_JOYSTICK_YAW_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL), DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE), DEFAULT_PID_DERIVATIVE}
            };
        }
    }
}
