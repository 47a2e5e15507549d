using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents the parameters used by the station keeping controller
    /// </summary>
    /// <typeparam name="TParameter"></typeparam>
    class StationKeepingParameters<TParameter>:ControllerParameters<TParameter> where TParameter:Enum
    {
        /// <summary>
        /// Controller name used to route a ParameterUpdate to this parameter set.
        /// </summary>
        private const string CONTROLLER_NAME = "STATION_KEEPING";

        /// <summary>
        /// North and East axes each have their own PID gains and force maximum; each suffixed name
        /// must exist in TParameter.
        /// </summary>
        private const string PARAMETER_NAME_PID_PROPORTIONAL_N = "PropN";
        private const string PARAMETER_NAME_PID_INTEGRAL_N = "InteN";
        private const string PARAMETER_NAME_PID_DERIVATIVE_N = "DeriN";

        /// <summary>
        /// Each axis has only a maximum, with no FMin entry.
        /// </summary>
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_N = "FMaxN";

        private const string PARAMETER_NAME_PID_PROPORTIONAL_E = "PropE";
        private const string PARAMETER_NAME_PID_INTEGRAL_E = "InteE";
        private const string PARAMETER_NAME_PID_DERIVATIVE_E = "DeriE";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_E = "FMaxE";

        /// <summary>
        /// Proportional part of controller_PID for station keeping controller using North position
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL_N = 8;

        /// <summary>
        /// Integral part of controller_PID for station keeping controller using North position
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL_N = 0.2;
        /// <summary>
        /// Derivative part of controller_PID for station keeping controller using North position
        /// </summary>
        private const double DEFAULT_PID_DERIVATIVE_N = 10;

        /// <summary>
        /// Max output to be added in addition to the forces coming from NaviSuite
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX_N = 10;


        /// <summary>
        /// Proportional part of controller_PID for the station keeping controller using East position
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL_E = 8;

        /// <summary>
        /// Integral part of controller_PID for the station keeping controller using East position
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL_E = 0.2;
        /// <summary>
        /// Derivative part of controller_PID for the station keeping controller using East position
        /// </summary>
        private const double DEFAULT_PID_DERIVATIVE_E = 10;

        /// <summary>
        /// Max output to be added in addition to the forces coming from NaviSuite
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX_E = 10;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // There are no Def* entries here, so the starting gains are not kept once they are
            // updated at runtime.
            defaultParameters = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_N),DEFAULT_PID_PROPORTIONAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_N),DEFAULT_PID_INTEGRAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_N),DEFAULT_PID_DERIVATIVE_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_N),DEFAULT_FORCE_OUTPUT_MAX_N},

                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_E),DEFAULT_PID_PROPORTIONAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_E),DEFAULT_PID_INTEGRAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_E),DEFAULT_PID_DERIVATIVE_E}, 
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_E),DEFAULT_FORCE_OUTPUT_MAX_E}
            };
        }
    }
}
