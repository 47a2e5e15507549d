/*
 * Defines the defaults for the KEEPDISTANCE200 controller: a PID gain triple, symmetric force
 * limits of plus and minus 100, and a Def* triple holding the same gains.
 * InitializeDefaultParameters maps each name to a TParameter value with Enum.Parse and fills the
 * inherited defaultParameters dictionary with the eight pairs.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters
{
    internal class KeepDistance200Parameters<TParameter> : ControllerParameters<TParameter> where TParameter : Enum
    {
        private const string CONTROLLER_NAME = "KEEPDISTANCE200";

        private const string PARAMETER_NAME_PID_PROPORTIONAL = "Prop";
        private const string PARAMETER_NAME_PID_INTEGRAL = "Inte";
        private const string PARAMETER_NAME_PID_DERIVATIVE = "Deri";

        private const string PARAMETER_NAME_FORCE_OUTPUT_MAX = "FMax";
        private const string PARAMETER_NAME_FORCE_OUTPUT_MIN = "FMin";

        /// <summary>
        /// The Def* keys get the same constants as the live gains, so both start at 35.0, 4.0 and
        /// 2.9.
        /// </summary>
        private const string PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL = "DefProp";
        private const string PARAMETER_NAME_PID_DEFAULT_INTEGRAL = "DefInte";
        private const string PARAMETER_NAME_PID_DEFAULT_DERIVATIVE = "DefDeri";

        /// <summary>
        /// ScanWall200Parameters uses these same three numbers for its Kp, Ki and Kd, but as its
        /// own constants, so the two classes are not linked.
        /// </summary>
        private const double DEFAULT_PID_PROPORTIONAL = 35.0;
        private const double DEFAULT_PID_INTEGRAL = 4.0;
        private const double DEFAULT_PID_DERIVATIVE = 2.9;

        private const double DEFAULT_FORCE_OUTPUT_MAX = 100.0;
        private const double DEFAULT_FORCE_OUTPUT_MIN = -100.0;

        public override string GetControllerName()
        {
            return CONTROLLER_NAME;
        }

        /// <summary>
        /// A new dictionary replaces the field outright. If any name is absent from TParameter,
        /// Enum.Parse throws and the previous dictionary stays.
        /// </summary>
        protected override void InitializeDefaultParameters()
        {
            this.defaultParameters = new Dictionary<TParameter, double>
            {
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DERIVATIVE), DEFAULT_PID_DERIVATIVE },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MAX), DEFAULT_FORCE_OUTPUT_MAX },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_FORCE_OUTPUT_MIN), DEFAULT_FORCE_OUTPUT_MIN },

                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_PROPORTIONAL), DEFAULT_PID_PROPORTIONAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_INTEGRAL), DEFAULT_PID_INTEGRAL },
                { (TParameter)Enum.Parse(typeof(TParameter), PARAMETER_NAME_PID_DEFAULT_DERIVATIVE), DEFAULT_PID_DERIVATIVE },
            };
        }
    }
}
