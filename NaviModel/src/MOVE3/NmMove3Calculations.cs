/*
 * Provides the "Calculation" node of a Move3 project tree, whose context menu starts network
 * computations on the parent NmMove3Project. Each command first copies NaviModel unit and geodesy
 * settings into the Move3 configuration and sets a processing flag. It then runs the matching
 * project computation and adds any returned statistics object as a selected child. The flag is
 * cleared in a finally block. Report commands ask for a file path and pass it to the parent
 * project.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.MGeodesy;
using System;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using NaviModel.MOVE3.Config;
using NaviModel.MOVE3.Helper;
using Move3.Estimation;
using System.Text;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// A fixed tree node that cannot be deleted, has no visible or name property, and lets its
    /// statistics children be removed.
    /// </summary>
    public class NmMove3Calculations : ENMSelectable
    {
        public NmMove3Calculations()
        {
            EModel.Name = "Calculation";
        }
        /// <summary>
        /// Needs an NmMove3Project ancestor, and the caller gets a null reference if there is none.
        /// </summary>
        protected Move3Project GetProject()
        {
            return getParent<NmMove3Project>().GetProject();
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        static public string s_GetTypeName()
        {
            return "NmMove3Calculations";
        }
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
            pf.hasName = false;
        }
        public override bool canBeDeleted()
        {
            return false;
        }
        protected override bool canRemoveChildren()
        {
            return true;
        }
        public override string GetHelpURL()
        {
            return string.Empty;
        }
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            // While a calculation runs, a message box is shown and no calculation items are added
            // to the menu.
            if (IsProcessing)
            {
                EMessageBox.Show("Current network calculation in progress. Unable to start new network calculation.", "Network calculation in progress");
                return;
            }
            items.Add("Calculate Provisional Coordinates...");
            items.Add("Geoid Interpolation...");
            items.Add("Loop Detection...");
            items.Add("Pre-Analyses...");
            items.Add("Verify Input...");
            items.Add("Design Network...");
            items.Add("Adjust Network...");
            items.Add(new ToolStripSeparator());
            items.Add("About...");
        }

        /// <summary>
        /// The base class consumes its own item indices first. The remaining index is then matched
        /// against the eight commands in the order they were added, and the separator has no branch
        /// of its own. Example: a base result of 6 runs Adjust Network, and a base result of 0 runs
        /// provisional coordinates.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            // The post-decrement compares before subtracting, so after one match the index is
            // negative and no later branch fires.
            if (nIndex-- == 0)
                OnCalculateProvisionalCoordinates();
            if (nIndex-- == 0)
                OnGeoidInterpolation();
            if (nIndex-- == 0)
                OnLoopDetection();
            if (nIndex-- == 0)
                OnPreAnalyses();
            if (nIndex-- == 0)
                OnVerifyInput();
            if (nIndex-- == 0)
                OnDesignNetwork();
            if (nIndex-- == 0)
                OnAdjustNetwork();
            if (nIndex-- == 0)
                OnAboutMove3();

            // Returns the base result minus eight. This is negative when one of these commands
            // matched, so a derived caller can map any non-negative remainder to items it
            // appended.
            return nIndex;
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        protected bool IsProcessing
        {
            get
            {
                return _isProcessing;
            }
        }

        /// <summary>
        /// Runs before each calculation, so the Move3 kernel uses the units and geodesy currently
        /// chosen in NaviModel.
        /// </summary>
        protected virtual void PreprocessingSteps()
        {
            UpdateMove3UnitSettingsAccordingToNaviModelSettings();
            Move3Helper.UpdateMove3GeodesyFromNaviModelGeodesy(GetProject().GetConfig(), GlobalSingleton.DataModel);

            // The flag is set only after the settings are copied, and the finally block in each
            // caller clears it even if copying throws.
            _isProcessing = true;
        }
        /// <summary>
        /// Move3 factors are the reciprocal of the NaviModel unit scale. For example, a scale of 2
        /// gives a factor of 0.5, for both the horizontal and the height units.
        /// </summary>
        private void UpdateMove3UnitSettingsAccordingToNaviModelSettings()
        {
            // Direction/Angle unit scheme
            GetProject().GetConfig().AngleUnits = Move3ConfigNodeLogging.NaviModelDirectionTypeToMove3AngleUnit(GlobalUnitScheme.GetDirectionUnit());

            // Length unit scheme
            GetProject().GetConfig().LinearUnitFactor = 1.0 / GlobalUnitScheme.GetXYUnitScale();
            GetProject().GetConfig().LinearUnitShort = GlobalUnitScheme.GetXYUnitShortName();
            GetProject().GetConfig().LinearUnitLong = GlobalUnitScheme.GetXYUnit().FriendlyName();

            // Height unit scheme
            GetProject().GetConfig().LinearUnitFactorHeight = 1.0 / GlobalUnitScheme.GetZUnitScale();
            GetProject().GetConfig().LinearUnitShortHeight = GlobalUnitScheme.GetZUnitShortName();
            GetProject().GetConfig().LinearUnitLongHeight = GlobalUnitScheme.GetZUnit().FriendlyName();

            // Use depth as height
            GetProject().GetConfig().ShowDepth = GetProject().UseDepthAsHeight;
        }
        /// <summary>
        /// Called from finally blocks, so the processing flag is cleared on success and on failure.
        /// </summary>
        protected virtual void PostprocessingSteps()
        {
            _isProcessing = false;
        }

        /// <summary>
        /// Every calculation handler follows the same pattern: prepare settings, run the parent
        /// computation, and show its statistics as a new selected child.
        /// </summary>
        public void OnCalculateProvisionalCoordinates()
        {
            try
            {
                PreprocessingSteps();
                // If the parent project is missing or the computation returns null, no child is
                // added.
                NmMove3Statistics statistic = getParent<NmMove3Project>()?.CalculateProvisionalCoordinates();
                if (statistic != null)
                {
                    AddChild(statistic);
                    Select(statistic);
                }
            }
            finally
            {
                PostprocessingSteps();
            }
        }
        public void OnGeoidInterpolation()
        {
            try
            {
                PreprocessingSteps();
                NmMove3Statistics statistic = getParent<NmMove3Project>()?.GeoidInterpolation();
                if (statistic != null)
                {
                    AddChild(statistic);
                    Select(statistic);
                }
            }
            finally
            {
                PostprocessingSteps();
            }
        }
        public void OnLoopDetection()
        {
            try
            {
                PreprocessingSteps();
                NmMove3Statistics statistic = getParent<NmMove3Project>()?.LoopDetection();
                if (statistic != null)
                {
                    AddChild(statistic);
                    Select(statistic);
                }
            }
            finally
            {
                PostprocessingSteps();
            }
        }
        public void OnPreAnalyses()
        {
            try
            {
                PreprocessingSteps();
                NmMove3Statistics statistic = getParent<NmMove3Project>()?.PreAnalyses();
                if (statistic != null)
                {
                    AddChild(statistic);
                    Select(statistic);
                }
            }
            finally
            {
                PostprocessingSteps();
            }
        }
        public void OnVerifyInput()
        {
            try
            {
                PreprocessingSteps();
                NmMove3Statistics statistic = getParent<NmMove3Project>()?.VerifyInput();
                if (statistic != null)
                {
                    AddChild(statistic);
                    Select(statistic);
                }
            }
            finally
            {
                PostprocessingSteps();
            }
        }
        public void OnDesignNetwork()
        {
            try
            {
                PreprocessingSteps();
                NmMove3Statistics statistic = getParent<NmMove3Project>()?.DesignNetwork();
                if (statistic != null)
                {
                    AddChild(statistic);
                    Select(statistic);
                }
            }
            finally
            {
                PostprocessingSteps();
            }
        }
        /// <summary>
        /// Unlike the other handlers, this one catches any exception from the adjustment and does
        /// not rethrow it; the message is only read into a local.
        /// </summary>
        public void OnAdjustNetwork()
        {
            try
            {
                PreprocessingSteps();
                NmMove3Statistics statistic = getParent<NmMove3Project>()?.AdjustNetwork();
                if (statistic != null)
                {
                    AddChild(statistic);
                    Select(statistic);
                }
            }
            catch (Exception e)
            {
                string mess = e.Message;
            }
            finally
            {
                PostprocessingSteps();
            }
        }

        public void OnGenerateReport()
        {
            NmMove3Project nmMove3Project = getParent<NmMove3Project>();
            if (nmMove3Project != null)
            {
                string filePath = string.Empty;
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.AddExtension = true;
                saveFileDialog.Filter = "MOVE3 Report Files (*.log)| *.log | Text Files(*.txt) | *.txt | All Files(*.*) | *.*";
                saveFileDialog.DefaultExt = "log";
                saveFileDialog.Title = "Report File";
                // If the dialog is cancelled, filePath stays empty and is still passed to
                // GenerateReport.
                if (saveFileDialog.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                {
                    filePath = saveFileDialog.FileName;
                }
                // The report is produced whatever the dialog result, so the parent project
                // receives either the chosen path or an empty string.
                nmMove3Project.GenerateReport(filePath);
            }
        }
        public void OnGenerateErrorReport()
        {
            NmMove3Project nmMove3Project = getParent<NmMove3Project>();
            if (nmMove3Project != null)
            {
                string filePath = string.Empty;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.AddExtension = true;
                saveFileDialog.Filter = "MOVE3 Report Files (*.log)| *.log | Text Files(*.txt) | *.txt | All Files(*.*) | *.*";
                saveFileDialog.DefaultExt = "log";
                saveFileDialog.Title = "Error Report File";
                if (saveFileDialog.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                {
                    filePath = saveFileDialog.FileName;
                }
                // As with OnGenerateReport, a cancelled dialog passes an empty path.
                nmMove3Project.GenerateErrorReport(filePath);
            }
        }

        /// <summary>
        /// Shows the kernel licence note in an information box and starts no calculation.
        /// </summary>
        public void OnAboutMove3()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("MOVE3 Kernel licenced to Alvetro a/s by Sweco Nederland B.V.");
            sb.AppendLine("For more information: https://move3software.com/");

            EMessageBox.Show(sb.ToString(), "Geodetic network - MOVE3", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        /// <summary>
        /// True between PreprocessingSteps and PostprocessingSteps; it blocks the context menu from
        /// offering new calculations.
        /// </summary>
        protected bool _isProcessing;
    }
}
