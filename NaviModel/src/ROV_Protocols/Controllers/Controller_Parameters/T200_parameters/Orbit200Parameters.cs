/*
 * Sets up the defaults for the ORBIT200 controller as two PID groups, suffixed N and E. Each group
 * has proportional, integral and derivative gains and an upper force limit. Def*N and Def*E
 * triples repeat each group's gains, and no Def* entry exists for the force limits.
 * InitializeDefaultParameters parses all fourteen names into TParameter values and stores them
 * with their constants in the inherited defaultParameters dictionary.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class Orbit200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = "ORBIT200";

        private const string PARAMETER_NAME_PID_PROPORTIONAL_N = "PropN";
        private const string PARAMETER_NAME_PID_INTEGRAL_N = "InteN";
        private const string PARAMETER_NAME_PID_DERIVATIVE_N = "DeriN";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_N = "FMaxN";

        private const string PARAMETER_NAME_PID_PROPORTIONAL_E = "PropE";
        private const string PARAMETER_NAME_PID_INTEGRAL_E = "InteE";
        private const string PARAMETER_NAME_PID_DERIVATIVE_E = "DeriE";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_E = "FMaxE";

        /// <summary>
        /// Each of these six Def* names is paired with the matching N or E gain constant. The Def
        /// values and the live values therefore start equal and change together when a constant is
        /// edited.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N = "DefPropN";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N = "DefInteN";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N = "DefDeriN";

        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E = "DefPropE";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E = "DefInteE";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E = "DefDeriE";

        /// <summary>
        /// The N/E gains equal those in Displace200Parameters, but the E force limit here is 10.0
        /// rather than 20.0. Each class keeps its own copies.
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL_N = 11.865;
        /// <summary>
        /// The integral gains are negative as written and differ slightly between N (-0.024375) and
        /// E (-0.0241).
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL_N = -0.024375;
        private const double DEFAULT_PID_DERIVATIVE_N = 20.0;
        private const double DEFAULT_FORCE_OUTPUT_MAX_N = 10.0;

        private const double DEFAULT_PID_PROPORTIONAL_E = 11.865;
        private const double DEFAULT_PID_INTEGRAL_E = -0.0241;
        private const double DEFAULT_PID_DERIVATIVE_E = 20.0;
        private const double DEFAULT_FORCE_OUTPUT_MAX_E = 10.0;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        /// <summary>
        /// The keys must be distinct: if TParameter gave two of these names the same value, the
        /// Add-based initializer would throw ArgumentException. A missing name throws from
        /// Enum.Parse instead. In both cases defaultParameters is left as it was.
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

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N), DEFAULT_PID_PROPORTIONAL_N },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N), DEFAULT_PID_INTEGRAL_N },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N), DEFAULT_PID_DERIVATIVE_N },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E), DEFAULT_PID_PROPORTIONAL_E },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E), DEFAULT_PID_INTEGRAL_E },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E), DEFAULT_PID_DERIVATIVE_E },
            };
        }
    }
}
