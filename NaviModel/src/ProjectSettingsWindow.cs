/*
 * Shows a modal tabbed dialog that edits a private copy of a project's settings in property grids.
 * The constructor clones the caller's ProjectSettings, hooks the copy's Update callback and fills
 * the grids. updateui wraps each settings section in a dynamicGridContent and assigns it to its
 * grid. Loading a file and resetting both swap in a new settings object, and each must set Update
 * again and then call updateui. OK marks the data model's bin grids dirty and closes with
 * DialogResult.OK, after which the caller reads the settings field.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using SelroNor;
using System.Drawing;

using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils.Properties;
using System.Windows.Forms.Design;
using Alvetro.Utils;

namespace NaviModel
{
    public class ProjectSettingsWindow : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button btnExtra;
        Button btnSetAsDefault;
        TabPage tabNaviEdit;
        private System.Windows.Forms.PropertyGrid propertyGridNaviEdit;
        TabPage tabEvents;
        private System.Windows.Forms.PropertyGrid propertyGridEvents;
        TabPage tabExport;
        private System.Windows.Forms.PropertyGrid propertyGridExport;
        TabPage tabFlag;
        private System.Windows.Forms.PropertyGrid propertyGridFlag;
        TabPage tabPipetracker;
        private System.Windows.Forms.PropertyGrid propertyGridPipeTracker;
        private System.Windows.Forms.TabPage tabPipe;
        private System.Windows.Forms.PropertyGrid propertyGridPipe;
        private System.Windows.Forms.TabPage tabUnits;
        private System.Windows.Forms.PropertyGrid propertyGridUnits;
        private System.Windows.Forms.TabPage tabMisc;
        private System.Windows.Forms.PropertyGrid propertyGridGeneral;
        private TabControl tabControl1;
        TabPage tabGeofences;
        private System.Windows.Forms.PropertyGrid propertyGridGeofences;
        TabPage tabHelmsman;
        private System.Windows.Forms.PropertyGrid propertyGridHelmsman;

        /// <summary>
        /// The constructor always replaces this factory set with a clone of the caller's settings
        /// before any grid is filled.
        /// </summary>
        public ProjectSettings settings = new ProjectSettings(false);

        public ProjectSettingsWindow(ProjectSettings k)
        {
            // This must come first, because the tab pages removed below are only created inside
            // InitializeComponent.
            InitializeComponent();
            // These tabs are hidden for this application type, but their grids are still filled.
            if(GlobalSingleton.RenriNixApplication.GetApplicationType()== ApplicationType.DiscoveryPoweredbyNaviSuite)
            {
                tabControl1.Controls.Remove(tabPipetracker);
                tabControl1.Controls.Remove(tabPipe);
            }
            this.Icon = Alvetro.Utils.Properties.Resources.settingsIcon;
            this.StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            // From here on the dialog edits only this copy. Callers read the result from the
            // public settings field after OK.
            settings = this.clone(k);

            // Lets the settings object ask the dialog to rebuild every grid.
            settings.Update = updateui;
            updateui();
        }
        /// <summary>
        /// Makes a deep copy by saving to a temp XML file and loading it back, so edits in the
        /// dialog never touch the caller's object. The file name uses the tick count, so two clones
        /// in the same tick share a path.
        /// </summary>
        ProjectSettings clone(ProjectSettings ps)
        {
            // For a tick count of 123456, the file is named navimodel.123456.txt and is placed in
            // the temp folder.
            string path = EUtil.getTempFolder() + "navimodel." + Environment.TickCount.ToString() + ".txt";
            ps.SaveXMLSettings(path);

            // The result is built only from the file's contents, so it holds no references to
            // objects of ps.
            ProjectSettings result = new ProjectSettings(false);
            result.LoadXMLSettings(path);
            return result;
        }

        void updateui()
        {
            // The public field can be set to null from outside, so an empty factory set is shown
            // instead.
            if (settings == null)
            {
                settings = new ProjectSettings(false);
            }

            // Every path that replaces or changes settings ends here: the constructor, load, reset
            // and the settings' own Update callback.
            initPropertyGrid(this.propertyGridGeneral, settings.generalSettings);
            initPropertyGrid(this.propertyGridUnits, settings.unitSettings);
            initPropertyGrid(this.propertyGridExport, settings.exportSettings);
            initPropertyGrid(this.propertyGridPipe, settings.pipeSettings);
            initPropertyGrid(this.propertyGridPipeTracker, settings.pipeTrackerSettings);
            initPropertyGrid(this.propertyGridFlag, settings.flagSettings);
            initPropertyGrid(this.propertyGridEvents, settings.eventSettings);
            initPropertyGrid(this.propertyGridGeofences, settings.geofenceSettings);
            initPropertyGrid(propertyGridNaviEdit, settings.navieditSettings);
        }

        /// <summary>
        /// A new wrapper replaces the grid's previous object, so the grid always shows the current
        /// settings instance.
        /// </summary>
        void initPropertyGrid(PropertyGrid g, dynamicGridContent.IPropertyHost h)
        {
            var wrapper = new dynamicGridContent(h);
            g.SelectedObject = wrapper;
            // The colours are applied again after each new SelectedObject, so a rebuilt grid keeps
            // the same look.
            PropertyForm.initColors(g);
        }

        void buttonOk_Click(object sender, EventArgs e)
        {
            // The dialog stays open if the refresh reports failure.
            if (!UpdateExistingObjects())
                return;

            // Setting DialogResult before Close makes ShowDialog return OK. Because okButton is
            // the AcceptButton, Enter also goes through the refresh above.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// Flags every bin grid in the data model so it picks up the new settings. It always
        /// returns true.
        /// </summary>
        public static bool UpdateExistingObjects()
        {
            // If the model holds no bin grids, the loop does nothing and the method still returns
            // true.
            foreach (NaviEdit.PxFormats.NEBlockBinGrid g in GlobalSingleton.DataModel.getSelectables<NaviEdit.PxFormats.NEBlockBinGrid>())
            {
                g.ProjectSettingsAreDirty = true;
            }

            return true;
        }

        void buttonCancel_Click(object sender, EventArgs e)
        {
            // The designer gives this button DialogResult.Cancel, so ShowDialog reports Cancel.
            // Escape reaches this handler too through CancelButton, and the edited copy is
            // discarded.
            this.Close();
        }

        void saveSettingsButton_Click(object sender, EventArgs e)
        {
            // Saving and loading both start in the same ProjectTemplates folder with the same
            // filter, so a saved template is offered again when loading.
            string initDir = EUtil.GetProgramDataFolder() + "\\ProjectTemplates";
            string path = Alvetro.Utils.EFile.saveFileDialog("NaviModel Project Settings (*.xml)|*.xml", initDir);
            // A null path ends the handler without writing anything.
            if (path == null)
                return;
            // Only the dialog's copy is written. The caller's object stays untouched until OK.
            settings.SaveXMLSettings(path);
        }

        void loadSettingsButton_Click(object sender, EventArgs e)
        {
            string initDir = EUtil.GetProgramDataFolder() + "\\ProjectTemplates";
            string path = EFile.openFileDialog("NaviModel Project Settings (*.xml)|*.xml", initDir);
            if (path == null)
                return;
            try
            {
                ProjectSettings k = new ProjectSettings(false);
                k.LoadXMLSettings(path);
                // The current settings are replaced only after the file has loaded, so a failed
                // load keeps the values being edited.
                settings = k;
                // Update is set on the settings object, so each new instance needs it hooked
                // again, or its rebuild requests would not reach these grids.
                settings.Update = updateui;
                updateui();
            }
            catch (Exception ex)
            {
                Alvetro.Utils.EMessageBox.Show(ex.Message, "Couldn't load Project Settings", "OK", MessageIcon.Error);
            }
        }

        void ResetToFactory(object sender, EventArgs e)
        {
            ProjectSettings s = new ProjectSettings(false);
            settings = s;
            // The same re-hook is needed here as after loading, because s is a new object.
            settings.Update = updateui;
            updateui();
            // Only the dialog's copy is reset. The stored default template stays unchanged until
            // Set as default is used.
            EMessageBox.Show("Settings reset to program defaults. \nRemember to save as default if wanted", "Project settings reset");
        }

        private void btnSetAsDefault_Click(object sender, EventArgs e)
        {
            // Writes the values as currently edited, even if OK is never pressed.
            settings.SaveXMLSettings(ProjectSettings.DefaultTemplatePath);
            Alvetro.Utils.EMessageBox.Show("Saved as default for new projects", "Default project settings", "OK", MessageIcon.Information);
        }
        void btnExtra_Click(object sender, EventArgs e)
        {
            // Only mouse clicks carry MouseEventArgs. Keyboard activation returns here without
            // showing the menu.
            var me = e as MouseEventArgs;
            if (me == null)
                return;
            // A new menu is built on each click and replaces the one attached to the button
            // before.
            ContextMenuStrip m = new ContextMenuStrip();
            m.Items.Add("Reset to factory settings", null, ResetToFactory);
            m.Items.Add("Load Settings...", null, loadSettingsButton_Click);
            m.Items.Add("Save Settings...", null, saveSettingsButton_Click);
            // Attaching the menu to the button also makes it open on right-click.
            btnExtra.ContextMenuStrip = m;
            // The event comes from the button, so me.Location is relative to it and the menu opens
            // where the click landed.
            m.Show(sender as Control, me.Location);
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it can be null here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The on-screen tab order follows the order of the tabControl1.Controls.Add calls, not the
        /// TabIndex values of the pages.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.btnExtra = new System.Windows.Forms.Button();
            this.btnSetAsDefault = new System.Windows.Forms.Button();
            this.tabNaviEdit = new System.Windows.Forms.TabPage();
            this.propertyGridNaviEdit = new System.Windows.Forms.PropertyGrid();
            this.tabEvents = new System.Windows.Forms.TabPage();
            this.propertyGridEvents = new System.Windows.Forms.PropertyGrid();
            this.tabExport = new System.Windows.Forms.TabPage();
            this.propertyGridExport = new System.Windows.Forms.PropertyGrid();
            this.tabFlag = new System.Windows.Forms.TabPage();
            this.propertyGridFlag = new System.Windows.Forms.PropertyGrid();
            this.tabPipetracker = new System.Windows.Forms.TabPage();
            this.propertyGridPipeTracker = new System.Windows.Forms.PropertyGrid();
            this.tabPipe = new System.Windows.Forms.TabPage();
            this.propertyGridPipe = new System.Windows.Forms.PropertyGrid();
            this.tabUnits = new System.Windows.Forms.TabPage();
            this.propertyGridUnits = new System.Windows.Forms.PropertyGrid();
            this.tabMisc = new System.Windows.Forms.TabPage();
            this.propertyGridGeneral = new System.Windows.Forms.PropertyGrid();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabGeofences = new System.Windows.Forms.TabPage();
            this.propertyGridGeofences = new System.Windows.Forms.PropertyGrid();
            this.tabHelmsman = new System.Windows.Forms.TabPage();
            this.propertyGridHelmsman = new System.Windows.Forms.PropertyGrid();
            this.tabNaviEdit.SuspendLayout();
            this.tabEvents.SuspendLayout();
            this.tabExport.SuspendLayout();
            this.tabFlag.SuspendLayout();
            this.tabPipetracker.SuspendLayout();
            this.tabPipe.SuspendLayout();
            this.tabUnits.SuspendLayout();
            this.tabMisc.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabGeofences.SuspendLayout();
            this.tabHelmsman.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(389, 343);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(470, 343);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // btnExtra
            // 
            this.btnExtra.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnExtra.Location = new System.Drawing.Point(8, 343);
            this.btnExtra.Name = "btnExtra";
            this.btnExtra.Size = new System.Drawing.Size(25, 23);
            this.btnExtra.TabIndex = 11;
            this.btnExtra.Text = "...";
            this.btnExtra.UseVisualStyleBackColor = true;
            this.btnExtra.Click += new System.EventHandler(this.btnExtra_Click);
            // 
            // btnSetAsDefault
            // 
            this.btnSetAsDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSetAsDefault.Location = new System.Drawing.Point(39, 343);
            this.btnSetAsDefault.Name = "btnSetAsDefault";
            this.btnSetAsDefault.Size = new System.Drawing.Size(97, 23);
            this.btnSetAsDefault.TabIndex = 12;
            this.btnSetAsDefault.Text = "Set as default";
            this.btnSetAsDefault.UseVisualStyleBackColor = true;
            this.btnSetAsDefault.Click += new System.EventHandler(this.btnSetAsDefault_Click);
            // 
            // tabNaviEdit
            // 
            this.tabNaviEdit.Controls.Add(this.propertyGridNaviEdit);
            this.tabNaviEdit.ImageIndex = 0;
            this.tabNaviEdit.Location = new System.Drawing.Point(4, 22);
            this.tabNaviEdit.Name = "tabNaviEdit";
            this.tabNaviEdit.Size = new System.Drawing.Size(533, 306);
            this.tabNaviEdit.TabIndex = 7;
            this.tabNaviEdit.Text = "NaviEdit";
            this.tabNaviEdit.UseVisualStyleBackColor = true;
            // 
            // propertyGridNaviEdit
            // 
            this.propertyGridNaviEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridNaviEdit.Location = new System.Drawing.Point(0, 0);
            this.propertyGridNaviEdit.Name = "propertyGridNaviEdit";
            this.propertyGridNaviEdit.Size = new System.Drawing.Size(533, 306);
            this.propertyGridNaviEdit.TabIndex = 0;
            // 
            // tabEvents
            // 
            this.tabEvents.Controls.Add(this.propertyGridEvents);
            this.tabEvents.ImageIndex = 0;
            this.tabEvents.Location = new System.Drawing.Point(4, 22);
            this.tabEvents.Name = "tabEvents";
            this.tabEvents.Size = new System.Drawing.Size(533, 306);
            this.tabEvents.TabIndex = 6;
            this.tabEvents.Text = "Events";
            this.tabEvents.UseVisualStyleBackColor = true;
            // 
            // propertyGridEvents
            // 
            this.propertyGridEvents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridEvents.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridEvents.Location = new System.Drawing.Point(0, 0);
            this.propertyGridEvents.Name = "propertyGridEvents";
            this.propertyGridEvents.Size = new System.Drawing.Size(533, 306);
            this.propertyGridEvents.TabIndex = 1;
            // 
            // tabExport
            // 
            this.tabExport.Controls.Add(this.propertyGridExport);
            this.tabExport.ImageIndex = 0;
            this.tabExport.Location = new System.Drawing.Point(4, 22);
            this.tabExport.Name = "tabExport";
            this.tabExport.Size = new System.Drawing.Size(533, 306);
            this.tabExport.TabIndex = 3;
            this.tabExport.Text = "Export";
            this.tabExport.UseVisualStyleBackColor = true;
            // 
            // propertyGridExport
            // 
            this.propertyGridExport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridExport.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridExport.Location = new System.Drawing.Point(0, 0);
            this.propertyGridExport.Name = "propertyGridExport";
            this.propertyGridExport.Size = new System.Drawing.Size(533, 306);
            this.propertyGridExport.TabIndex = 0;
            // 
            // tabFlag
            // 
            this.tabFlag.Controls.Add(this.propertyGridFlag);
            this.tabFlag.ImageIndex = 0;
            this.tabFlag.Location = new System.Drawing.Point(4, 22);
            this.tabFlag.Name = "tabFlag";
            this.tabFlag.Size = new System.Drawing.Size(533, 306);
            this.tabFlag.TabIndex = 2;
            this.tabFlag.Text = "Flag";
            this.tabFlag.UseVisualStyleBackColor = true;
            // 
            // propertyGridFlag
            // 
            this.propertyGridFlag.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridFlag.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridFlag.Location = new System.Drawing.Point(0, 0);
            this.propertyGridFlag.Name = "propertyGridFlag";
            this.propertyGridFlag.Size = new System.Drawing.Size(533, 306);
            this.propertyGridFlag.TabIndex = 0;
            // 
            // tabPipetracker
            // 
            this.tabPipetracker.Controls.Add(this.propertyGridPipeTracker);
            this.tabPipetracker.ImageIndex = 0;
            this.tabPipetracker.Location = new System.Drawing.Point(4, 22);
            this.tabPipetracker.Name = "tabPipetracker";
            this.tabPipetracker.Padding = new System.Windows.Forms.Padding(3);
            this.tabPipetracker.Size = new System.Drawing.Size(533, 306);
            this.tabPipetracker.TabIndex = 1;
            this.tabPipetracker.Text = "Pipetracker";
            this.tabPipetracker.UseVisualStyleBackColor = true;
            // 
            // propertyGridPipeTracker
            // 
            this.propertyGridPipeTracker.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridPipeTracker.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridPipeTracker.Location = new System.Drawing.Point(3, 3);
            this.propertyGridPipeTracker.Name = "propertyGridPipeTracker";
            this.propertyGridPipeTracker.Size = new System.Drawing.Size(527, 300);
            this.propertyGridPipeTracker.TabIndex = 0;
            // 
            // tabPipe
            // 
            this.tabPipe.Controls.Add(this.propertyGridPipe);
            this.tabPipe.ImageIndex = 0;
            this.tabPipe.Location = new System.Drawing.Point(4, 22);
            this.tabPipe.Name = "tabPipe";
            this.tabPipe.Padding = new System.Windows.Forms.Padding(3);
            this.tabPipe.Size = new System.Drawing.Size(533, 306);
            this.tabPipe.TabIndex = 0;
            this.tabPipe.Text = "Pipe";
            this.tabPipe.UseVisualStyleBackColor = true;
            // 
            // propertyGridPipe
            // 
            this.propertyGridPipe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridPipe.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridPipe.Location = new System.Drawing.Point(3, 3);
            this.propertyGridPipe.Name = "propertyGridPipe";
            this.propertyGridPipe.Size = new System.Drawing.Size(527, 300);
            this.propertyGridPipe.TabIndex = 0;
            // 
            // tabUnits
            // 
            this.tabUnits.Controls.Add(this.propertyGridUnits);
            this.tabUnits.ImageIndex = 0;
            this.tabUnits.Location = new System.Drawing.Point(4, 22);
            this.tabUnits.Name = "tabUnits";
            this.tabUnits.Size = new System.Drawing.Size(533, 306);
            this.tabUnits.TabIndex = 2;
            this.tabUnits.Text = "Units";
            this.tabUnits.UseVisualStyleBackColor = true;
            // 
            // propertyGridUnits
            // 
            this.propertyGridUnits.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridUnits.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridUnits.Location = new System.Drawing.Point(0, 0);
            this.propertyGridUnits.Name = "propertyGridUnits";
            this.propertyGridUnits.Size = new System.Drawing.Size(533, 306);
            this.propertyGridUnits.TabIndex = 0;
            // 
            // tabMisc
            // 
            this.tabMisc.Controls.Add(this.propertyGridGeneral);
            this.tabMisc.ImageIndex = 0;
            this.tabMisc.Location = new System.Drawing.Point(4, 22);
            this.tabMisc.Name = "tabMisc";
            this.tabMisc.Size = new System.Drawing.Size(533, 306);
            this.tabMisc.TabIndex = 5;
            this.tabMisc.Text = "General";
            this.tabMisc.UseVisualStyleBackColor = true;
            // 
            // propertyGridGeneral
            // 
            this.propertyGridGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridGeneral.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridGeneral.Location = new System.Drawing.Point(0, 0);
            this.propertyGridGeneral.Name = "propertyGridGeneral";
            this.propertyGridGeneral.Size = new System.Drawing.Size(533, 306);
            this.propertyGridGeneral.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabMisc);
            this.tabControl1.Controls.Add(this.tabUnits);
            this.tabControl1.Controls.Add(this.tabPipe);
            this.tabControl1.Controls.Add(this.tabPipetracker);
            this.tabControl1.Controls.Add(this.tabFlag);
            this.tabControl1.Controls.Add(this.tabExport);
            this.tabControl1.Controls.Add(this.tabEvents);
            this.tabControl1.Controls.Add(this.tabNaviEdit);
            this.tabControl1.Controls.Add(this.tabGeofences);
            this.tabControl1.Controls.Add(this.tabHelmsman);
            this.tabControl1.Location = new System.Drawing.Point(4, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(541, 332);
            this.tabControl1.TabIndex = 6;
            this.tabControl1.TabStop = false;
            // 
            // tabGeofences
            // 
            this.tabGeofences.Controls.Add(this.propertyGridGeofences);
            this.tabGeofences.ImageIndex = 0;
            this.tabGeofences.Location = new System.Drawing.Point(4, 22);
            this.tabGeofences.Name = "tabGeofences";
            this.tabGeofences.Size = new System.Drawing.Size(533, 306);
            this.tabGeofences.TabIndex = 8;
            this.tabGeofences.Text = "Geofences";
            this.tabGeofences.UseVisualStyleBackColor = true;
            // 
            // propertyGridGeofences
            // 
            this.propertyGridGeofences.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridGeofences.Location = new System.Drawing.Point(0, 0);
            this.propertyGridGeofences.Name = "propertyGridGeofences";
            this.propertyGridGeofences.Size = new System.Drawing.Size(533, 306);
            this.propertyGridGeofences.TabIndex = 1;
            // 
            // tabHelmsman
            // 
            this.tabHelmsman.Controls.Add(this.propertyGridHelmsman);
            this.tabHelmsman.Location = new System.Drawing.Point(4, 22);
            this.tabHelmsman.Name = "tabHelmsman";
            this.tabHelmsman.Size = new System.Drawing.Size(533, 306);
            this.tabHelmsman.TabIndex = 9;
            this.tabHelmsman.Text = "Helmsman";
            this.tabHelmsman.UseVisualStyleBackColor = true;
            // 
            // propertyGridHelmsman
            // 
            this.propertyGridHelmsman.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridHelmsman.Location = new System.Drawing.Point(0, 0);
            this.propertyGridHelmsman.Name = "propertyGridHelmsman";
            this.propertyGridHelmsman.Size = new System.Drawing.Size(533, 306);
            this.propertyGridHelmsman.TabIndex = 2;
            // 
            // ProjectSettingsWindow
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(549, 373);
            this.Controls.Add(this.btnSetAsDefault);
            this.Controls.Add(this.btnExtra);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.tabControl1);
            this.MinimumSize = new System.Drawing.Size(305, 85);
            this.Name = "ProjectSettingsWindow";
            this.Text = "Project Settings";
            this.tabNaviEdit.ResumeLayout(false);
            this.tabEvents.ResumeLayout(false);
            this.tabExport.ResumeLayout(false);
            this.tabFlag.ResumeLayout(false);
            this.tabPipetracker.ResumeLayout(false);
            this.tabPipe.ResumeLayout(false);
            this.tabUnits.ResumeLayout(false);
            this.tabMisc.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabGeofences.ResumeLayout(false);
            this.tabHelmsman.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
