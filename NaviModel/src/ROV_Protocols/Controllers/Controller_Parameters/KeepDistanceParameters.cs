/*
 * Supplies the keep-distance controller's name and its eight default values: PID gains, a force
 * output range of -100 to 100, and a second set of PID entries under "Def" names.
 * InitializeDefaultParameters replaces defaultParameters with a new dictionary whose keys come
 * from parsing these names against TParameter. That enum must therefore contain every name,
 * matched case-sensitively by this Enum.Parse overload.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents the parameters used by the keep distance controller
    /// </summary>
    /// <typeparam name="TParameter"></typeparam>
    class KeepDistanceParameters<TParameter>:ControllerParameters<TParameter> where TParameter:Enum
    {
        private const string CONTROLLER_NAME = "KEEPDISTANCE";


        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        /// <summary>
        /// These three keys are filled with the same constants as Prop, Inte and Deri, so the
        /// dictionary starts with two entries of equal value for each gain; for example, both Prop
        /// and DefProp hold 35.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        /// <summary>
        /// Proportional part of controller_PID for keep distance controller
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL = 35;

        /// <summary>
        /// Integral part of controller_PID for keep distance controller
        /// </summary>
        private const double DEFAULT_PID_INTEGRAL = 4;
        /// <summary>
        /// Derivative part of controller_PID for keep distance controller
        /// </summary>
        private const double DEFAULT_PID_DERIVATIVE = 2.9;

        /// <summary>
        /// Together with DEFAULT_FORCE_OUTPUT_MIN this gives a range 200 wide, centred on zero.
        /// </summary>
        private const double DEFAULT_FORCE_OUTPUT_MAX = 100;

        private const double DEFAULT_FORCE_OUTPUT_MIN = -100;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        protected override void InitializeDefaultParameters()
        {
            // A name missing from TParameter makes Enum.Parse throw ArgumentException. Two names
            // mapping to one enum value make the initializer's Add throw. Either case aborts
            // building the map.
            defaultParameters = new Dictionary<TParameter, double>
            {
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL),DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL),DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE),DEFAULT_PID_DERIVATIVE},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX),DEFAULT_FORCE_OUTPUT_MAX},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN),DEFAULT_FORCE_OUTPUT_MIN},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL),DEFAULT_PID_PROPORTIONAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL),DEFAULT_PID_INTEGRAL},
                {(TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE),DEFAULT_PID_DERIVATIVE}
            };
        }
    }
}
