namespace NaviModel.SVProfiles
{
    partial class SVBlockSelectControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.svpsInUseGroupBox = new System.Windows.Forms.GroupBox();
            this.svProfilesListBox = new System.Windows.Forms.ListBox();
            this.blockColorPanel = new System.Windows.Forms.Panel();
            this.blockNameLabel = new System.Windows.Forms.Label();
            this.keepFixedCheckBox = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.svpsInUseGroupBox.SuspendLayout();
            this.blockColorPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.blockColorPanel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(83, 160);
            this.panel1.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.svpsInUseGroupBox);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 46);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(83, 114);
            this.panel3.TabIndex = 2;
            // 
            // svpsInUseGroupBox
            // 
            this.svpsInUseGroupBox.Controls.Add(this.svProfilesListBox);
            this.svpsInUseGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.svpsInUseGroupBox.Location = new System.Drawing.Point(0, 0);
            this.svpsInUseGroupBox.Name = "svpsInUseGroupBox";
            this.svpsInUseGroupBox.Size = new System.Drawing.Size(83, 114);
            this.svpsInUseGroupBox.TabIndex = 0;
            this.svpsInUseGroupBox.TabStop = false;
            this.svpsInUseGroupBox.Text = " SV Profiles ";
            // 
            // svProfilesListBox
            // 
            this.svProfilesListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.svProfilesListBox.FormattingEnabled = true;
            this.svProfilesListBox.Location = new System.Drawing.Point(3, 16);
            this.svProfilesListBox.Name = "svProfilesListBox";
            this.svProfilesListBox.Size = new System.Drawing.Size(77, 95);
            this.svProfilesListBox.TabIndex = 0;
            this.svProfilesListBox.SelectedValueChanged += new System.EventHandler(this.svProfilesListBox_SelectedValueChanged);
            this.svProfilesListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.svProfilesListBox_KeyDown);
            this.svProfilesListBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.svProfilesListBox_KeyUp);
            // 
            // blockColorPanel
            // 
            this.blockColorPanel.Controls.Add(this.blockNameLabel);
            this.blockColorPanel.Controls.Add(this.keepFixedCheckBox);
            this.blockColorPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.blockColorPanel.Location = new System.Drawing.Point(0, 0);
            this.blockColorPanel.Name = "blockColorPanel";
            this.blockColorPanel.Size = new System.Drawing.Size(83, 46);
            this.blockColorPanel.TabIndex = 2;
            // 
            // blockNameLabel
            // 
            this.blockNameLabel.AutoSize = true;
            this.blockNameLabel.Location = new System.Drawing.Point(4, 4);
            this.blockNameLabel.Name = "blockNameLabel";
            this.blockNameLabel.Size = new System.Drawing.Size(63, 13);
            this.blockNameLabel.TabIndex = 0;
            this.blockNameLabel.Text = "Block name";
            this.blockNameLabel.DoubleClick += new System.EventHandler(this.blockNameLabel_DoubleClick);
            // 
            // keepFixedCheckBox
            // 
            this.keepFixedCheckBox.AutoSize = true;
            this.keepFixedCheckBox.Location = new System.Drawing.Point(7, 21);
            this.keepFixedCheckBox.Name = "keepFixedCheckBox";
            this.keepFixedCheckBox.Size = new System.Drawing.Size(76, 17);
            this.keepFixedCheckBox.TabIndex = 1;
            this.keepFixedCheckBox.Text = "Keep fixed";
            this.keepFixedCheckBox.UseVisualStyleBackColor = true;
            // 
            // SVBlockSelectControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "SVBlockSelectControl";
            this.Size = new System.Drawing.Size(83, 160);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.svpsInUseGroupBox.ResumeLayout(false);
            this.blockColorPanel.ResumeLayout(false);
            this.blockColorPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label blockNameLabel;
        private System.Windows.Forms.Panel blockColorPanel;
        private System.Windows.Forms.CheckBox keepFixedCheckBox;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.GroupBox svpsInUseGroupBox;
        private System.Windows.Forms.ListBox svProfilesListBox;
    }
}
