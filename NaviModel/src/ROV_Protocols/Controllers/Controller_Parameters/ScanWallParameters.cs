using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents the parameters used by the ScanWall controller
    /// </summary>
    /// <typeparam name="TParameter"></typeparam>
    class ScanWallParameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        /// <summary>
        /// This class uses PascalCase constant names; "SCAN_WALL" is the key used to route a
        /// ParameterUpdate here.
        /// </summary>
        private const string ControllerName = "SCAN_WALL";

        /// <summary>
        /// Kp, Ki and Kd tune the first axis, and the *Sway names tune the second; all of them must
        /// exist in TParameter.
        /// </summary>
        private const string ParameterNameKp = "Kp";
        private const string ParameterNameKi = "Ki";
        private const string ParameterNameKd = "Kd";

        private const string ParameterNameKpSway = "KpSway";
        private const string ParameterNameKiSway = "KiSway";
        private const string ParameterNameKdSway = "KdSway";

        /// <summary>
        /// Proportional part of controller for scan wall controller using North position
        /// </summary>
        private const double DefaultKp = 35;
        /// <summary>
        /// The Def* constants are placed beside the gains they copy. The N suffix pairs with Kp, Ki
        /// and Kd, and the E suffix with the Sway gains.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N = "DefPropN";

        /// <summary>
        /// Integral part of controller_PID for scan wall controller using North position
        /// </summary>
        private const double DefaultKi = 4;
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N = "DefInteN";

        /// <summary>
        /// Derivative part of controller_PID for scan wall controller using North position
        /// </summary>
        private const double DefaultKd = 2.9;
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N = "DefDeriN";

        /// <summary>
        /// Proportional part of controller for scan wall controller using East position
        /// </summary>
        private const double DefaultKpSway = 234.3;
        /// <summary>
        /// The sway gains are much larger than the first-axis gains, with a proportional value of
        /// 234.3 against 35.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E = "DefPropE";

        /// <summary>
        /// Integral part of controller_PID for scan wall controller using East position
        /// </summary>
        private const double DefaultKiSway = 7.9;
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E = "DefInteE";

        /// <summary>
        /// Derivative part of controller_PID for scan wall controller using East position
        /// </summary>
        private const double DefaultKdSway = 113.73;
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E = "DefDeriE";

        public override string GetControllerName()
        {
            return ControllerName;
        }

        protected override void InitializeDefaultParameters()
        {
            // Twelve entries: six live gains, followed by six Def* copies that start from the same
            // values.
            defaultParameters = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), ParameterNameKp), DefaultKp},
                {(TParameter)Enum.Parse(typeof(TParameter), ParameterNameKi), DefaultKi},
                {(TParameter)Enum.Parse(typeof(TParameter), ParameterNameKd), DefaultKd},
                {(TParameter)Enum.Parse(typeof(TParameter), ParameterNameKpSway), DefaultKpSway},
                {(TParameter)Enum.Parse(typeof(TParameter), ParameterNameKiSway), DefaultKiSway},
                {(TParameter)Enum.Parse(typeof(TParameter), ParameterNameKdSway), DefaultKdSway},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N), DefaultKp},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N), DefaultKi},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N), DefaultKd},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E), DefaultKpSway},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E), DefaultKiSway},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E), DefaultKdSway}
            };
        }
    }
}
