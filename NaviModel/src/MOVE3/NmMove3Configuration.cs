/*
 * Shows a geodetic project's configuration as a tree node that cannot be deleted, reading the live
 * settings from the parent NmMove3Project each time rather than holding its own copy. It offers a
 * read-only summary grid and a context menu entry that edits working copies in an options dialog,
 * writing them back only when the user confirms. When loading, settings are read into temporary
 * fields and only applied to the project when the new-project-loaded notification arrives, so the
 * load pass of Serialize must run before that notification.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using SelroNor.OptionsDialog;
using Alvetro.Utils;
using NaviModel.MOVE3.Config;
using System;
using System.Windows.Forms;

namespace NaviModel.MOVE3
{
    public class NmMove3Configuration : ENMSelectable
    {
        public NmMove3Configuration()
        {
            EModel.Name = "Configuration";

            PopulateConfigTree();
        }

        private void PopulateConfigTree()
        {
           
        }


        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName()
        {
            return "NmMove3Configuration";
        }

        /// <summary>
        /// Both getters walk up to the parent project on every call, so they only work once this
        /// node sits under an NmMove3Project.
        /// </summary>
        protected Move3Config GetConfig()
        {
            return getParent<NmMove3Project>().GetProject().GetConfig();
        }

        protected Move3ConfigDisplay GetConfigDisplay()
        {
            return getParent<NmMove3Project>().GetProject().GetConfigDisplay();
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
            pf.hasName = false;
        }

        public override bool canBeDeleted() { return false; }

        public override string GetHelpURL()
        {
            return string.Empty;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            items.Add("Settings...");
        }

        /// <summary>
        /// The index is decremented once for the single item added in GetContextMenuItems: 0 opens
        /// the settings and returns -1, while 2 returns 1.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            if(nIndex-- == 0)
            {
                OnShowSettings();
            }
            return nIndex;
        }

        public void OnShowSettings()
        {
            // The dialog edits copies, so cancelling leaves the live configuration untouched.
            Move3Config projectCfgTemp;
            Move3ConfigDisplay projectCfgDisplayTemp;
            // If either object cannot be constructed, an error is shown and the dialog never
            // opens.
            try
            {
                projectCfgTemp = new Move3Config();
                projectCfgDisplayTemp = new Move3ConfigDisplay();
            }
            catch (Exception e)
            {
                EMessageBox.ShowError("Unable to load geodetic project settings. " + e.Message, "Geodetic network error");
                return;
            }

            projectCfgTemp.CopyFrom(GetConfig());
            projectCfgDisplayTemp.CopyFrom(GetConfigDisplay());

            Move3ConfigDoc doc = new Move3ConfigDoc(projectCfgTemp, projectCfgDisplayTemp);
            EOptionsDialog dlg = new EOptionsDialog(doc);
            dlg.Text = "Settings";
            if (dlg.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
            {
                // The doc holds the edited copies, so the live config is overwritten from them
                // only on OK.
                GetConfig().CopyFrom(doc.GetConfig());
                GetConfigDisplay().CopyFrom(doc.GetConfigDisplay());
                // Refreshes after both copies are done, so the node shows the new values.
                Refresh(this);
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The second argument of the enum and string rows matches the names of the private
            // properties declared below.
            dgc.addCategory("Configuration Overview");
            dgc.addIntReadOnly("Dimensions", GetDimensions(), "D", 1.0, "Network dimension selected [1D..3D].").setReadOnly();
            dgc.addEnum("Adjustment Mode", "AdjustmentMode", "Adjustment mode selected. Design or Adjustment calculation.").setReadOnly();
            dgc.addEnum("Adjustment Phase", "AdjustmentPhase", "Adjustment phase selected.").setReadOnly();
            dgc.addCategory("Adjustment Overview");
            dgc.addString("Projection", "Projection", "Projection selected.").setReadOnly();
            dgc.addString("Ellipsoid", "Ellipsoid", "Ellipsoide selected").setReadOnly();
        }

        Move3ConfigNodeGeneral.AdjustmentDesignModeTypes AdjustmentMode { get { return Move3ConfigNodeGeneral.Move3AdjDesignToAdjustmentModeType(GetConfig().AdjustmentMode); } }
        Move3ConfigNodeGeneral.AdjustmentPhaseTypes AdjustmentPhase { get { return Move3ConfigNodeGeneral.Move3AdjustmentPhaseToAdjustmentPhaseType(GetConfig().AdjustmentPhase); } }
        
        int GetDimensions() { return GetConfig().Dimension; }

        Move3ConfigNodeLogging.AngleUnitTypes AngleUnits { get { return Move3ConfigNodeLogging.Move3AngleUnitToAngleUnitType(GetConfig().AngleUnits); } }
        string Projection { get { return GetConfig().UserProjectionName; } }
        string Ellipsoid { get { return GetConfig().EllipsoidName; } }

        /// <summary>
        /// Hold the deserialized settings between the load pass of Serialize and the
        /// OnNewProjectLoaded notification.
        /// </summary>
        private Move3Config _cfgTemp;
        private Move3ConfigDisplay _cfgDisplayTemp;
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            if (ser.IsSaving())
            {
                // Saving writes the live config directly, under the same keys the load path reads.
                ser.SerializeClass(GetConfig(), "Move3Config");
                ser.SerializeClass(GetConfigDisplay(), "Move3ConfigDisplay");
            }

            if (ser.IsLoading())
            {
                try
                {
                    // If construction fails, the error is shown and nothing is read, leaving both
                    // temporaries unread.
                    _cfgTemp = new Move3Config();
                    _cfgDisplayTemp = new Move3ConfigDisplay();
                }
                catch (Exception e)
                {
                    EMessageBox.ShowError("Unable to load Geodetic network project. " + e.Message, "Geodetic Network Error");
                    return;
                }
                // Read into temporaries rather than the live config, which is applied later in
                // Notify.
                ser.SerializeClass(_cfgTemp, "Move3Config");
                ser.SerializeClass(_cfgDisplayTemp, "Move3ConfigDisplay");
            }
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            switch (nEvent)
            {
                case NotificationType.OnNewProjectLoaded:
                    // Applies the loaded settings and then drops the temporaries.
                    GetConfig().CopyFrom(_cfgTemp);
                    GetConfigDisplay().CopyFrom(_cfgDisplayTemp);
                    _cfgTemp = null;
                    _cfgDisplayTemp = null;
                    break;
            }
        }
    }
}
