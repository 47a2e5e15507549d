/*
 * Supplies the joystick controller's name and its seven default gains, keyed by members of the
 * enum TParameter that are looked up by name. InitializeDefaultParameters builds a fresh
 * dictionary in defaultParameters, so TParameter must define each of the seven names exactly as
 * spelled, or Enum.Parse throws when that method runs.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents the parameters used by the joystick controller
    /// </summary>
    /// <typeparam name="TParameter"></typeparam>
    class JoystickParameters<TParameter>:ControllerParameters<TParameter> where TParameter:Enum
    {
        private const string CONTROLLER_NAME = "JOYSTICK";


        /// <summary>
        /// Surge has two keys, Fore and Aft, and each gets its own gain (0.01688 and 0.012), so the
        /// two directions are scaled independently.
        /// </summary>
        private const string PARAMETER_NAME_FORE = "Fore";
        private const string PARAMETER_NAME_AFT = "Aft";
        
        private const string PARAMETER_NAME_SWAY = "Sway";
        private const string PARAMETER_NAME_HEAVE = "Heave";
        private const string PARAMETER_NAME_ROLL = "Roll";
        private const string PARAMETER_NAME_PITCH = "Pitch";
        private const string PARAMETER_NAME_YAW = "Yaw";


        /// <summary>
        /// Written as a per-thousand ratio: 16.88 / 1000 gives 0.01688. The other gains below
        /// follow the same pattern, for example yaw 2.85 / 1000 = 0.00285.
        /// </summary>
        private const double DEFAULT_SURGE_FORE_GAIN = 16.88 / 1000;
        private const double DEFAULT_SURGE_AFT_GAIN = 12.0/1000;

        private const double DEFAULT_SWAY_GAIN = 10.0/1000;
        private const double DEFAULT_HEAVE_GAIN = 23.474 /  1000;
        private const double DEFAULT_ROLL_GAIN = 3.25 / 1000;
        private const double DEFAULT_PITCH_GAIN = 14.79/1000;
        private const double DEFAULT_YAW_GAIN = 2.85 / 1000;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // Collection-initializer entries go through Dictionary.Add, so two names that parse to
            // the same enum value would throw ArgumentException instead of overwriting.
            defaultParameters  = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORE),DEFAULT_SURGE_FORE_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_AFT),DEFAULT_SURGE_AFT_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_SWAY),DEFAULT_SWAY_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_HEAVE),DEFAULT_HEAVE_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_ROLL),DEFAULT_ROLL_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PITCH),DEFAULT_PITCH_GAIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_YAW),DEFAULT_YAW_GAIN}
            };
        }

    }
}
