/*
 * Supplies the roll controller's name and nine default values: PID gains 1.5, 0.1 and 0.3, an
 * output range of -6 to 6, a joystick roll gain, and a copy of the PID gains under "Def" names.
 * InitializeDefaultParameters replaces defaultParameters with a dictionary keyed by TParameter
 * members parsed from these names, so the enum needs a member for each one.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents the parameters used by the roll controller
    /// </summary>
    /// <typeparam name="TParameter"></typeparam>
    class RollParameters<TParameter>:ControllerParameters<TParameter> where TParameter:Enum
    {

        private const string CONTROLLER_NAME = "ROLL";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        /// <summary>
        /// Its default, -0.5 / 1000, evaluates to -0.0005. Because it is negative, multiplying the
        /// joystick input by it reverses that input's sign.
        /// </summary>
        private const string PARAMETER_NAME_JOYSTICK_ROLL_GAIN = "RollGain";

        /// <summary>
        /// Seeded with the same constants as Prop, Inte and Deri, so each gain appears twice in the
        /// starting map; for example, Prop and DefProp both hold 1.5.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        /// <summary>
        /// Proportional part of controller_PID for roll controller
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL = 1.5;
        /// <summary>
        /// Integral part of controller_PID for roll controller
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL = 0.1;
        /// <summary>
        /// Derivative part of controller_PID for roll controller
        /// </summary>
        private const double DEFAULT_PID_DERIVATIVE = 0.3;

        /// <summary>
        /// Max and min are symmetric about zero, giving an output range 12 wide.
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX = 6;


        private const double DEFAULT_FORCE_OUTPUT_MIN = -6;


        /// <summary>
        /// Multiplier on the joystick input
        /// </summary>
               private const double DEFAULT_JOYSTICK_ROLL_GAIN = -0.5 / 1000;


        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // Entries are added in order through Dictionary.Add. Enum.Parse throws
            // ArgumentException for a name TParameter lacks, and a later name that resolves to an
            // already added enum value throws as a duplicate key.
            defaultParameters = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL),DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL),DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE),DEFAULT_PID_DERIVATIVE},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX),6.0},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN),-6.0},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_JOYSTICK_ROLL_GAIN),DEFAULT_JOYSTICK_ROLL_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL),DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL),DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE),DEFAULT_PID_DERIVATIVE}
            }; 
        }
    }
}
