/*
 * Base for a controller's parameter set keyed by an enum. Construction calls Initialize, which has
 * the subclass fill defaultParameters and then loads parameters from the ROV type's
 * cntrl_prms.txt. The first line whose text before '=' equals GetControllerName supplies
 * comma-separated "key:value" pairs. Pairs that fail to parse, or whose key is not in the
 * defaults, are skipped, and keys still missing take their default. With no file or no matching
 * line, the defaults are copied whole.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters {
    abstract class ControllerParameters<TParameter> where TParameter : Enum {
        protected Dictionary<TParameter, double> defaultParameters;
        protected Dictionary<TParameter, double> parameters;

        public ControllerParameters() {
            // The abstract overrides run here, before any derived constructor body, so they may
            // rely only on constants or static state.
            Initialize();
        }

        public void Initialize() {
            InitializeDefaultParameters();
            InitializeParameters();
        }

        public abstract string GetControllerName();

        protected abstract void InitializeDefaultParameters();

        void InitializeParameters() {
            string rovName = Utility.GetROVType();
            if(Utility.IsRovABlueRovVariant(rovName))
                rovName = "BlueROV2";

            if (rovName == null)
                rovName = "VideoRayDefender";

            string file = EUtil.GetProgramDataFolder() + "\\MobulaConfigurationFiles\\" + rovName + "\\cntrl_prms.txt";

            if (ROV.DebugMode) {
                GlobalSingleton.LogError("[Debug_IP]" + "\t" + "Loading " + GetControllerName() + " parameters: " + file);
            }
            // The file counts as present when EFile.Exists returns a non-null result.
            if (EFile.Exists(file) != null) {
                ApplyParameters(file);
            }
            else {
                ApplyDefaultParameters();
}
        }

        void ApplyDefaultParameters() {
            parameters = new Dictionary<TParameter, double>(defaultParameters);
        }

        void ApplyParameters(string parameterFile) {
            if (parameters == null) {
                parameters = new Dictionary<TParameter, double>();
            }
            else {
                parameters.Clear();
            }

            var lines = EFile.ReadAllLines(parameterFile);
            bool parametersApplied = false;

            foreach (var line in lines) {
                var divisoryStr = line.Split('=');

                if (divisoryStr[0] == GetControllerName()) {
                    parametersApplied = true;
                    ParseParameters(divisoryStr[1]);
                    CheckParameters();
                    break;
                }
            }

            if (!parametersApplied) {
                ApplyDefaultParameters();
            }
        }

        /// <summary>
        /// The local array shadows the field, so values go into this.parameters. Example:
        /// "Prop:12,Prop:9,Inte:x" keeps Prop 12, because the second Add throws on the duplicate
        /// key and is swallowed; the unparseable Inte is skipped and CheckParameters fills it from
        /// the defaults.
        /// </summary>
        void ParseParameters(string paramLine) {
            var parameters = paramLine.Split(',');

            foreach (var parameter in parameters) {
                var divisoryPrm = parameter.Split(':');
                try {
                    TParameter name = (TParameter)Enum.Parse(typeof(TParameter), divisoryPrm[0]);
                    var value = double.Parse(divisoryPrm[1], NumberStyles.Float, CultureInfo.InvariantCulture);

                    if (defaultParameters.ContainsKey(name)) {
                        this.parameters.Add(name, value);
                    }
                } 
                catch (Exception) {
                }
            }
        }


        void CheckParameters() {
            foreach (var parameterName in defaultParameters.Keys) {
                if (!parameters.ContainsKey(parameterName)) {
                    parameters.Add(parameterName, defaultParameters[parameterName]);
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an enum member with no default, since only default keys
        /// are ever stored.
        /// </summary>
        public double GetParameter(TParameter name) {
            return parameters[name];
        }
    }
}
