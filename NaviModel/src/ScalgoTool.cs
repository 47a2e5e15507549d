/*
 * Launches the external S-CAN executable on a user-drawn area to create either a score layer or a
 * components layer. The tool first confirms that the licence enables the feature, that an S-CAN
 * survey exists and that the executable file exists. It then fills plugin parameters with a layer
 * name, a result GUI type and command-line arguments. It hands these to that survey's CustomEdit
 * and then closes itself. The S-CAN version is inferred from the executable's install path and
 * chooses which close-on-exit flag to prepend.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Alvetro;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    class ScalgoTool : AreaTool
    {
        /// <summary>
        /// 1 selects Score and 2 selects Components; any other value sets no name or arguments in
        /// execute.
        /// </summary>
        private int scanmode;

        public static string scoreName = "S-CAN Score";
        public static string componentsName = "S-CAN Components";

        public ScalgoTool(int scanmode)
        {
            this.scanmode = scanmode;
        }

        /// <summary>
        /// Maps a known install path ending to a version code: 130 for either 1.3 build, 140 for
        /// 1.4. A null path throws inside the try and, like any unmatched path, logs an error and
        /// returns 0.
        /// </summary>
        public static int getScanVersion(string scanExe)
        {
            try
            {
                if (scanExe.EndsWith(@"\S-CAN 1.3\32bit\scan.exe"))
                    return 130;
                if (scanExe.EndsWith(@"\S-CAN 1.3\64bit\scan.exe"))
                    return 130;
                if (scanExe.EndsWith(@"\S-CAN 1.4\scan.exe"))
                    return 140;
            }
            catch (Exception)
            {
            }
            GlobalSingleton.LogError("SCAN version could not be determined");
            return 0;
        }

        /// <summary>
        /// An unknown version (0) gives an empty flag, leaving only a leading space before the
        /// other arguments.
        /// </summary>
        public static string getCloseOnExitParameter(string scanExecutable)
        {
            int sv = getScanVersion(scanExecutable);
            if (sv == 130)
                return "--close-on-exit";
            if (sv == 140)
                return "--completion-action close-on-success";
            return "";
        }

        protected override void execute(List<EVector3D> area_cm)
        {
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.SCAN))
            {
                EMessageBox.Show("S-CAN is an add-on to NaviModel. Your dongle does not unlock this functionality. Please contact ALVETRO for additional information.", "Dongle Notification", "OK", MessageIcon.Exclamation);
                return;
            }
            // ensure S-CAN root
            DBSurvey dbs = GetDataModel().getDbSurvey("S-CAN");
            if (dbs == null)
                return;


            String applicationPath = DataModel.getScalgoDir(false) + "\\scan.exe";
            bool success = false;
            // Any exception from the existence check counts as the file being absent.
            try
            {
                if (File.Exists(applicationPath))
                    success = true;
            }
            catch (Exception)
            {
            }
            if (!success)
            {
                EMessageBox.Show("S-CAN failed to start, please reinstall NaviModel.", "NaviModel", "OK", MessageIcon.Stop);
                return;
            }

            BaseSurvey.pluginParameters parms = new BaseSurvey.pluginParameters();

            if (scanmode == 1)
            {
                parms.name = scoreName;
                parms.ReturnGUI = CleanColor.GUI.Slider;
                // As in mode 2, the argument string ends with "--filename " and nothing after it
                // here.
                parms.arguments = "--method general-mod --perturb --filename ";
            }
            if (scanmode == 2)
            {
                // Cancelling the dialog returns without closing the tool.
                var settings = ComponentsSettings.getFromUser();
                if (settings == null)
                    return;
                string surfs = settings.surfaces.ToString(CultureInfo.InvariantCulture);
                // Metres become whole centimetres, e.g. the default 0.5 m gives "50"; both numbers
                // use invariant culture so the decimal separator never depends on locale.
                string edge = Math.Round(settings.threshold_m * 100).ToString(CultureInfo.InvariantCulture);
                parms.name = componentsName;
                parms.ReturnGUI = CleanColor.GUI.Chunks;
                parms.arguments = "--method simple --edge-height " + edge + " --threshold-type number --threshold " + surfs + " --perturb --filename ";
                StringBuilder props = new StringBuilder();
                // Records the chosen settings as "Surfaces=20|Threshold=..." with the threshold
                // formatted in the current Z unit.
                props.Append("Surfaces=" + settings.surfaces.ToString());
                props.Append("|");
                props.Append("Threshold=" + EUtil.FormatWithZUnit(settings.threshold_m, true));
                parms.props = props.ToString();
            }

            parms.applicationPath = applicationPath;
            parms.area = area_cm;
            // Prefixed after mode-specific arguments are set, e.g. version 140 with default
            // components gives "--completion-action close-on-success --method simple --edge-height
            // 50 --threshold-type number --threshold 20 --perturb --filename ".
            parms.arguments = getCloseOnExitParameter(applicationPath) + " " + parms.arguments;

            dbs.CustomEdit(parms);

            // Closes only after the parameters are handed to the survey.
            CloseTool();
        }

        public override String ToString()
        {
            return "S-CAN " + ((scanmode == 1) ? "Score" : "Components");
        }

        class ComponentsSettings : AutoForm.Host
        {
            public int surfaces = 20;
            public double threshold_m = 0.5;

            public void ExposeGui(AutoControl.Handler v)
            {
                // The validation messages are computed from the field values at the moment
                // ExposeGui runs.
                v.Int("Surfaces", ref surfaces,invalidReason: surfaces > 0 ? null : "Number of surfaces must be a positive integer");
                v.DoubleWithZUnit("Threshold", ref threshold_m, 1.0, threshold_m > 0 ? null : "Threshold must be a positive number.", true);
            }

            /// <summary>
            /// Returns the edited defaults (20 surfaces, 0.5 m) on OK, or null if the dialog is
            /// cancelled.
            /// </summary>
            public static ComponentsSettings getFromUser()
            {
                ComponentsSettings td = new ComponentsSettings();
                var f = new SelroNor.AutoForm(td, "S-CAN Components", 300, true, null, null, 600);

                if (!f.ShowDialog(GlobalSingleton.MF))
                {
                    return null;
                }
                return td;
            }
        }
    }
}
