/*
 * Supplies the YAW controller's default settings: a PID gain triple, force limits of plus and
 * minus 3.5, a joystick yaw gain, Def* copies of the gains and a Tau value.
 * InitializeDefaultParameters parses each name into a TParameter value and stores the ten pairs in
 * the inherited defaultParameters dictionary.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    internal class YawParameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        /// <summary>
        /// Unlike the names in the T200_parameters classes, this one has no 200 suffix.
        /// GetControllerName returns it unchanged.
        /// </summary>
        private const string CONTROLLER_NAME = "YAW";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        private const string PARAMETER_NAME_JOYSTICK_YAW_GAIN = "YawGain";

        /// <summary>
        /// The Def* entries receive the same constants as Prop, Inte and Deri, so changing
        /// DEFAULT_PID_PROPORTIONAL alters the defaults of both keys.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        /// <summary>
        /// Tau is parsed like every other name, so TParameter must declare it too.
        /// Pitch200Parameters also has a Tau, set to 2.0 instead of 0.5.
        /// </summary>
        private const string PARAMETER_NAME_TAU = "Tau";

        private const double DEFAULT_PID_PROPORTIONAL = 6.0;
        private const double DEFAULT_PID_INTEGRAL = 2.0;
        private const double DEFAULT_PID_DERIVATIVE = 1.0;

        private const double DEFAULT_FORCE_OUTPUT_MAX = 3.5;
        private const double DEFAULT_FORCE_OUTPUT_MIN = -3.5;

        private const double DEFAULT_JOYSTICK_YAW_GAIN = 0.0025;

        private const double DEFAULT_TAU = 0.5;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // A fresh dictionary replaces the field. A name missing from TParameter makes
            // Enum.Parse throw before the assignment, so the old defaults remain.
            this.defaultParameters = new Dictionary<TParameter, double>
            {
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE), DEFAULT_PID_DERIVATIVE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX), DEFAULT_FORCE_OUTPUT_MAX },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN), DEFAULT_FORCE_OUTPUT_MIN },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_JOYSTICK_YAW_GAIN), DEFAULT_JOYSTICK_YAW_GAIN },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE), DEFAULT_PID_DERIVATIVE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_TAU), DEFAULT_TAU },
            };
        }
    }
}
