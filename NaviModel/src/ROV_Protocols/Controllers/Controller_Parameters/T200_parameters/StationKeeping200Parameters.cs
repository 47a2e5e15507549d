/*
 * Supplies the default tuning table for the controller named STATION_KEEPING200. The table has
 * eight enum-keyed doubles: a PID gain triple and an output maximum for each of two sets, N and E.
 * GetControllerName reports the name. InitializeDefaultParameters assigns a new dictionary to the
 * inherited defaultParameters field, turning each name constant into a TParameter member with
 * Enum.Parse.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class StationKeeping200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = $"STATION_KEEPING200";

        /// <summary>
        /// These strings must match TParameter member names exactly, because Enum.Parse below looks
        /// them up by name with case sensitivity.
        /// </summary>
        private const string PARAMETER_NAME_PID_PROPORTIONAL_N = $"PropN";
        private const string PARAMETER_NAME_PID_INTEGRAL_N = $"InteN";
        private const string PARAMETER_NAME_PID_DERIVATIVE_N = $"DeriN";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_N = $"FMaxN";

        private const string PARAMETER_NAME_PID_PROPORTIONAL_E = $"PropE";
        private const string PARAMETER_NAME_PID_INTEGRAL_E = $"InteE";
        private const string PARAMETER_NAME_PID_DERIVATIVE_E = $"DeriE";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_E = $"FMaxE";

        /// <summary>
        /// The N and E sets share identical defaults: gains 8, 0.2 and 10 and an output maximum of
        /// 10. No minimum entry is defined for either set.
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL_N = 8.0d;
        private const double DEFAULT_PID_INTEGRAL_N = 0.2d;
        private const double DEFAULT_PID_DERIVATIVE_N = 10.0d;
        private const double DEFAULT_FORCE_OUTPUT_MAX_N= 10.0d;

        private const double DEFAULT_PID_PROPORTIONAL_E = 8.0d;
        private const double DEFAULT_PID_INTEGRAL_E = 0.2d;
        private const double DEFAULT_PID_DERIVATIVE_E = 10.0d;
        private const double DEFAULT_FORCE_OUTPUT_MAX_E= 10.0d;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // The collection initializer calls Add for each entry. A name missing from TParameter,
            // or two names resolving to the same enum value, throws ArgumentException before the
            // assignment, so defaultParameters keeps its previous value.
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
            };
        }
    }
}
