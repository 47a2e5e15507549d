/*
 * Provides the default settings of the DISPLACE200 controller as two parallel PID groups, one
 * suffixed N and one suffixed E. Each group has a proportional, an integral and a derivative gain
 * plus a single upper force limit. InitializeDefaultParameters turns every name into a TParameter
 * value with Enum.Parse and stores the eight pairs in the inherited defaultParameters dictionary,
 * replacing any earlier dictionary.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class Displace200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = "DISPLACE200";

        private const string PARAMETER_NAME_PID_PROPORTIONAL_N = "PropN";
        private const string PARAMETER_NAME_PID_INTEGRAL_N = "InteN";
        private const string PARAMETER_NAME_PID_DERIVATIVE_N = "DeriN";

        /// <summary>
        /// Each axis has only an upper limit here, and no FMin names are defined, so TParameter
        /// does not have to declare them for this class.
        /// </summary>
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_N = "FMaxN";

        private const string PARAMETER_NAME_PID_PROPORTIONAL_E = "PropE";
        private const string PARAMETER_NAME_PID_INTEGRAL_E = "InteE";
        private const string PARAMETER_NAME_PID_DERIVATIVE_E = "DeriE";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_E = "FMaxE";

        /// <summary>
        /// The same N/E gains appear in Orbit200Parameters as separate constants, so changing one
        /// class does not update the other.
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL_N = 11.865;
        /// <summary>
        /// The integral gains are stored negative, as written. N and E differ only in these gains
        /// and in their force limits (10.0 versus 20.0).
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL_N = -0.024375;
        private const double DEFAULT_PID_DERIVATIVE_N = 20.0;

        private const double DEFAULT_FORCE_OUTPUT_MAX_N = 10.0;

        private const double DEFAULT_PID_PROPORTIONAL_E = 11.865;
        private const double DEFAULT_PID_INTEGRAL_E = -0.0241;
        private const double DEFAULT_PID_DERIVATIVE_E = 20.0;

        private const double DEFAULT_FORCE_OUTPUT_MAX_E = 20.0;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        /// <summary>
        /// All eight names must exist in TParameter with exact casing. Otherwise Enum.Parse throws
        /// ArgumentException, and defaultParameters keeps its previous value.
        /// </summary>
        protected override void InitializeDefaultParameters()
        {
            this.defaultParameters = new Dictionary<TParameter, double>
            {
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_N), DEFAULT_PID_PROPORTIONAL_N },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_N), DEFAULT_PID_INTEGRAL_N },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_N), DEFAULT_PID_DERIVATIVE_N },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_N), DEFAULT_FORCE_OUTPUT_MAX_N },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_E), DEFAULT_PID_PROPORTIONAL_E },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_E), DEFAULT_PID_INTEGRAL_E },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_E), DEFAULT_PID_DERIVATIVE_E },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_E), DEFAULT_FORCE_OUTPUT_MAX_E },
            };
        }
    }
}
