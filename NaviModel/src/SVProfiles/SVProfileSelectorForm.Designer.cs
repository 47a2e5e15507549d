namespace NaviModel.SVProfiles
{
    partial class SVProfileSelectorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelControls = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.groupBoxFilteredProfileList = new System.Windows.Forms.GroupBox();
            this.checkedListBoxFilteredProfiles = new System.Windows.Forms.CheckedListBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.buttonDeselectAllProfiles = new System.Windows.Forms.Button();
            this.buttonSelectAllProfiles = new System.Windows.Forms.Button();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.panelFilterChain = new System.Windows.Forms.Panel();
            this.panelFilterChainList = new System.Windows.Forms.Panel();
            this.groupBoxActiveFilterChain = new System.Windows.Forms.GroupBox();
            this.listBoxFilterChain = new System.Windows.Forms.ListBox();
            this.panelFilterChainButtons = new System.Windows.Forms.Panel();
            this.buttonEditFilter = new System.Windows.Forms.Button();
            this.buttonDeleteFilter = new System.Windows.Forms.Button();
            this.buttonMoveFilterDown = new System.Windows.Forms.Button();
            this.buttonMoveFilterUp = new System.Windows.Forms.Button();
            this.panelFilterChainActions = new System.Windows.Forms.Panel();
            this.buttonApplyFilterChain = new System.Windows.Forms.Button();
            this.panelFilter = new System.Windows.Forms.Panel();
            this.panelFilterSettings = new System.Windows.Forms.Panel();
            this.groupBoxFilterSettings = new System.Windows.Forms.GroupBox();
            this.panelFilterSettingsDynamic = new System.Windows.Forms.Panel();
            this.panelFilterActionButtons = new System.Windows.Forms.Panel();
            this.buttonAddFilterToChain = new System.Windows.Forms.Button();
            this.panelFilterSelection = new System.Windows.Forms.Panel();
            this.groupBoxFilterSelection = new System.Windows.Forms.GroupBox();
            this.comboBoxFiltersAvailableForSelection = new System.Windows.Forms.ComboBox();
            this.panelFormButtons = new System.Windows.Forms.Panel();
            this.buttonApplyProfileSelections = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.panelControls.SuspendLayout();
            this.panel4.SuspendLayout();
            this.groupBoxFilteredProfileList.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panelFilterChain.SuspendLayout();
            this.panelFilterChainList.SuspendLayout();
            this.groupBoxActiveFilterChain.SuspendLayout();
            this.panelFilterChainButtons.SuspendLayout();
            this.panelFilterChainActions.SuspendLayout();
            this.panelFilter.SuspendLayout();
            this.panelFilterSettings.SuspendLayout();
            this.groupBoxFilterSettings.SuspendLayout();
            this.panelFilterActionButtons.SuspendLayout();
            this.panelFilterSelection.SuspendLayout();
            this.groupBoxFilterSelection.SuspendLayout();
            this.panelFormButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelControls
            // 
            this.panelControls.Controls.Add(this.panel4);
            this.panelControls.Controls.Add(this.splitter1);
            this.panelControls.Controls.Add(this.panel2);
            this.panelControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControls.Location = new System.Drawing.Point(0, 0);
            this.panelControls.Name = "panelControls";
            this.panelControls.Size = new System.Drawing.Size(661, 390);
            this.panelControls.TabIndex = 0;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.groupBoxFilteredProfileList);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(0, 245);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(661, 145);
            this.panel4.TabIndex = 1;
            // 
            // groupBoxFilteredProfileList
            // 
            this.groupBoxFilteredProfileList.Controls.Add(this.checkedListBoxFilteredProfiles);
            this.groupBoxFilteredProfileList.Controls.Add(this.panel3);
            this.groupBoxFilteredProfileList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxFilteredProfileList.Location = new System.Drawing.Point(0, 0);
            this.groupBoxFilteredProfileList.Name = "groupBoxFilteredProfileList";
            this.groupBoxFilteredProfileList.Size = new System.Drawing.Size(661, 145);
            this.groupBoxFilteredProfileList.TabIndex = 2;
            this.groupBoxFilteredProfileList.TabStop = false;
            this.groupBoxFilteredProfileList.Text = " Filtered profiles: ";
            // 
            // checkedListBoxFilteredProfiles
            // 
            this.checkedListBoxFilteredProfiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkedListBoxFilteredProfiles.FormattingEnabled = true;
            this.checkedListBoxFilteredProfiles.Location = new System.Drawing.Point(3, 16);
            this.checkedListBoxFilteredProfiles.Name = "checkedListBoxFilteredProfiles";
            this.checkedListBoxFilteredProfiles.ScrollAlwaysVisible = true;
            this.checkedListBoxFilteredProfiles.Size = new System.Drawing.Size(579, 126);
            this.checkedListBoxFilteredProfiles.TabIndex = 0;
            this.checkedListBoxFilteredProfiles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxFilteredProfiles_ItemCheck);
            this.checkedListBoxFilteredProfiles.Click += new System.EventHandler(this.checkedListBoxFilteredProfiles_Click);
            this.checkedListBoxFilteredProfiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.checkedListBoxFilteredProfiles_KeyDown);
            this.checkedListBoxFilteredProfiles.KeyUp += new System.Windows.Forms.KeyEventHandler(this.checkedListBoxFilteredProfiles_KeyUp);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.buttonDeselectAllProfiles);
            this.panel3.Controls.Add(this.buttonSelectAllProfiles);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel3.Location = new System.Drawing.Point(582, 16);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(76, 126);
            this.panel3.TabIndex = 1;
            // 
            // buttonDeselectAllProfiles
            // 
            this.buttonDeselectAllProfiles.Location = new System.Drawing.Point(2, 32);
            this.buttonDeselectAllProfiles.Name = "buttonDeselectAllProfiles";
            this.buttonDeselectAllProfiles.Size = new System.Drawing.Size(70, 23);
            this.buttonDeselectAllProfiles.TabIndex = 1;
            this.buttonDeselectAllProfiles.Text = "Deselect all";
            this.buttonDeselectAllProfiles.UseVisualStyleBackColor = true;
            this.buttonDeselectAllProfiles.Click += new System.EventHandler(this.buttonDeselectAllProfiles_Click);
            // 
            // buttonSelectAllProfiles
            // 
            this.buttonSelectAllProfiles.Location = new System.Drawing.Point(2, 3);
            this.buttonSelectAllProfiles.Name = "buttonSelectAllProfiles";
            this.buttonSelectAllProfiles.Size = new System.Drawing.Size(70, 23);
            this.buttonSelectAllProfiles.TabIndex = 0;
            this.buttonSelectAllProfiles.Text = "Select all";
            this.buttonSelectAllProfiles.UseVisualStyleBackColor = true;
            this.buttonSelectAllProfiles.Click += new System.EventHandler(this.buttonSelectAllProfiles_Click);
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 242);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(661, 3);
            this.splitter1.TabIndex = 2;
            this.splitter1.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.splitter2);
            this.panel2.Controls.Add(this.panelFilterChain);
            this.panel2.Controls.Add(this.panelFilter);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(661, 242);
            this.panel2.TabIndex = 0;
            // 
            // splitter2
            // 
            this.splitter2.Location = new System.Drawing.Point(275, 0);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(3, 242);
            this.splitter2.TabIndex = 2;
            this.splitter2.TabStop = false;
            // 
            // panelFilterChain
            // 
            this.panelFilterChain.Controls.Add(this.panelFilterChainList);
            this.panelFilterChain.Controls.Add(this.panelFilterChainActions);
            this.panelFilterChain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFilterChain.Location = new System.Drawing.Point(275, 0);
            this.panelFilterChain.Name = "panelFilterChain";
            this.panelFilterChain.Size = new System.Drawing.Size(386, 242);
            this.panelFilterChain.TabIndex = 1;
            // 
            // panelFilterChainList
            // 
            this.panelFilterChainList.Controls.Add(this.groupBoxActiveFilterChain);
            this.panelFilterChainList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFilterChainList.Location = new System.Drawing.Point(0, 0);
            this.panelFilterChainList.Name = "panelFilterChainList";
            this.panelFilterChainList.Size = new System.Drawing.Size(386, 207);
            this.panelFilterChainList.TabIndex = 0;
            // 
            // groupBoxActiveFilterChain
            // 
            this.groupBoxActiveFilterChain.Controls.Add(this.listBoxFilterChain);
            this.groupBoxActiveFilterChain.Controls.Add(this.panelFilterChainButtons);
            this.groupBoxActiveFilterChain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxActiveFilterChain.Location = new System.Drawing.Point(0, 0);
            this.groupBoxActiveFilterChain.Name = "groupBoxActiveFilterChain";
            this.groupBoxActiveFilterChain.Size = new System.Drawing.Size(386, 207);
            this.groupBoxActiveFilterChain.TabIndex = 2;
            this.groupBoxActiveFilterChain.TabStop = false;
            this.groupBoxActiveFilterChain.Text = " Active filter chain: ";
            // 
            // listBoxFilterChain
            // 
            this.listBoxFilterChain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxFilterChain.FormattingEnabled = true;
            this.listBoxFilterChain.Location = new System.Drawing.Point(3, 16);
            this.listBoxFilterChain.Name = "listBoxFilterChain";
            this.listBoxFilterChain.ScrollAlwaysVisible = true;
            this.listBoxFilterChain.Size = new System.Drawing.Size(340, 188);
            this.listBoxFilterChain.TabIndex = 0;
            this.listBoxFilterChain.SelectedIndexChanged += new System.EventHandler(this.listBoxFilterChain_SelectedIndexChanged);
            // 
            // panelFilterChainButtons
            // 
            this.panelFilterChainButtons.Controls.Add(this.buttonEditFilter);
            this.panelFilterChainButtons.Controls.Add(this.buttonDeleteFilter);
            this.panelFilterChainButtons.Controls.Add(this.buttonMoveFilterDown);
            this.panelFilterChainButtons.Controls.Add(this.buttonMoveFilterUp);
            this.panelFilterChainButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelFilterChainButtons.Location = new System.Drawing.Point(343, 16);
            this.panelFilterChainButtons.Name = "panelFilterChainButtons";
            this.panelFilterChainButtons.Size = new System.Drawing.Size(40, 188);
            this.panelFilterChainButtons.TabIndex = 1;
            // 
            // buttonEditFilter
            // 
            this.buttonEditFilter.Location = new System.Drawing.Point(6, 61);
            this.buttonEditFilter.Name = "buttonEditFilter";
            this.buttonEditFilter.Size = new System.Drawing.Size(30, 23);
            this.buttonEditFilter.TabIndex = 3;
            this.buttonEditFilter.Text = "...";
            this.buttonEditFilter.UseVisualStyleBackColor = true;
            this.buttonEditFilter.Visible = false;
            this.buttonEditFilter.Click += new System.EventHandler(this.buttonEditFilter_Click);
            // 
            // buttonDeleteFilter
            // 
            this.buttonDeleteFilter.Location = new System.Drawing.Point(6, 162);
            this.buttonDeleteFilter.Name = "buttonDeleteFilter";
            this.buttonDeleteFilter.Size = new System.Drawing.Size(30, 23);
            this.buttonDeleteFilter.TabIndex = 4;
            this.buttonDeleteFilter.Text = "Delete";
            this.buttonDeleteFilter.UseVisualStyleBackColor = true;
            this.buttonDeleteFilter.Click += new System.EventHandler(this.buttonDeleteFilter_Click);
            // 
            // buttonMoveFilterDown
            // 
            this.buttonMoveFilterDown.Location = new System.Drawing.Point(6, 32);
            this.buttonMoveFilterDown.Name = "buttonMoveFilterDown";
            this.buttonMoveFilterDown.Size = new System.Drawing.Size(30, 23);
            this.buttonMoveFilterDown.TabIndex = 2;
            this.buttonMoveFilterDown.Text = "Down";
            this.buttonMoveFilterDown.UseVisualStyleBackColor = true;
            this.buttonMoveFilterDown.Click += new System.EventHandler(this.buttonMoveFilterDown_Click);
            // 
            // buttonMoveFilterUp
            // 
            this.buttonMoveFilterUp.Location = new System.Drawing.Point(5, 3);
            this.buttonMoveFilterUp.Name = "buttonMoveFilterUp";
            this.buttonMoveFilterUp.Size = new System.Drawing.Size(31, 23);
            this.buttonMoveFilterUp.TabIndex = 1;
            this.buttonMoveFilterUp.Text = "Up";
            this.buttonMoveFilterUp.UseVisualStyleBackColor = true;
            this.buttonMoveFilterUp.Click += new System.EventHandler(this.buttonMoveFilterUp_Click);
            // 
            // panelFilterChainActions
            // 
            this.panelFilterChainActions.Controls.Add(this.buttonApplyFilterChain);
            this.panelFilterChainActions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFilterChainActions.Location = new System.Drawing.Point(0, 207);
            this.panelFilterChainActions.Name = "panelFilterChainActions";
            this.panelFilterChainActions.Size = new System.Drawing.Size(386, 35);
            this.panelFilterChainActions.TabIndex = 1;
            // 
            // buttonApplyFilterChain
            // 
            this.buttonApplyFilterChain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApplyFilterChain.Location = new System.Drawing.Point(278, 6);
            this.buttonApplyFilterChain.Name = "buttonApplyFilterChain";
            this.buttonApplyFilterChain.Size = new System.Drawing.Size(105, 25);
            this.buttonApplyFilterChain.TabIndex = 0;
            this.buttonApplyFilterChain.Text = "Apply filter chain";
            this.buttonApplyFilterChain.UseVisualStyleBackColor = true;
            this.buttonApplyFilterChain.Click += new System.EventHandler(this.buttonApplyFilterChain_Click);
            // 
            // panelFilter
            // 
            this.panelFilter.Controls.Add(this.panelFilterSettings);
            this.panelFilter.Controls.Add(this.panelFilterActionButtons);
            this.panelFilter.Controls.Add(this.panelFilterSelection);
            this.panelFilter.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelFilter.Location = new System.Drawing.Point(0, 0);
            this.panelFilter.Name = "panelFilter";
            this.panelFilter.Size = new System.Drawing.Size(275, 242);
            this.panelFilter.TabIndex = 0;
            // 
            // panelFilterSettings
            // 
            this.panelFilterSettings.Controls.Add(this.groupBoxFilterSettings);
            this.panelFilterSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFilterSettings.Location = new System.Drawing.Point(0, 49);
            this.panelFilterSettings.Name = "panelFilterSettings";
            this.panelFilterSettings.Size = new System.Drawing.Size(275, 158);
            this.panelFilterSettings.TabIndex = 1;
            // 
            // groupBoxFilterSettings
            // 
            this.groupBoxFilterSettings.Controls.Add(this.panelFilterSettingsDynamic);
            this.groupBoxFilterSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxFilterSettings.Location = new System.Drawing.Point(0, 0);
            this.groupBoxFilterSettings.Name = "groupBoxFilterSettings";
            this.groupBoxFilterSettings.Size = new System.Drawing.Size(275, 158);
            this.groupBoxFilterSettings.TabIndex = 1;
            this.groupBoxFilterSettings.TabStop = false;
            this.groupBoxFilterSettings.Text = " Filter settings ";
            // 
            // panelFilterSettingsDynamic
            // 
            this.panelFilterSettingsDynamic.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFilterSettingsDynamic.Location = new System.Drawing.Point(3, 16);
            this.panelFilterSettingsDynamic.Name = "panelFilterSettingsDynamic";
            this.panelFilterSettingsDynamic.Size = new System.Drawing.Size(269, 139);
            this.panelFilterSettingsDynamic.TabIndex = 0;
            // 
            // panelFilterActionButtons
            // 
            this.panelFilterActionButtons.Controls.Add(this.buttonAddFilterToChain);
            this.panelFilterActionButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFilterActionButtons.Location = new System.Drawing.Point(0, 207);
            this.panelFilterActionButtons.Name = "panelFilterActionButtons";
            this.panelFilterActionButtons.Size = new System.Drawing.Size(275, 35);
            this.panelFilterActionButtons.TabIndex = 2;
            // 
            // buttonAddFilterToChain
            // 
            this.buttonAddFilterToChain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddFilterToChain.Location = new System.Drawing.Point(167, 6);
            this.buttonAddFilterToChain.Name = "buttonAddFilterToChain";
            this.buttonAddFilterToChain.Size = new System.Drawing.Size(105, 25);
            this.buttonAddFilterToChain.TabIndex = 2;
            this.buttonAddFilterToChain.Text = "Add filter";
            this.buttonAddFilterToChain.UseVisualStyleBackColor = true;
            this.buttonAddFilterToChain.Click += new System.EventHandler(this.buttonAddFilterToChain_Click);
            // 
            // panelFilterSelection
            // 
            this.panelFilterSelection.Controls.Add(this.groupBoxFilterSelection);
            this.panelFilterSelection.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFilterSelection.Location = new System.Drawing.Point(0, 0);
            this.panelFilterSelection.Name = "panelFilterSelection";
            this.panelFilterSelection.Size = new System.Drawing.Size(275, 49);
            this.panelFilterSelection.TabIndex = 0;
            // 
            // groupBoxFilterSelection
            // 
            this.groupBoxFilterSelection.Controls.Add(this.comboBoxFiltersAvailableForSelection);
            this.groupBoxFilterSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxFilterSelection.Location = new System.Drawing.Point(0, 0);
            this.groupBoxFilterSelection.Name = "groupBoxFilterSelection";
            this.groupBoxFilterSelection.Size = new System.Drawing.Size(275, 49);
            this.groupBoxFilterSelection.TabIndex = 2;
            this.groupBoxFilterSelection.TabStop = false;
            this.groupBoxFilterSelection.Text = " Select filter to add: ";
            // 
            // comboBoxFiltersAvailableForSelection
            // 
            this.comboBoxFiltersAvailableForSelection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxFiltersAvailableForSelection.FormattingEnabled = true;
            this.comboBoxFiltersAvailableForSelection.Location = new System.Drawing.Point(6, 17);
            this.comboBoxFiltersAvailableForSelection.Name = "comboBoxFiltersAvailableForSelection";
            this.comboBoxFiltersAvailableForSelection.Size = new System.Drawing.Size(263, 21);
            this.comboBoxFiltersAvailableForSelection.TabIndex = 0;
            this.comboBoxFiltersAvailableForSelection.SelectedIndexChanged += new System.EventHandler(this.comboBoxFiltersAvailableForSelection_SelectedIndexChanged);
            // 
            // panelFormButtons
            // 
            this.panelFormButtons.Controls.Add(this.buttonApplyProfileSelections);
            this.panelFormButtons.Controls.Add(this.buttonCancel);
            this.panelFormButtons.Controls.Add(this.buttonOK);
            this.panelFormButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFormButtons.Location = new System.Drawing.Point(0, 390);
            this.panelFormButtons.Name = "panelFormButtons";
            this.panelFormButtons.Size = new System.Drawing.Size(661, 31);
            this.panelFormButtons.TabIndex = 1;
            // 
            // buttonApplyProfileSelections
            // 
            this.buttonApplyProfileSelections.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApplyProfileSelections.Location = new System.Drawing.Point(553, 3);
            this.buttonApplyProfileSelections.Name = "buttonApplyProfileSelections";
            this.buttonApplyProfileSelections.Size = new System.Drawing.Size(105, 23);
            this.buttonApplyProfileSelections.TabIndex = 2;
            this.buttonApplyProfileSelections.Text = "&Apply selections";
            this.buttonApplyProfileSelections.UseVisualStyleBackColor = true;
            this.buttonApplyProfileSelections.Click += new System.EventHandler(this.buttonApplyProfileSelections_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCancel.Location = new System.Drawing.Point(84, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOK.Location = new System.Drawing.Point(3, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // SVProfileSelectorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(661, 421);
            this.Controls.Add(this.panelControls);
            this.Controls.Add(this.panelFormButtons);
            this.MinimumSize = new System.Drawing.Size(400, 400);
            this.Name = "SVProfileSelectorForm";
            this.Text = "Sound velocity profile selector";
            this.panelControls.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.groupBoxFilteredProfileList.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panelFilterChain.ResumeLayout(false);
            this.panelFilterChainList.ResumeLayout(false);
            this.groupBoxActiveFilterChain.ResumeLayout(false);
            this.panelFilterChainButtons.ResumeLayout(false);
            this.panelFilterChainActions.ResumeLayout(false);
            this.panelFilter.ResumeLayout(false);
            this.panelFilterSettings.ResumeLayout(false);
            this.groupBoxFilterSettings.ResumeLayout(false);
            this.panelFilterActionButtons.ResumeLayout(false);
            this.panelFilterSelection.ResumeLayout(false);
            this.groupBoxFilterSelection.ResumeLayout(false);
            this.panelFormButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelControls;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panelFormButtons;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panelFilter;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.Panel panelFilterChain;
        private System.Windows.Forms.Panel panelFilterSettings;
        private System.Windows.Forms.Panel panelFilterActionButtons;
        private System.Windows.Forms.Panel panelFilterSelection;
        private System.Windows.Forms.Panel panelFilterChainList;
        private System.Windows.Forms.Panel panelFilterChainButtons;
        private System.Windows.Forms.Panel panelFilterChainActions;
        private System.Windows.Forms.ListBox listBoxFilterChain;
        private System.Windows.Forms.Button buttonApplyFilterChain;
        private System.Windows.Forms.Button buttonAddFilterToChain;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.CheckedListBox checkedListBoxFilteredProfiles;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonApplyProfileSelections;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBoxFilterSelection;
        private System.Windows.Forms.ComboBox comboBoxFiltersAvailableForSelection;
        private System.Windows.Forms.GroupBox groupBoxFilterSettings;
        private System.Windows.Forms.Panel panelFilterSettingsDynamic;
        private System.Windows.Forms.GroupBox groupBoxActiveFilterChain;
        private System.Windows.Forms.GroupBox groupBoxFilteredProfileList;
        private System.Windows.Forms.Button buttonMoveFilterUp;
        private System.Windows.Forms.Button buttonMoveFilterDown;
        private System.Windows.Forms.Button buttonEditFilter;
        private System.Windows.Forms.Button buttonDeleteFilter;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button buttonDeselectAllProfiles;
        private System.Windows.Forms.Button buttonSelectAllProfiles;
    }
}
