using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents the parameters used by the pitch controller
    /// </summary>
    /// <typeparam name="TParameter"></typeparam>
    class PitchParameters<TParameter>:ControllerParameters<TParameter> where TParameter:Enum
    {

        /// <summary>
        /// Controller name used to route a ParameterUpdate to this parameter set.
        /// </summary>
        private const string CONTROLLER_NAME = "PITCH";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        /// <summary>
        /// Scales joystick pitch input. The default is negative, so the stick direction is
        /// inverted: -1.0 / 100 gives -0.01.
        /// </summary>
        private const string PARAMETER_NAME_JOYSTICK_PITCH_GAIN = "PitchGain";

        /// <summary>
        /// The stick deadzone is a fraction of full travel: 5.0 / 100 gives 0.05, which is 5%.
        /// </summary>
        private const string PARAMETER_NAME_DEADZONE = "Deadzone";

        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";
        /// <summary>
        /// Tau has no Def* copy, so once it is updated its starting value is not kept in this set.
        /// </summary>
        private const string PARAMETER_NAME_TAU = "Tau";

        /// <summary>
        /// Proportional part of controller_PID for pitch controller
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL = 6;
        /// <summary>
        /// Integral part of controller_PID for pitch controller
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL = 1.9;
        /// <summary>
        /// Derivative part of controller_PID for pitch controller
        /// </summary>
        private const double DEFAULT_PID_DERIVATIVE = 2;

        /// <summary>
        /// Output limits are symmetric at 12 and -12.
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX = 12;

       
        private const double DEFAULT_FORCE_OUTPUT_MIN = -12;


        /// <summary>
        /// Multiplier on the joystick input
        /// </summary>
               private const double DEFAULT_JOYSTICK_PITCH_GAIN = -1.0 / 100;

        /// <summary>
        /// A threshold applied before stick value is evaluated first. the stick value that will be used for computation
        /// </summary>
        private const double DEFAULT_DEADZONE = 5.0 / 100;

        /// <summary>
        /// The time-constant applied before stick value is evaluated.
        /// 0.0 equals 0% meaning no time-constant is applied, 0.92 equals 92% is the following way:
        /// 92 is deducted from 100 equals 8, 8 multiplied by the core rate equals 4, 1 devided by 4 equals 0.25 that is the time-constant.
        /// </summary>
        private const double DEFAULT_TAU = 2;
        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // Entries run from the PID gains, through the limits, joystick gain and deadzone, to
            // the Def* copies, and Tau comes last.
            defaultParameters = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL),DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL),DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE),DEFAULT_PID_DERIVATIVE},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX),DEFAULT_FORCE_OUTPUT_MAX},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN),DEFAULT_FORCE_OUTPUT_MIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_JOYSTICK_PITCH_GAIN),DEFAULT_JOYSTICK_PITCH_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_DEADZONE),DEFAULT_DEADZONE},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL),DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL),DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE),DEFAULT_PID_DERIVATIVE},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_TAU),DEFAULT_TAU}
            };
        }
    }
}
