/*
 * Supplies the defaults for the "DISPLACE" controller as two parallel groups of four entries,
 * suffixed N and E. Each group holds PID gains and a maximum force output. The groups differ only
 * in the integral gain (-0.024375 against -0.02410) and the force maximum (10 against 20), and
 * there is no minimum-force entry.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters {
    class DisplaceParameters<TParameter> : ControllerParameters<TParameter> where TParameter : System.Enum {
        const string CONTROLLER_NAME = "DISPLACE";
        const string PARAMETER_NAME_PID_PROPORTIONAL_N = "PropN";
        const string PARAMETER_NAME_PID_INTEGRAL_N = "InteN";
        const string PARAMETER_NAME_PID_DERIVATIVE_N = "DeriN";
        const string PARAMETER_NAME_FORCE_OUTPUT_MAX_N = "FMaxN";
        const string PARAMETER_NAME_PID_PROPORTIONAL_E = "PropE";
        const string PARAMETER_NAME_PID_INTEGRAL_E = "InteE";
        const string PARAMETER_NAME_PID_DERIVATIVE_E = "DeriE";
        const string PARAMETER_NAME_FORCE_OUTPUT_MAX_E = "FMaxE";

        const double DEFAULT_PID_PROPORTIONAL_N = 11.865;
        /// <summary>
        /// Both integral defaults are negative; the parser reads numbers with NumberStyles.Float,
        /// so a file can give negative values the same way.
        /// </summary>
        const double DEFAULT_PID_INTEGRAL_N = -0.024375;
        const double DEFAULT_PID_DERIVATIVE_N = 20;
        const double DEFAULT_FORCE_OUTPUT_MAX_N = 10;
        const double DEFAULT_PID_PROPORTIONAL_E = 11.865;
        const double DEFAULT_PID_INTEGRAL_E = -0.02410;
        const double DEFAULT_PID_DERIVATIVE_E = 20;
        const double DEFAULT_FORCE_OUTPUT_MAX_E = 20;

        public override string GetControllerName() {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters() {
            // The two proportional entries use the literal 11.865, not DEFAULT_PID_PROPORTIONAL_N
            // or _E, so editing those constants does not change these defaults.
            defaultParameters = new Dictionary<TParameter, double>()
            {
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_N),  11.865},
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_N), DEFAULT_PID_INTEGRAL_N },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_N), DEFAULT_PID_DERIVATIVE_N },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_N), DEFAULT_FORCE_OUTPUT_MAX_N },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_E),  11.865},
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_E), DEFAULT_PID_INTEGRAL_E },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_E), DEFAULT_PID_DERIVATIVE_E },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_E), DEFAULT_FORCE_OUTPUT_MAX_E }
            };
        }
    }
}
