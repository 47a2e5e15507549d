/*
 * Supplies the wall-facing controller's name and nine default values: PID gains 6, 2 and 1, an
 * output range of -3.5 to 3.5, a joystick yaw gain of 0.0025, and a second copy of the PID gains
 * under "Def" names. InitializeDefaultParameters assigns a new dictionary to defaultParameters,
 * resolving each name to a TParameter member with Enum.Parse. The enum must therefore declare all
 * nine names with this exact casing.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents the parameters used by the wall facing controller
    /// </summary>
    /// <typeparam name="TParameter"></typeparam>
    class WallFacingParameters<TParameter>:ControllerParameters<TParameter> where TParameter:Enum
    {

        private const string CONTROLLER_NAME = "WALLFACING";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        /// <summary>
        /// Unlike the roll and pitch joystick gains in this document, the yaw gain default is
        /// positive, so multiplying by it keeps the sign of the joystick input.
        /// </summary>
        private const string PARAMETER_NAME_JOYSTICK_YAW_GAIN = "YawGain";

        /// <summary>
        /// Given the same constants as Prop, Inte and Deri, so the starting map holds, for example,
        /// 6 under both Prop and DefProp.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        /// <summary>
        /// Proportional part of controller_PID for the wall facing controller
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL = 6;
        /// <summary>
        /// Integral part of controller_PID for the wall facing controller
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL = 2;
        /// <summary>
        /// Derivative part of controller_PID for the wall facing controller
        /// </summary>
        private const double DEFAULT_PID_DERIVATIVE = 1;

        /// <summary>
        /// Paired with DEFAULT_FORCE_OUTPUT_MIN, the output range is -3.5 to 3.5. This is the
        /// narrowest max/min range among the controllers shown here.
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX = 3.5;


        private const double DEFAULT_FORCE_OUTPUT_MIN = -3.5;


        /// <summary>
        /// Multiplier on the joystick input
        /// </summary>
        private const double DEFAULT_JOYSTICK_YAW_GAIN = 0.0025;


        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
           // Building the map fails with ArgumentException if any name is missing from TParameter,
           // or if two names resolve to the same enum value.
           defaultParameters = new Dictionary<TParameter, double>
           {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL),DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL),DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE),DEFAULT_PID_DERIVATIVE},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX),DEFAULT_FORCE_OUTPUT_MAX},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN),DEFAULT_FORCE_OUTPUT_MIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_JOYSTICK_YAW_GAIN),DEFAULT_JOYSTICK_YAW_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL),DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL),DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE),DEFAULT_PID_DERIVATIVE} 
            };
        }
    }
}
