using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents the parameters used by the orbit controller
    /// </summary>
    /// <typeparam name="TParameter"></typeparam>
    class OrbitParameters<TParameter>:ControllerParameters<TParameter> where TParameter:Enum
    {
        /// <summary>
        /// Controller name used to route a ParameterUpdate to this parameter set.
        /// </summary>
        private const string CONTROLLER_NAME = "ORBIT";

        /// <summary>
        /// North and East axes are tuned separately, with suffixes N and E; each suffixed name must
        /// exist in TParameter.
        /// </summary>
        private const string PARAMETER_NAME_PID_PROPORTIONAL_N = "PropN";
        private const string PARAMETER_NAME_PID_INTEGRAL_N = "InteN";
        private const string PARAMETER_NAME_PID_DERIVATIVE_N = "DeriN";

        /// <summary>
        /// Only a maximum is defined per axis, with no FMin entry, unlike the single-axis
        /// controllers.
        /// </summary>
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_N = "FMaxN";

        private const string PARAMETER_NAME_PID_PROPORTIONAL_E = "PropE";
        private const string PARAMETER_NAME_PID_INTEGRAL_E = "InteE";
        private const string PARAMETER_NAME_PID_DERIVATIVE_E = "DeriE";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX_E = "FMaxE";

        /// <summary>
        /// The Def*N and Def*E entries keep the starting gains so they stay available after runtime
        /// updates.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N = "DefPropN";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N = "DefInteN";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N = "DefDeriN";
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E = "DefPropE";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E = "DefInteE";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E = "DefDeriE";

        /// <summary>
        /// Proportional part of controller_PID for orbit controller using North position
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL_N = 11.865;

        /// <summary>
        /// Integral part of controller_PID for orbit controller using North position
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL_N = -0.024375;
        /// <summary>
        /// Derivative part of controller_PID for orbit controller using North position
        /// </summary>
        private const double DEFAULT_PID_DERIVATIVE_N = 20;

        /// <summary>
        /// Max output to be added in addition to the forces coming from NaviSuite
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX_N = 10;


        /// <summary>
        /// Proportional part of controller_PID for orbit controller using East position
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL_E = 11.865;

        /// <summary>
        /// Integral part of controller_PID for orbit controller using East position
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL_E = -0.0241;
        /// <summary>
        /// Derivative part of controller_PID for orbit controller using East position
        /// </summary>
        private const double DEFAULT_PID_DERIVATIVE_E = 20;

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
            // Entries fall into three groups: North gains and limit, East gains and limit, then
            // the default copies. Every key must be distinct, because the collection initializer
            // calls Add and a duplicate key throws.
            defaultParameters = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_N),DEFAULT_PID_PROPORTIONAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_N),DEFAULT_PID_INTEGRAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_N),DEFAULT_PID_DERIVATIVE_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_N),DEFAULT_FORCE_OUTPUT_MAX_N},

                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL_E),DEFAULT_PID_PROPORTIONAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL_E),DEFAULT_PID_INTEGRAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE_E),DEFAULT_PID_DERIVATIVE_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX_E),DEFAULT_FORCE_OUTPUT_MAX_E},

                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_N),DEFAULT_PID_PROPORTIONAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_N),DEFAULT_PID_INTEGRAL_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_N),DEFAULT_PID_DERIVATIVE_N},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL_E),DEFAULT_PID_PROPORTIONAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL_E),DEFAULT_PID_INTEGRAL_E},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE_E),DEFAULT_PID_DERIVATIVE_E}
            };
        }
    }
}
