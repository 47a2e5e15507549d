/*
 * Supplies the default tuning table for the controller named WAYPOINT200 as fourteen enum-keyed
 * doubles split across two sets, N and E. Each set has a PID gain triple, an output maximum, and a
 * Def triple. GetControllerName reports the name. InitializeDefaultParameters builds a new
 * dictionary for the inherited defaultParameters field, turning each name constant into a
 * TParameter member with Enum.Parse. TParameter therefore has to declare all fourteen names with
 * matching case.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class Waypoint200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = $"WAYPOINT200";
        
        private const string PARAMETER_NAME_PID_PROPORTIONAL_N = $"PropN";
        private const string PARAMETER_NAME_PID_INTEGRAL_N = $"InteN";
        private const string PARAMETER_NAME_PID_DERIVATIVE_N = $"DeriN";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_N = $"FMaxN";
        
        private const string PARAMETER_NAME_PID_PROPORTIONAL_E = $"PropE";
        private const string PARAMETER_NAME_PID_INTEGRAL_E = $"InteE";
        private const string PARAMETER_NAME_PID_DERIVATIVE_E = $"DeriE";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_E = $"FMaxE";
        
        /// <summary>
        /// The Def names reuse the live gain constants below rather than their own. For example,
        /// DefPropN and PropN both start at 11.865, and DefInteE and InteE both start at -0.0241.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N = $"DefPropN";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N = $"DefInteN";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N = $"DefDeriN";
        
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E = $"DefPropE";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E = $"DefInteE";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E = $"DefDeriE";

        /// <summary>
        /// The two sets differ only in the integral gain: -0.024375 for N against -0.0241 for E.
        /// Both integral defaults are negative, while proportional 11.865, derivative 20 and
        /// maximum 10 are shared. No minimum entry exists for either set.
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL_N = 11.865d;
        private const double DEFAULT_PID_INTEGRAL_N = -0.024375d;
        private const double DEFAULT_PID_DERIVATIVE_N = 20.0d;
        private const double DEFAULT_FORCE_OUTPUT_MAX_N= 10.0d;
        
        private const double DEFAULT_PID_PROPORTIONAL_E = 11.865d;
        private const double DEFAULT_PID_INTEGRAL_E = -0.0241d;
        private const double DEFAULT_PID_DERIVATIVE_E = 20.0d;
        private const double DEFAULT_FORCE_OUTPUT_MAX_E= 10.0d;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // Entries are added in declaration order through Dictionary.Add. The first name that
            // TParameter lacks, or the first name parsing to an already-added value, throws
            // ArgumentException and leaves defaultParameters unchanged.
            defaultParameters = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_N), DEFAULT_PID_PROPORTIONAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_N), DEFAULT_PID_INTEGRAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_N), DEFAULT_PID_DERIVATIVE_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_N), DEFAULT_FORCE_OUTPUT_MAX_N},
                
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_E), DEFAULT_PID_PROPORTIONAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_E), DEFAULT_PID_INTEGRAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_E), DEFAULT_PID_DERIVATIVE_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_E), DEFAULT_FORCE_OUTPUT_MAX_E},
                
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N), DEFAULT_PID_PROPORTIONAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N), DEFAULT_PID_INTEGRAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N), DEFAULT_PID_DERIVATIVE_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E), DEFAULT_PID_PROPORTIONAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E), DEFAULT_PID_INTEGRAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E), DEFAULT_PID_DERIVATIVE_E},
            };
        }
    }
}
