/*
 * Supplies the defaults for the controller whose file line starts with "DEPTH=": PID gains, force
 * output limits, a joystick depth gain, pitch PID gains with a torque limit, a deadzone, and three
 * Def entries. TParameter must have a member named exactly like each string constant. Otherwise
 * Enum.Parse throws ArgumentException, and it does so inside the base constructor. The loader
 * accepts a key only when it appears in this table, so a parameter left out can neither be loaded
 * from the file nor read through GetParameter.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters {
    class DepthParameters<TParameter> : ControllerParameters<TParameter> where TParameter : System.Enum {
        /// <summary>
        /// Compared case-sensitively with the text before '=' in each file line.
        /// </summary>
        const string CONTROLLER_NAME = "DEPTH";
        const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";
        const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";
        const string PARAMETER_NAME_JOYSTICK_DEPTH_GAIN = "DepthGain";
        const string PARAMETER_NAME_PITCH_PROP = "PitchProp";
        const string PARAMETER_NAME_PITCH_INT = "PitchInt";
        const string PARAMETER_NAME_PITCH_DER = "PitchDer";
        const string PARAMETER_NAME_MAX_PITCH_TORQUE = "PitchMaxTorque";
        const string PARAMETER_NAME_DEADZONE = "Deadzone";

        /// <summary>
        /// These start equal to the Prop, Inte and Deri defaults but are separate keys: a file line
        /// that sets Prop still leaves DefProp at 15 unless DefProp is given too.
        /// </summary>
        const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        const double DEFAULT_PID_PROPORTIONAL = 15.0;
        const double DEFAULT_PID_INTEGRAL = 1.0;
        const double DEFAULT_PID_DERIVATIVE = 5.4;
        const double DEFAULT_FORCE_OUTPUT_MAX = 35;
        /// <summary>
        /// By default FMin is the negative of FMax, but the two are stored and overridden
        /// independently.
        /// </summary>
        const double DEFAULT_FORCE_OUTPUT_MIN = -35;
        const double DEFAULT_JOYSTICK_DEPTH_GAIN = 0.000025;
        const double DEFAULT_PITCH_PROP = 6.0;
        const double DEFAULT_PITCH_INT = 1.9;
        const double DEFAULT_PITCH_DER = 2.0;
        const double DEFAULT_MAX_PITCH_TORQUE = 12;
        const double DEFAULT_DEADZONE = 3.3;

        public override string GetControllerName() {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters() {
            // Enum.Parse is case-sensitive here, so "prop" would not match a member named Prop.
            // Two strings parsing to the same enum value would make the initializer's Add throw.
            defaultParameters = new Dictionary<TParameter, double>()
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
