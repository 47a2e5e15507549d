/*
 * Provides the SCAN_WALL200 defaults as two PID triples, Kp/Ki/Kd and KpSway/KiSway/KdSway, with
 * no force limits. InitializeDefaultParameters parses each name into a TParameter value. It also
 * copies the first triple under DefPropN, DefInteN and DefDeriN and the sway triple under
 * DefPropE, DefInteE and DefDeriE. That gives twelve entries in the inherited defaultParameters
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class ScanWall200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string ControllerName = "SCAN_WALL200";
        private const string ParameterNameKp = "Kp";
        private const string ParameterNameKi = "Ki";
        private const string ParameterNameKd = "Kd";

        private const string ParameterNameKpSway = "KpSway";
        private const string ParameterNameKiSway = "KiSway";
        private const string ParameterNameKdSway = "KdSway";

        /// <summary>
        /// These are the same Def*N and Def*E names that Orbit200Parameters uses, but here N
        /// receives the Kp group and E receives the sway group.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N = "DefPropN";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N = "DefInteN";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N = "DefDeriN";

        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E = "DefPropE";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E = "DefInteE";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E = "DefDeriE";

        /// <summary>
        /// These are the same values as the PID defaults in KeepDistance200Parameters, held as
        /// separate constants.
        /// </summary>
        private const double DefaultKp = 35.0;
        private const double DefaultKi = 4.0;
        private const double DefaultKd = 2.9;

        private const double DefaultKpSway = 234.3;
        private const double DefaultKiSway = 7.9;
        private const double DefaultKdSway = 113.73;

        public override string GetControllerName()
        {
            return ControllerName;
        }

        /// <summary>
        /// For example, the enum value parsed from DefPropE gets DefaultKpSway (234.3), while the
        /// one parsed from DefPropN gets DefaultKp (35.0). Any name missing from TParameter throws
        /// ArgumentException and leaves defaultParameters unchanged.
        /// </summary>
        protected override void InitializeDefaultParameters()
        {
            defaultParameters = new Dictionary<TParameter, double>
            {
                { (TParameter)Enum.Parse(typeof(TParameter), ParameterNameKp), DefaultKp },
                { (TParameter)Enum.Parse(typeof(TParameter), ParameterNameKi), DefaultKi },
                { (TParameter)Enum.Parse(typeof(TParameter), ParameterNameKd), DefaultKd },

                { (TParameter)Enum.Parse(typeof(TParameter), ParameterNameKpSway), DefaultKpSway },
                { (TParameter)Enum.Parse(typeof(TParameter), ParameterNameKiSway), DefaultKiSway },
                { (TParameter)Enum.Parse(typeof(TParameter), ParameterNameKdSway), DefaultKdSway },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N), DefaultKp },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N), DefaultKi },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N), DefaultKd },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E), DefaultKpSway },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E), DefaultKiSway },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E), DefaultKdSway }
            };
        }
    }
}
