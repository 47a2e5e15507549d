/*
 * Holds the default joystick gains for the JOYSTICK200 controller, one for each motion axis: fore
 * and aft surge, sway, heave, roll, pitch and yaw. InitializeDefaultParameters parses each name
 * into a TParameter value and stores the seven gains in the inherited defaultParameters
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class Joystick200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = "JOYSTICK200";

        /// <summary>
        /// Surge is split into separate Fore and Aft names, so TParameter must declare both. No
        /// single surge key exists.
        /// </summary>
        private const string PARAMETER_NAME_FORE = "Fore";
        private const string PARAMETER_NAME_AFT = "Aft";
        private const string PARAMETER_NAME_SWAY = "Sway";
        private const string PARAMETER_NAME_HEAVE = "Heave";
        private const string PARAMETER_NAME_ROLL = "Roll";
        private const string PARAMETER_NAME_PITCH = "Pitch";
        private const string PARAMETER_NAME_YAW = "Yaw";

        /// <summary>
        /// All seven gains are positive here, while the roll and pitch joystick gains in
        /// Roll200Parameters and Pitch200Parameters are negative. These are separate settings held
        /// by different controllers.
        /// </summary>
        private const double DEFAULT_SURGE_FORE_GAIN = 0.01688;
        private const double DEFAULT_SURGE_AFT_GAIN = 0.012;
        private const double DEFAULT_SWAY_GAIN = 0.01;
        private const double DEFAULT_HEAVE_GAIN = 0.023474;
        private const double DEFAULT_ROLL_GAIN = 0.00325;
        private const double DEFAULT_PITCH_GAIN = 0.01479;
        private const double DEFAULT_YAW_GAIN = 0.00285;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // Enum.Parse is case-sensitive, so a TParameter member spelled differently from these
            // names throws ArgumentException here.
            this.defaultParameters = new Dictionary<TParameter, double>
            {
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORE), DEFAULT_SURGE_FORE_GAIN },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_AFT), DEFAULT_SURGE_AFT_GAIN },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_SWAY), DEFAULT_SWAY_GAIN },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_HEAVE), DEFAULT_HEAVE_GAIN },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_ROLL), DEFAULT_ROLL_GAIN },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PITCH), DEFAULT_PITCH_GAIN },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_YAW), DEFAULT_YAW_GAIN },
            };
        }
    }
}
