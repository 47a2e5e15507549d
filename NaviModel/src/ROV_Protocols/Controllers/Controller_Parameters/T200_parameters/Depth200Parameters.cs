/*
 * Supplies the built-in default values for the DEPTH200 controller's tunable settings. Each string
 * constant names a member of the caller-chosen enum TParameter. InitializeDefaultParameters parses
 * those names into enum keys, pairs them with the numeric constants and stores the result in the
 * inherited defaultParameters dictionary. The set covers a depth PID with output limits, a
 * joystick depth gain, a second PID group for pitch with a torque limit, a deadzone, and three
 * Def* entries that repeat the depth PID values.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class Depth200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        /// <summary>
        /// Returned unchanged by GetControllerName and used nowhere else in this class.
        /// </summary>
        private const string CONTROLLER_NAME = "DEPTH200";

        /// <summary>
        /// These strings are parsed case-sensitively as TParameter member names, so renaming either
        /// side alone makes InitializeDefaultParameters throw ArgumentException.
        /// </summary>
        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        private const string PARAMETER_NAME_JOYSTICK_DEPTH_GAIN = "DepthGain";

        private const string PARAMETER_NAME_PITCH_PROP = "PitchProp";
        private const string PARAMETER_NAME_PITCH_INT = "PitchInt";
        private const string PARAMETER_NAME_PITCH_DER = "PitchDer";
        private const string PARAMETER_NAME_MAX_PITCH_TORQUE = "PitchMaxTorque";
        private const string PARAMETER_NAME_DEADZONE = "Deadzone";

        /// <summary>
        /// The Def* keys receive the same constants as Prop, Inte and Deri, so both groups start
        /// equal, and editing one default constant changes both.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        private const double DEFAULT_PID_PROPORTIONAL = 15.0;
        private const double DEFAULT_PID_INTEGRAL = 1.0;
        private const double DEFAULT_PID_DERIVATIVE = 5.4;

        private const double DEFAULT_FORCE_OUTPUT_MAX = 35.0;
        private const double DEFAULT_FORCE_OUTPUT_MIN = -35.0;

        private const double DEFAULT_JOYSTICK_DEPTH_GAIN = 0.000025;

        /// <summary>
        /// These pitch defaults match Pitch200Parameters' PID gains and its 12.0 force limit, but
        /// they are separate constants, so tuning one class leaves the other unchanged.
        /// </summary>
        private const double DEFAULT_PITCH_PROP = 6.0;
        private const double DEFAULT_PITCH_INT = 1.9;
        private const double DEFAULT_PITCH_DER = 2.0;
        private const double DEFAULT_MAX_PITCH_TORQUE = 12.0;
        private const double DEFAULT_DEADZONE = 3.3;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // Assigning a new dictionary replaces any earlier defaults rather than merging with
            // them. A name missing from TParameter throws from Enum.Parse before the assignment,
            // which leaves the field unchanged. Entries go in through Add, so if two names parse
            // to the same enum value the initializer throws ArgumentException for the duplicate
            // key.
            this.defaultParameters = new Dictionary<TParameter, double>
            {
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE), DEFAULT_PID_DERIVATIVE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX), DEFAULT_FORCE_OUTPUT_MAX },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN), DEFAULT_FORCE_OUTPUT_MIN },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_JOYSTICK_DEPTH_GAIN), DEFAULT_JOYSTICK_DEPTH_GAIN },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PITCH_PROP), DEFAULT_PITCH_PROP },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PITCH_INT), DEFAULT_PITCH_INT },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PITCH_DER), DEFAULT_PITCH_DER },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_MAX_PITCH_TORQUE), DEFAULT_MAX_PITCH_TORQUE },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_DEADZONE), DEFAULT_DEADZONE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE), DEFAULT_PID_DERIVATIVE },
            };
        }
    }
}
