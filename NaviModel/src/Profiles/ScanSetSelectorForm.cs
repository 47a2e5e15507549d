/*
 * Shows the scans of a profile in a checkable list, lets the user step through them with buttons
 * or keys, and reports the chosen scan back to the profile. SetProfile binds the profile, fills
 * the list from its cache index list, restores each item's check mark and selects the profile's
 * starting index. The navigation buttons ask the profile for a new index and pass it to
 * UpdateSelection. Assigning that index raises SelectedIndexChanged, whose handler calls the
 * profile's SelectScan and shows the returned status text. m_profile, m_vIndexCache and the
 * one-event soft-update flag are shared by these steps, and SetProfile must run before any
 * navigation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using SelroNor;
using NaviModel.PointSlice;
using Alvetro.Utils;
using System.Globalization;
using System.Drawing.Drawing2D;

namespace NaviModel.Profiles
{
    /// <summary>
    /// A dockable form that holds one profile at a time. Calling SetProfile again replaces the
    /// profile and rebuilds the list.
    /// </summary>
    public class ScanSetSelectorForm : EDockForm
    {
        /// <summary>
        /// The contract the form drives. Each navigation method returns a list index that goes
        /// straight to UpdateSelection, so an out-of-range value such as -1 leaves the current
        /// selection unchanged.
        /// </summary>
        public interface IScanSelectProfile
        {
            int SelectSurveyBegin();
            int SelectSurveyEnd();
            int SelectPreviousBlock();
            int SelectNextBlock();
            int SelectNextScan();
            int SelectPreviousScan();
            string GetProfileName();
            string GetProfileAlignment();
            void SetDynamicGridContentWrapper(PropertyGrid propertyGrid);
            /// <summary>
            /// Receives the bound cache item, its list position and the soft flag, and returns the
            /// status bar text through the out parameter.
            /// </summary>
            void SelectScan(ScanProfileCache.CacheIndexType cacheIndexType, int selectedIndex, bool bPerformSoftUpdate, out string statusLabel);
        }

        private const string FormCaption = "Scan Selector";
        /// <summary>
        /// Prefix for the survey group box caption. The ScanProfile overload of SetProfile turns it
        /// into text such as "Survey [ A ]".
        /// </summary>
        private const string SurveySelectedGroupboxCaption = "Survey";

        /// <summary>
        /// Null until SetProfile runs. ForceUpdate and SelectScan check for null, but the button
        /// handlers do not.
        /// </summary>
        private IScanSelectProfile m_profile = null;

        //Cached index list.
        private List<ScanProfileCache.CacheIndexType> m_vIndexCache = null;

        /// <summary>
        /// Set only by UpdateSelection when a soft update is requested. It is cleared by the next
        /// SelectedIndexChanged, a left click, or a non-soft UpdateSelection call.
        /// </summary>
        private bool m_bPerformSoftUpdate = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent has to run first because every later line uses the controls it
        /// creates.
        /// </summary>
        public ScanSetSelectorForm()
        {
            InitializeComponent();
            Alvetro.Utils.AlvetroThemeColors.InitPropertyGridColors(propertyGridScanSetSelection);
            propertyGridScanSetSelection.PropertySort = System.Windows.Forms.PropertySort.Categorized;

            // The selection panel and its splitter stay hidden until a profile is assigned.
            ToggleScanSetSelectionOnOff(false);
            // Replaced with the profile name once SetProfile calls UpdateCaption.
            Text = FormCaption;
        }

        /// <summary>
        /// Fixed key string for this form. Changing it changes the key that the form is identified
        /// by wherever this string is used.
        /// </summary>
        public static string s_GetPersistString()
        {
            return "NaviModel.Profiles.ScanSetSelectorForm";
        }

        /// <summary>
        /// The slice overload always labels items by "LabelKpOnly", whatever the alignment. It
        /// leaves the survey file list, the survey caption and the master-head label as they are.
        /// </summary>
        public void SetProfile(SliceProfile sliceCollection)
        {
            ToggleScanSetSelectionOnOff(true);

            // Block navigation buttons are disabled for slice profiles. The keyboard handlers call
            // the click methods directly and do not check Enabled.
            buttonBlockBegin.Enabled = false;
            buttonBlockEnd.Enabled = false;
            
            m_profile = sliceCollection;
            // The profile decides what the property grid shows in the selection panel.
            m_profile.SetDynamicGridContentWrapper(propertyGridScanSetSelection);

            UpdateCaption(m_profile);
            int iSelection;
            // Selections passed in are always kept here, unlike the ScanProfile overload, where
            // keeping them is optional.
            m_vIndexCache = sliceCollection.GetCacheIndexList(out iSelection, true);
            
            // m_vIndexCache must stay the list bound here, because the ItemCheck and
            // SelectedIndexChanged handlers index it by list position.
            this.checkedListBoxSelectedScans.DataSource = m_vIndexCache;
            this.checkedListBoxSelectedScans.DisplayMember = "LabelKpOnly";
            this.checkedListBoxSelectedScans.ValueMember = "Selected";

            // Restores check marks the same way as the ScanProfile overload, but without
            // BeginUpdate and EndUpdate around the loop.
            for (int i = 0; i < this.checkedListBoxSelectedScans.Items.Count; i++)
            {
                ScanProfileCache.CacheIndexType cidx = (ScanProfileCache.CacheIndexType)this.checkedListBoxSelectedScans.Items[i];
                this.checkedListBoxSelectedScans.SetItemChecked(i, cidx.Selected);
            }

            // Runs after the list is rebuilt. An iSelection of -1 or past the end selects nothing
            // new.
            UpdateSelection(iSelection);
        }

        /// <summary>
        /// With bKeepExistingSelections false, the profile's GetCacheIndexList decides which checks
        /// to keep. The value is passed on unchanged.
        /// </summary>
        public void SetProfile(ScanProfile scanProfile, bool bKeepExistingSelections = false)
        {
            ToggleScanSetSelectionOnOff(true);
            
            m_profile = scanProfile;
            // sp is used below without a null check. It is the same object as scanProfile, so it
            // is non-null whenever scanProfile is.
            ScanProfile sp = m_profile as ScanProfile;

            m_profile.SetDynamicGridContentWrapper(propertyGridScanSetSelection);

            UpdateCaption(m_profile);
            groupBoxSelectedSurvey.Text = SurveySelectedGroupboxCaption + " [ " + sp.SurveySelected + " ]";

            // Clearing also removes the placeholder row set up in InitializeComponent. An empty
            // survey file list leaves the box empty.
            this.checkedListBoxSurveyFilesSelected.Items.Clear();
            // Each tuple holds a file name followed by the start and end of its time range.
            List<Tuple<string, DateTime, DateTime>> aSurveyFns = sp.GetScanProfileCache().GetSurveyFileNamesFromSelectedSurvey();
            foreach (var sidx_ in aSurveyFns)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(sidx_.Item1);
                sb.Append(" Time Range [" + sidx_.Item2.ToString() + " to " + sidx_.Item3.ToString() + "]");
                // Survey files are always added checked. Each row shows the name and the time
                // range, formatted in the current culture.
                this.checkedListBoxSurveyFilesSelected.Items.Add(sb.ToString(), true);
            }

            ScanProfile.MasterSystem masterHead;
            // The master head is converted to an invariant string and parsed as a MasterSystem
            // name. If parsing fails, the status label keeps its previous text.
            if (Enum.TryParse(sp.GetScanProfileCache().GetMasterHead().ToString(CultureInfo.InvariantCulture), out masterHead))
            {
                // Item 1 is the master-head label and item 0 is the scan status label, following
                // the order used in AddRange.
                this.statusStrip.Items[1].Text = "Master:" + masterHead.ToString();
            }

            int iSelection;
            m_vIndexCache = sp.GetCacheIndexList(out iSelection, bKeepExistingSelections);
           
            // BeginUpdate and EndUpdate wrap the rebind and the check loop so the list redraws
            // once instead of once per item.
            this.checkedListBoxSelectedScans.BeginUpdate();
            // Replaces any list bound by an earlier SetProfile call, including one from the slice
            // overload.
            this.checkedListBoxSelectedScans.DataSource = m_vIndexCache;

            // The display label follows the profile alignment. If the alignment matches no case,
            // the previous DisplayMember stays in use.
            switch (sp.ScanAlignment)
            {
                case ScanProfile.ScanAlignmentTypes.Scan:
                    {
                        this.checkedListBoxSelectedScans.DisplayMember = "Label";
                        break;
                    }
                case ScanProfile.ScanAlignmentTypes.Time:
                    {
                        this.checkedListBoxSelectedScans.DisplayMember = "LabelTime";
                        break;
                    }
                case ScanProfile.ScanAlignmentTypes.KP:
                    {
                        this.checkedListBoxSelectedScans.DisplayMember = "LabelKp";
                        break;
                    }
                case ScanProfile.ScanAlignmentTypes.Distance:
                    {
                        this.checkedListBoxSelectedScans.DisplayMember = "LabelDist";
                        break;
                    }
            }

            // Set after the DisplayMember switch so that both members apply to the newly bound
            // list.
            this.checkedListBoxSelectedScans.ValueMember = "Selected";

            // Binding a DataSource does not set check marks, so each item is checked from its own
            // Selected value. SetItemChecked raises ItemCheck, which writes the same value back
            // into the cache.
            for (int i = 0; i < this.checkedListBoxSelectedScans.Items.Count; i++)
            {
                ScanProfileCache.CacheIndexType cidx = (ScanProfileCache.CacheIndexType)this.checkedListBoxSelectedScans.Items[i];
                this.checkedListBoxSelectedScans.SetItemChecked(i, cidx.Selected);
            }
            this.checkedListBoxSelectedScans.EndUpdate();

            // Runs last so the selection event sees the rebuilt list and the restored check
            // states.
            UpdateSelection(iSelection);
        }

        /// <summary>
        /// Refreshes only the caption. The list, the checks and the selection stay as they are, and
        /// nothing happens before SetProfile.
        /// </summary>
        public void ForceUpdate()
        {
            if (m_profile != null)
            {
                UpdateCaption(m_profile);
            }
        }

        /// <summary>
        /// The property grid panel and its splitter are always shown or hidden together.
        /// </summary>
        private void ToggleScanSetSelectionOnOff(bool bIsOn)
        {
            this.panelScanSetSelection.Visible = bIsOn;
            this.splitterScanSetSelection.Visible = bIsOn;
        }

        /// <summary>
        /// A profile named "A" gives the caption "A - Scan Selector".
        /// </summary>
        private void UpdateCaption(IScanSelectProfile scanProfile)
        { 
          Text = scanProfile .GetProfileName()+ " - Scan Selector";
        }

        private void UpdateStatusBar(string newLabel)
        {
            // Index 0 is toolStripStatusLabel, following the order of the designer's AddRange
            // call.
            this.statusStrip.Items[0].Text = newLabel;
        }

        /// <summary>
        /// Same as the interface call, with the out parameter moved first. The default text remains
        /// only when m_profile is null.
        /// </summary>
        private void SelectScan(out string statusLabel, ScanProfileCache.CacheIndexType cacheIndexType, int selectedIndex, bool bPerformSoftUpdate)
        {
            // Default label used when no profile is set, so callers always get a non-null status
            // text.
            statusLabel = "No Scan Selected.";
            if (m_profile != null)
            {
                m_profile.SelectScan(cacheIndexType, selectedIndex, bPerformSoftUpdate, out statusLabel);
            }
        }

        private void checkedListBoxSurveyFilesSelected_ItemCheck(object sender, ItemCheckEventArgs e)
        {
        }

        /// <summary>
        /// ItemCheck is raised before the check state changes, so the new state is read from
        /// NewValue. It also runs for every SetItemChecked call in SetProfile.
        /// </summary>
        private void checkedListBoxSelectedScans_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // When a user selects/unselects a scan the "Selected" member will be updated
            m_vIndexCache[e.Index].bSelected = (e.NewValue == CheckState.Checked) ? true : false;
        }

        /// <summary>
        /// Notifies the profile only for checked items. Selecting an unchecked scan moves the
        /// highlight but does not call SelectScan or change the status bar.
        /// </summary>
        private void checkedListBoxSelectedScans_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // -1 when nothing is selected. The range check below covers that case and a list
                // shorter than expected.
                int iSelected = this.checkedListBoxSelectedScans.SelectedIndex;

                //Only selected scans can be used for actions
                if (m_vIndexCache != null && iSelected >= 0 && iSelected < m_vIndexCache.Count && m_vIndexCache[iSelected].bSelected)
                {
                    string statusLabel = string.Empty;

                    // The cache item, its position and the current soft flag are passed together,
                    // so the profile sees whether this one move was soft.
                    SelectScan(out statusLabel, m_vIndexCache[iSelected], iSelected, m_bPerformSoftUpdate);
                    UpdateStatusBar(statusLabel);

                }
            }
            finally
            {
                // Clear the soft flag after every selection event, even if SelectScan throws, so
                // only the one event that asked for it is soft.
                if (m_bPerformSoftUpdate)
                {
                    m_bPerformSoftUpdate = false;
                }
            }
        }

        private void checkedListBoxSelectedScans_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click is a user choice, so it cancels any pending soft update before the
            // resulting selection event.
            if (e.Button == MouseButtons.Left)
            {
                // Only the left button clears the flag. Right or middle clicks leave a pending
                // soft update in place.
                m_bPerformSoftUpdate = false;
            }
        }

        /// <summary>
        /// Each navigation handler asks the profile for the target index and leaves the move to
        /// UpdateSelection.
        /// </summary>
        private void buttonSurveyBegin_Click(object sender, EventArgs e)
        {
            // m_profile is dereferenced without a check, so these buttons assume SetProfile has
            // already been called.
            UpdateSelection(this.m_profile.SelectSurveyBegin());
        }

        private void buttonBlockBegin_Click(object sender, EventArgs e)
        {
            // The |< button and Ctrl+Down move to the previous block.
            UpdateSelection(this.m_profile.SelectPreviousBlock());
        }

        private void buttonPreviousScan_Click(object sender, EventArgs e)
        {
            UpdateSelection(this.m_profile.SelectPreviousScan());
        }

        private void buttonNextScan_Click(object sender, EventArgs e)
        {
            UpdateSelection(this.m_profile.SelectNextScan());
        }

        private void buttonBlockEnd_Click(object sender, EventArgs e)
        {
            // The >| button and Ctrl+Up move to the next block.
            UpdateSelection(this.m_profile.SelectNextBlock());
        }

        private void buttonSurveyEnd_Click(object sender, EventArgs e)
        {
            UpdateSelection(this.m_profile.SelectSurveyEnd());
        }

        //
        // Exposam one function that allows us to know that we want to perform a soft
        // update to the selected list/views.
        internal void UpdateSelection(int newSelection, bool bForceRefresh = false, bool bSoftUpdate = false, bool bScrollTo = true)
        {

            // The soft-update flag lives for one selection event only. A call that is not a soft
            // update clears any flag left over from an earlier soft request, so a later ordinary
            // move is not treated as soft.
            if(m_bPerformSoftUpdate && !bSoftUpdate)
            { 
                // Comming into this function without knowledge of the soft update will result in 
                // this member to reset back to false.
                m_bPerformSoftUpdate = false;
            }

            // Set the flag before SelectedIndex is assigned below, because that assignment raises
            // SelectedIndexChanged at once and the handler reads the flag there.
            if (bSoftUpdate)
            {
                m_bPerformSoftUpdate = true;
            }

            // Out-of-range indices, such as -1 or a value past the end, leave the current
            // selection as it is. With bForceRefresh the current item is still reported again.
            if (newSelection >= 0 && newSelection < this.checkedListBoxSelectedScans.Items.Count)
            {
                bool bSelChanged = (this.checkedListBoxSelectedScans.SelectedIndex != newSelection);

                // Only assign when the index differs. If it is the same, no SelectedIndexChanged
                // is raised and a pending soft flag stays set until the next non-soft call or left
                // click.
                if (bSelChanged)
                { 
                    // Without bScrollTo the list keeps its scroll position.
                    int topIndex = this.checkedListBoxSelectedScans.TopIndex;
                    this.checkedListBoxSelectedScans.SelectedIndex = newSelection;
                    if (!bScrollTo) this.checkedListBoxSelectedScans.TopIndex = topIndex;
                }
            }
            
            if (bForceRefresh)
            {
                // The handler ignores its arguments, so it is called directly with null to push
                // the current item to the profile even when the index did not change.
                checkedListBoxSelectedScans_SelectedIndexChanged(this, null);
            }
        }

        /// <summary>
        /// KeyPreview is on, so the form gets these keys before the focused control does. Any
        /// exception from the profile calls is caught and dropped, including one raised when
        /// m_profile is still null, so a key press never leaves this method with an error.
        /// </summary>
        private void ScanSetSelectorForm_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {  
                // Control combinations are handled first and return, so the plain key switch below
                // does not run a second time for them.
                if (e.Control)
                { 
                    // KeyCode ignores modifiers, so Ctrl+Shift+Up is handled the same way as
                    // Ctrl+Up.
                    switch (e.KeyCode)
                    {
                        case Keys.Up:
                            {
                                buttonBlockEnd_Click(sender, e);
                                e.Handled = true;
                                return;
                            }
                        case Keys.Down:
                            {
                                buttonBlockBegin_Click(sender, e);
                                e.Handled = true;
                                return;
                            }
                    }
                }
                 
                // KeyData includes modifiers, so only the plain keys match here. Ctrl+Home, for
                // example, passes both switches without an action.
                switch (e.KeyData)
                {
                    // Up steps forward through the scans and Down steps back.
                    case Keys.Up:
                        {
                            buttonNextScan_Click(sender, e);
                            e.Handled = true;
                            break;
                        }
                    case Keys.Down:
                        {
                            buttonPreviousScan_Click(sender, e);
                            e.Handled = true;
                            break;
                        }
                    case Keys.Home:
                        {
                            buttonSurveyBegin_Click(sender, e);
                            e.Handled = true;
                            break;
                        }
                    case Keys.End:
                        {
                            buttonSurveyEnd_Click(sender, e);
                            e.Handled = true;
                            break;
                        }
                }
            }
            catch (Exception)
            { 
            
            }
        }

        /// <summary>
        /// Left and Right are marked as input keys as well, but KeyDown has no case for them, so
        /// they do nothing there.
        /// </summary>
        private void ScanSetSelectorForm_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Arrow keys normally move focus between controls. Marking them as input keys lets
            // them reach KeyDown on the form and on the buttons that share this handler.
            switch (e.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                {
                    e.IsInputKey = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves to the given index as a soft update. The profile receives the soft flag with the
        /// SelectScan call that results from the move.
        /// </summary>
        public void SoftSelectScanClosestTo(int iSelectedScanIndex)
        {
            //This will perform a ¨Soft¨ select.
            UpdateSelection(iSelectedScanIndex, false, true);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Runs only for explicit disposal. The child controls are released by the base class.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.groupBoxSelectedScans = new System.Windows.Forms.GroupBox();
            this.checkedListBoxSelectedScans = new System.Windows.Forms.CheckedListBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panelScanSetSelection = new System.Windows.Forms.Panel();
            this.groupBoxScanSet = new System.Windows.Forms.GroupBox();
            this.propertyGridScanSetSelection = new System.Windows.Forms.PropertyGrid();
            this.splitterScanSetSelection = new System.Windows.Forms.Splitter();
            this.panel6 = new System.Windows.Forms.Panel();
            this.groupBoxSelectedSurvey = new System.Windows.Forms.GroupBox();
            this.checkedListBoxSurveyFilesSelected = new System.Windows.Forms.CheckedListBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.buttonSurveyEnd = new System.Windows.Forms.Button();
            this.buttonSurveyBegin = new System.Windows.Forms.Button();
            this.buttonBlockEnd = new System.Windows.Forms.Button();
            this.buttonNextScan = new System.Windows.Forms.Button();
            this.buttonPreviousScan = new System.Windows.Forms.Button();
            this.buttonBlockBegin = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusMasterHead = new System.Windows.Forms.ToolStripStatusLabel();
            this.panel1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.groupBoxSelectedScans.SuspendLayout();
            this.panelScanSetSelection.SuspendLayout();
            this.groupBoxScanSet.SuspendLayout();
            this.panel6.SuspendLayout();
            this.groupBoxSelectedSurvey.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel5);
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.panelScanSetSelection);
            this.panel1.Controls.Add(this.splitterScanSetSelection);
            this.panel1.Controls.Add(this.panel6);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(576, 475);
            this.panel1.TabIndex = 0;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.groupBoxSelectedScans);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(0, 221);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(576, 219);
            this.panel5.TabIndex = 5;
            // 
            // groupBoxSelectedScans
            // 
            this.groupBoxSelectedScans.Controls.Add(this.checkedListBoxSelectedScans);
            this.groupBoxSelectedScans.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxSelectedScans.Location = new System.Drawing.Point(0, 0);
            this.groupBoxSelectedScans.Name = "groupBoxSelectedScans";
            this.groupBoxSelectedScans.Size = new System.Drawing.Size(576, 219);
            this.groupBoxSelectedScans.TabIndex = 0;
            this.groupBoxSelectedScans.TabStop = false;
            this.groupBoxSelectedScans.Text = " Scans ";
            // 
            // checkedListBoxSelectedScans
            // 
            this.checkedListBoxSelectedScans.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.checkedListBoxSelectedScans.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkedListBoxSelectedScans.FormattingEnabled = true;
            this.checkedListBoxSelectedScans.Location = new System.Drawing.Point(3, 16);
            this.checkedListBoxSelectedScans.Name = "checkedListBoxSelectedScans";
            this.checkedListBoxSelectedScans.ScrollAlwaysVisible = true;
            this.checkedListBoxSelectedScans.Size = new System.Drawing.Size(570, 200);
            this.checkedListBoxSelectedScans.TabIndex = 1;
            this.checkedListBoxSelectedScans.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxSelectedScans_ItemCheck);
            this.checkedListBoxSelectedScans.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxSelectedScans_SelectedIndexChanged);
            this.checkedListBoxSelectedScans.MouseClick += new System.Windows.Forms.MouseEventHandler(this.checkedListBoxSelectedScans_MouseClick);
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 218);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(576, 3);
            this.splitter1.TabIndex = 2;
            this.splitter1.TabStop = false;
            // 
            // panelScanSetSelection
            // 
            this.panelScanSetSelection.Controls.Add(this.groupBoxScanSet);
            this.panelScanSetSelection.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelScanSetSelection.Location = new System.Drawing.Point(0, 48);
            this.panelScanSetSelection.Name = "panelScanSetSelection";
            this.panelScanSetSelection.Size = new System.Drawing.Size(576, 170);
            this.panelScanSetSelection.TabIndex = 2;
            // 
            // groupBoxScanSet
            // 
            this.groupBoxScanSet.AutoSize = true;
            this.groupBoxScanSet.Controls.Add(this.propertyGridScanSetSelection);
            this.groupBoxScanSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxScanSet.Location = new System.Drawing.Point(0, 0);
            this.groupBoxScanSet.Name = "groupBoxScanSet";
            this.groupBoxScanSet.Size = new System.Drawing.Size(576, 170);
            this.groupBoxScanSet.TabIndex = 0;
            this.groupBoxScanSet.TabStop = false;
            // 
            // propertyGridScanSetSelection
            // 
            this.propertyGridScanSetSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridScanSetSelection.HelpVisible = false;
            this.propertyGridScanSetSelection.Location = new System.Drawing.Point(3, 16);
            this.propertyGridScanSetSelection.Name = "propertyGridScanSetSelection";
            this.propertyGridScanSetSelection.Size = new System.Drawing.Size(570, 151);
            this.propertyGridScanSetSelection.TabIndex = 0;
            this.propertyGridScanSetSelection.ToolbarVisible = false;
            // 
            // splitterScanSetSelection
            // 
            this.splitterScanSetSelection.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.splitterScanSetSelection.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterScanSetSelection.Enabled = false;
            this.splitterScanSetSelection.Location = new System.Drawing.Point(0, 45);
            this.splitterScanSetSelection.Name = "splitterScanSetSelection";
            this.splitterScanSetSelection.Size = new System.Drawing.Size(576, 3);
            this.splitterScanSetSelection.TabIndex = 2;
            this.splitterScanSetSelection.TabStop = false;
            this.splitterScanSetSelection.Visible = false;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.groupBoxSelectedSurvey);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(576, 45);
            this.panel6.TabIndex = 6;
            this.panel6.Visible = false;
            // 
            // groupBoxSelectedSurvey
            // 
            this.groupBoxSelectedSurvey.Controls.Add(this.checkedListBoxSurveyFilesSelected);
            this.groupBoxSelectedSurvey.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxSelectedSurvey.Location = new System.Drawing.Point(0, 0);
            this.groupBoxSelectedSurvey.Name = "groupBoxSelectedSurvey";
            this.groupBoxSelectedSurvey.Size = new System.Drawing.Size(576, 45);
            this.groupBoxSelectedSurvey.TabIndex = 1;
            this.groupBoxSelectedSurvey.TabStop = false;
            this.groupBoxSelectedSurvey.Text = "Selected Survey [None]";
            // 
            // checkedListBoxSurveyFilesSelected
            // 
            this.checkedListBoxSurveyFilesSelected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkedListBoxSurveyFilesSelected.FormattingEnabled = true;
            this.checkedListBoxSurveyFilesSelected.Items.AddRange(new object[] {
            "No Survey file available"});
            this.checkedListBoxSurveyFilesSelected.Location = new System.Drawing.Point(3, 16);
            this.checkedListBoxSurveyFilesSelected.Name = "checkedListBoxSurveyFilesSelected";
            this.checkedListBoxSurveyFilesSelected.ScrollAlwaysVisible = true;
            this.checkedListBoxSurveyFilesSelected.Size = new System.Drawing.Size(570, 26);
            this.checkedListBoxSurveyFilesSelected.TabIndex = 0;
            this.checkedListBoxSurveyFilesSelected.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxSurveyFilesSelected_ItemCheck);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.buttonSurveyEnd);
            this.panel3.Controls.Add(this.buttonSurveyBegin);
            this.panel3.Controls.Add(this.buttonBlockEnd);
            this.panel3.Controls.Add(this.buttonNextScan);
            this.panel3.Controls.Add(this.buttonPreviousScan);
            this.panel3.Controls.Add(this.buttonBlockBegin);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 440);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(576, 35);
            this.panel3.TabIndex = 0;
            // 
            // buttonSurveyEnd
            // 
            this.buttonSurveyEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSurveyEnd.Location = new System.Drawing.Point(531, 7);
            this.buttonSurveyEnd.Name = "buttonSurveyEnd";
            this.buttonSurveyEnd.Size = new System.Drawing.Size(33, 23);
            this.buttonSurveyEnd.TabIndex = 2;
            this.buttonSurveyEnd.Text = ">| |";
            this.buttonSurveyEnd.UseVisualStyleBackColor = true;
            this.buttonSurveyEnd.Click += new System.EventHandler(this.buttonSurveyEnd_Click);
            this.buttonSurveyEnd.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ScanSetSelectorForm_PreviewKeyDown);
            // 
            // buttonSurveyBegin
            // 
            this.buttonSurveyBegin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSurveyBegin.Location = new System.Drawing.Point(12, 7);
            this.buttonSurveyBegin.Name = "buttonSurveyBegin";
            this.buttonSurveyBegin.Size = new System.Drawing.Size(33, 23);
            this.buttonSurveyBegin.TabIndex = 5;
            this.buttonSurveyBegin.Text = "| |<";
            this.buttonSurveyBegin.UseVisualStyleBackColor = true;
            this.buttonSurveyBegin.Click += new System.EventHandler(this.buttonSurveyBegin_Click);
            this.buttonSurveyBegin.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ScanSetSelectorForm_PreviewKeyDown);
            // 
            // buttonBlockEnd
            // 
            this.buttonBlockEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBlockEnd.Location = new System.Drawing.Point(492, 7);
            this.buttonBlockEnd.Name = "buttonBlockEnd";
            this.buttonBlockEnd.Size = new System.Drawing.Size(33, 23);
            this.buttonBlockEnd.TabIndex = 1;
            this.buttonBlockEnd.Text = ">|";
            this.buttonBlockEnd.UseVisualStyleBackColor = true;
            this.buttonBlockEnd.Click += new System.EventHandler(this.buttonBlockEnd_Click);
            this.buttonBlockEnd.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ScanSetSelectorForm_PreviewKeyDown);
            // 
            // buttonNextScan
            // 
            this.buttonNextScan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonNextScan.Location = new System.Drawing.Point(453, 7);
            this.buttonNextScan.Name = "buttonNextScan";
            this.buttonNextScan.Size = new System.Drawing.Size(33, 23);
            this.buttonNextScan.TabIndex = 0;
            this.buttonNextScan.Text = ">";
            this.buttonNextScan.UseVisualStyleBackColor = true;
            this.buttonNextScan.Click += new System.EventHandler(this.buttonNextScan_Click);
            this.buttonNextScan.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ScanSetSelectorForm_PreviewKeyDown);
            // 
            // buttonPreviousScan
            // 
            this.buttonPreviousScan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonPreviousScan.Location = new System.Drawing.Point(90, 7);
            this.buttonPreviousScan.Name = "buttonPreviousScan";
            this.buttonPreviousScan.Size = new System.Drawing.Size(33, 23);
            this.buttonPreviousScan.TabIndex = 3;
            this.buttonPreviousScan.Text = "<";
            this.buttonPreviousScan.UseVisualStyleBackColor = true;
            this.buttonPreviousScan.Click += new System.EventHandler(this.buttonPreviousScan_Click);
            this.buttonPreviousScan.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ScanSetSelectorForm_PreviewKeyDown);
            // 
            // buttonBlockBegin
            // 
            this.buttonBlockBegin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonBlockBegin.Location = new System.Drawing.Point(51, 7);
            this.buttonBlockBegin.Name = "buttonBlockBegin";
            this.buttonBlockBegin.Size = new System.Drawing.Size(33, 23);
            this.buttonBlockBegin.TabIndex = 4;
            this.buttonBlockBegin.Text = "|<";
            this.buttonBlockBegin.UseVisualStyleBackColor = true;
            this.buttonBlockBegin.Click += new System.EventHandler(this.buttonBlockBegin_Click);
            this.buttonBlockBegin.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ScanSetSelectorForm_PreviewKeyDown);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.statusStrip);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 475);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(576, 22);
            this.panel2.TabIndex = 1;
            this.panel2.Visible = false;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel,
            this.toolStripStatusMasterHead});
            this.statusStrip.Location = new System.Drawing.Point(0, 0);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(576, 22);
            this.statusStrip.TabIndex = 0;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusMasterHead
            // 
            this.toolStripStatusMasterHead.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusMasterHead.Name = "toolStripStatusMasterHead";
            this.toolStripStatusMasterHead.Size = new System.Drawing.Size(561, 17);
            this.toolStripStatusMasterHead.Spring = true;
            this.toolStripStatusMasterHead.Text = "Master: Starboard";
            this.toolStripStatusMasterHead.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ScanSetSelectorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(576, 497);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyPreview = true;
            this.Name = "ScanSetSelectorForm";
            this.Text = "Scan set selector";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScanSetSelectorForm_KeyDown);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ScanSetSelectorForm_PreviewKeyDown);
            this.panel1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.groupBoxSelectedScans.ResumeLayout(false);
            this.panelScanSetSelection.ResumeLayout(false);
            this.panelScanSetSelection.PerformLayout();
            this.groupBoxScanSet.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.groupBoxSelectedSurvey.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion


        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Button buttonBlockEnd;
        private Button buttonNextScan;
        private Button buttonPreviousScan;
        private Button buttonBlockBegin;
        private GroupBox groupBoxSelectedSurvey;
        private CheckedListBox checkedListBoxSurveyFilesSelected;
        private Panel panel5;
        private GroupBox groupBoxSelectedScans;
        /// <summary>
        /// Its item positions match m_vIndexCache one for one while a profile is set.
        /// </summary>
        private CheckedListBox checkedListBoxSelectedScans;
        private Panel panel6;
        /// <summary>
        /// Its two labels are reached by index, 0 for the scan status and 1 for the master head, so
        /// their order in AddRange matters.
        /// </summary>
        private StatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabel;
        /// <summary>
        /// Shows the designer text until a master head is parsed from a ScanProfile.
        /// </summary>
        private ToolStripStatusLabel toolStripStatusMasterHead;
        private Button buttonSurveyEnd;
        private Button buttonSurveyBegin;
        private Splitter splitter1;
        private Panel panelScanSetSelection;
        /// <summary>
        /// Disabled in the designer and only shown or hidden afterwards, so it cannot be dragged.
        /// </summary>
        private Splitter splitterScanSetSelection;
        private GroupBox groupBoxScanSet;
        /// <summary>
        /// Its contents come from the profile through SetDynamicGridContentWrapper. Its colours and
        /// categorized sorting are set in the constructor.
        /// </summary>
        private PropertyGrid propertyGridScanSetSelection;

    }
}
