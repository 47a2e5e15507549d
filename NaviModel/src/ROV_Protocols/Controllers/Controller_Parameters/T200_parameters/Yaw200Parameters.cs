/*
 * Supplies the default tuning table for the controller named YAW200. It holds the same nine
 * entries and values as the WALLFACING200 table: PID triple 6, 2 and 1, limits of -3.5 and 3.5,
 * joystick yaw gain 0.0025, and a Def triple. It adds a Tau entry of 0.5, for ten in all.
 * InitializeDefaultParameters parses each name into TParameter and assigns a new dictionary to the
 * inherited defaultParameters field.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class Yaw200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = $"YAW200";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = $"Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = $"Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = $"Deri";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = $"FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = $"FMin";
        private const string PARAMETER_NAME_JOYSTICK_YAW_GAIN = $"YawGain";
        /// <summary>
        /// DefProp, DefInte and DefDeri have no value constants of their own. They are seeded from
        /// DEFAULT_PID_PROPORTIONAL, DEFAULT_PID_INTEGRAL and DEFAULT_PID_DERIVATIVE, so each
        /// starts equal to its live counterpart.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = $"DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = $"DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = $"DefDeri";
        private const string PARAMETER_NAME_TAU = $"Tau";

        private const double DEFAULT_PID_PROPORTIONAL = 6.0d;
        private const double DEFAULT_PID_INTEGRAL = 2.0d;
        private const double DEFAULT_PID_DERIVATIVE = 1.0d;
        /// <summary>
        /// FMax and FMin bound output to -3.5 through 3.5. Changing one leaves the other as is, so
        /// the range stops being symmetric.
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX = 3.5d;
        private const double DEFAULT_FORCE_OUTPUT_MIN = -3.5d;
        private const double DEFAULT_JOYSTICK_YAW_GAIN = 0.0025d;

        private const double DEFAULT_TAU = 0.5d;
        
        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // Enum.Parse is case-sensitive here, so Tau and every other name must match a
            // TParameter member exactly. A missing name or a duplicate resolved value throws
            // ArgumentException, and the previous dictionary stays in place.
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
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE), DEFAULT_PID_DERIVATIVE},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_TAU), DEFAULT_TAU}
            };
        }
    }
}
