/*
 * Supplies the ROLL200 defaults: a PID gain triple, force limits of plus and minus 6, a joystick
 * roll gain and Def* copies of the three gains. InitializeDefaultParameters converts each name
 * into a TParameter value with Enum.Parse and stores the nine pairs in the inherited
 * defaultParameters dictionary.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class Roll200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = "ROLL200";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        /// <summary>
        /// RollGain is the only name specific to this controller. The rest reuse the Prop, Inte,
        /// Deri, FMax, FMin and Def* names that several other classes here also parse.
        /// </summary>
        private const string PARAMETER_NAME_JOYSTICK_ROLL_GAIN = "RollGain";

        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        private const double DEFAULT_PID_PROPORTIONAL = 1.5;
        private const double DEFAULT_PID_INTEGRAL = 0.1;
        private const double DEFAULT_PID_DERIVATIVE = 0.3;

        private const double DEFAULT_FORCE_OUTPUT_MAX = 6.0;
        private const double DEFAULT_FORCE_OUTPUT_MIN = -6.0;

        /// <summary>
        /// This gain is stored negative, as is the joystick pitch gain in Pitch200Parameters.
        /// </summary>
        private const double DEFAULT_JOYSTICK_ROLL_GAIN = -0.0005;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        /// <summary>
        /// If TParameter lacks any of the nine names, Enum.Parse throws ArgumentException and
        /// defaultParameters keeps its previous value. Otherwise the field is replaced, not merged.
        /// </summary>
        protected override void InitializeDefaultParameters()
        {
            this.defaultParameters = new Dictionary<TParameter, double>
            {
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE), DEFAULT_PID_DERIVATIVE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX), DEFAULT_FORCE_OUTPUT_MAX },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN), DEFAULT_FORCE_OUTPUT_MIN },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_JOYSTICK_ROLL_GAIN), DEFAULT_JOYSTICK_ROLL_GAIN },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE), DEFAULT_PID_DERIVATIVE },
            };
        }
    }
}
