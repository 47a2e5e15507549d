namespace NaviModel.Event
{
    partial class EventTableWindow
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventTableWindow));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.bRelocateToCameraTarget = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToPipe = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToStatic = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToDynamic = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToVideo = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToDTM = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToTrack = new System.Windows.Forms.ToolStripButton();
            this.bRelocateTooTrackBasedOnStaticProperty = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.bLinkEvents = new System.Windows.Forms.ToolStripButton();
            this.bAddDynamicProperties = new System.Windows.Forms.ToolStripButton();
            this.bRemoveDynamicProperties = new System.Windows.Forms.ToolStripButton();
            this.bAddStaticProperties = new System.Windows.Forms.ToolStripButton();
            this.bRemoveStaticProperties = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.bPopupProperties = new System.Windows.Forms.ToolStripButton();
            this.bExportImages = new System.Windows.Forms.ToolStripButton();
            this.bExportVideos = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.bQCButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.EventCountLable = new System.Windows.Forms.ToolStripLabel();
            this.EventCollectionLabel = new System.Windows.Forms.ToolStripLabel();
            this.bFilter = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonExport = new System.Windows.Forms.ToolStripButton();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.tabControl1);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(656, 207);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(656, 232);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(656, 207);
            this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.tabControl1.TabIndex = 3;
            this.tabControl1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tabControl_MouseClick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(18, 18);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bRelocateToCameraTarget,
            this.bRelocateToPipe,
            this.bRelocateToStatic,
            this.bRelocateToDynamic,
            this.bRelocateToVideo,
            this.bRelocateToDTM,
            this.bRelocateToTrack,
            this.bRelocateTooTrackBasedOnStaticProperty,
            this.toolStripSeparator2,
            this.bLinkEvents,
            this.bAddDynamicProperties,
            this.bRemoveDynamicProperties,
            this.bAddStaticProperties,
            this.bRemoveStaticProperties,
            this.toolStripSeparator3,
            this.bPopupProperties,
            this.bExportImages,
            this.bExportVideos,
            this.toolStripButtonExport,
            this.toolStripSeparator4,
            this.bQCButton,
            this.toolStripSeparator1,
            this.EventCountLable,
            this.EventCollectionLabel,
            this.bFilter});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(504, 25);
            this.toolStrip1.TabIndex = 5;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // bRelocateToCameraTarget
            // 
            this.bRelocateToCameraTarget.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToCameraTarget.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToCameraTarget.Name = "bRelocateToCameraTarget";
            this.bRelocateToCameraTarget.Size = new System.Drawing.Size(23, 22);
            this.bRelocateToCameraTarget.Text = "Move To CameraTarget";
            this.bRelocateToCameraTarget.Click += new System.EventHandler(this.toolStripButtonRelocateToCameraTarget_Click);
            // 
            // bRelocateToPipe
            // 
            this.bRelocateToPipe.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToPipe.Image = ((System.Drawing.Image)(resources.GetObject("bRelocateToPipe.Image")));
            this.bRelocateToPipe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToPipe.Name = "bRelocateToPipe";
            this.bRelocateToPipe.Size = new System.Drawing.Size(23, 22);
            this.bRelocateToPipe.Text = "Move To Pipe";
            this.bRelocateToPipe.Click += new System.EventHandler(this.toolStripButtonRelocateToPipe_Click);
            // 
            // bRelocateToStatic
            // 
            this.bRelocateToStatic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToStatic.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToStatic.Name = "bRelocateToStatic";
            this.bRelocateToStatic.Size = new System.Drawing.Size(23, 22);
            this.bRelocateToStatic.Text = "Move To Static Property";
            this.bRelocateToStatic.Click += new System.EventHandler(this.recalcStatic_Click);
            // 
            // bRelocateToDynamic
            // 
            this.bRelocateToDynamic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToDynamic.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToDynamic.Name = "bRelocateToDynamic";
            this.bRelocateToDynamic.Size = new System.Drawing.Size(23, 22);
            this.bRelocateToDynamic.Text = "Move To Dynamic Property";
            this.bRelocateToDynamic.Click += new System.EventHandler(this.recalcDynamic_Click);
            // 
            // bRelocateToVideo
            // 
            this.bRelocateToVideo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToVideo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToVideo.Name = "bRelocateToVideo";
            this.bRelocateToVideo.Size = new System.Drawing.Size(23, 22);
            this.bRelocateToVideo.Text = "Move To Video Cursor(KP)";
            this.bRelocateToVideo.Click += new System.EventHandler(this.MoveToVideo_Click);
            // 
            // bRelocateToDTM
            // 
            this.bRelocateToDTM.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToDTM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToDTM.Name = "bRelocateToDTM";
            this.bRelocateToDTM.Size = new System.Drawing.Size(23, 22);
            this.bRelocateToDTM.Text = "Move To DTM";
            this.bRelocateToDTM.Click += new System.EventHandler(this.DrapeToDTM_Click);
            // 
            // bRelocateToTrack
            // 
            this.bRelocateToTrack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToTrack.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToTrack.Name = "bRelocateToTrack";
            this.bRelocateToTrack.Size = new System.Drawing.Size(23, 22);
            this.bRelocateToTrack.Text = "Move To Track";
            this.bRelocateToTrack.Click += new System.EventHandler(this.toolStripButtonRelocateToTrack_Click);
            // 
            // bRelocateTooTrackBasedOnStaticProperty
            // 
            this.bRelocateTooTrackBasedOnStaticProperty.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateTooTrackBasedOnStaticProperty.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateTooTrackBasedOnStaticProperty.Name = "bRelocateTooTrackBasedOnStaticProperty";
            this.bRelocateTooTrackBasedOnStaticProperty.Size = new System.Drawing.Size(23, 22);
            this.bRelocateTooTrackBasedOnStaticProperty.Text = "Move To Track Based On Static Property";
            this.bRelocateTooTrackBasedOnStaticProperty.Click += new System.EventHandler(this.toolStripButtonRelocateToTrackBasedOnStatic_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // bLinkEvents
            // 
            this.bLinkEvents.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bLinkEvents.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bLinkEvents.Name = "bLinkEvents";
            this.bLinkEvents.Size = new System.Drawing.Size(23, 22);
            this.bLinkEvents.Text = "Refresh Link Events";
            this.bLinkEvents.Click += new System.EventHandler(this.LinkEvents_Click);
            // 
            // bAddDynamicProperties
            // 
            this.bAddDynamicProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bAddDynamicProperties.Image = ((System.Drawing.Image)(resources.GetObject("bAddDynamicProperties.Image")));
            this.bAddDynamicProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bAddDynamicProperties.Name = "bAddDynamicProperties";
            this.bAddDynamicProperties.Size = new System.Drawing.Size(23, 22);
            this.bAddDynamicProperties.Text = "Add Dynamic Properties";
            this.bAddDynamicProperties.ToolTipText = "Add Dynamic Properties";
            this.bAddDynamicProperties.Click += new System.EventHandler(this.toolStripButtonAddDynamicProperties_Click);
            // 
            // bRemoveDynamicProperties
            // 
            this.bRemoveDynamicProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRemoveDynamicProperties.Image = ((System.Drawing.Image)(resources.GetObject("bRemoveDynamicProperties.Image")));
            this.bRemoveDynamicProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRemoveDynamicProperties.Name = "bRemoveDynamicProperties";
            this.bRemoveDynamicProperties.Size = new System.Drawing.Size(23, 22);
            this.bRemoveDynamicProperties.Text = "Remove Dynamic Properties";
            this.bRemoveDynamicProperties.ToolTipText = "Remove Dynamic Properties";
            this.bRemoveDynamicProperties.Click += new System.EventHandler(this.toolStripButtonRemoveDynamicProperties_Click);
            // 
            // bAddStaticProperties
            // 
            this.bAddStaticProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bAddStaticProperties.Image = ((System.Drawing.Image)(resources.GetObject("bAddStaticProperties.Image")));
            this.bAddStaticProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bAddStaticProperties.Name = "bAddStaticProperties";
            this.bAddStaticProperties.Size = new System.Drawing.Size(23, 22);
            this.bAddStaticProperties.Text = "Add Static Properties";
            this.bAddStaticProperties.Click += new System.EventHandler(this.toolStripButtonAddStaticProperties_Click);
            // 
            // bRemoveStaticProperties
            // 
            this.bRemoveStaticProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRemoveStaticProperties.Image = ((System.Drawing.Image)(resources.GetObject("bRemoveStaticProperties.Image")));
            this.bRemoveStaticProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRemoveStaticProperties.Name = "bRemoveStaticProperties";
            this.bRemoveStaticProperties.Size = new System.Drawing.Size(23, 22);
            this.bRemoveStaticProperties.Text = "Remove Static Properties";
            this.bRemoveStaticProperties.Click += new System.EventHandler(this.toolStripButtonRemoveStaticProperties_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // bPopupProperties
            // 
            this.bPopupProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bPopupProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bPopupProperties.Name = "bPopupProperties";
            this.bPopupProperties.Size = new System.Drawing.Size(23, 22);
            this.bPopupProperties.Text = "Popup Properties";
            this.bPopupProperties.Click += new System.EventHandler(this.toolStripPopupProperties_Click);
            // 
            // bExportImages
            // 
            this.bExportImages.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bExportImages.Image = ((System.Drawing.Image)(resources.GetObject("bExportImages.Image")));
            this.bExportImages.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bExportImages.Name = "bExportImages";
            this.bExportImages.Size = new System.Drawing.Size(23, 22);
            this.bExportImages.Text = "Export Selected Images";
            this.bExportImages.ToolTipText = "Export Selected Images";
            this.bExportImages.Click += new System.EventHandler(this.ExportImages);
            // 
            // bExportVideos
            // 
            this.bExportVideos.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bExportVideos.Image = ((System.Drawing.Image)(resources.GetObject("bExportVideos.Image")));
            this.bExportVideos.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bExportVideos.Name = "bExportVideos";
            this.bExportVideos.Size = new System.Drawing.Size(23, 22);
            this.bExportVideos.Text = "Export Selected Videos";
            this.bExportVideos.Click += new System.EventHandler(this.ExportVideos);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // bQCButton
            // 
            this.bQCButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bQCButton.Image = ((System.Drawing.Image)(resources.GetObject("bQCButton.Image")));
            this.bQCButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bQCButton.Name = "bQCButton";
            this.bQCButton.Size = new System.Drawing.Size(23, 22);
            this.bQCButton.Text = "toolStripButton1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // EventCountLable
            // 
            this.EventCountLable.Name = "EventCountLable";
            this.EventCountLable.Size = new System.Drawing.Size(0, 22);
            // 
            // EventCollectionLabel
            // 
            this.EventCollectionLabel.Name = "EventCollectionLabel";
            this.EventCollectionLabel.Size = new System.Drawing.Size(0, 22);
            this.EventCollectionLabel.Click += new System.EventHandler(this.EventCollectionLabel_Click);
            // 
            // bFilter
            // 
            this.bFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bFilter.Image = ((System.Drawing.Image)(resources.GetObject("bFilter.Image")));
            this.bFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bFilter.Name = "bFilter";
            this.bFilter.Size = new System.Drawing.Size(23, 22);
            this.bFilter.Text = "Filter";
            this.bFilter.Click += new System.EventHandler(this.bFilter_Click);
            // 
            // toolStripButtonExport
            // 
            this.toolStripButtonExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonExport.Name = "toolStripButtonExport";
            this.toolStripButtonExport.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonExport.Text = "Export";
            this.toolStripButtonExport.Click += new System.EventHandler(this.toolStripButtonExport_Click);
            // 
            // EventTableWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(656, 232);
            this.Controls.Add(this.toolStripContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "EventTableWindow";
            this.TabText = "Event Window";
            this.Text = "Event Window";
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.ToolStripButton bRelocateToCameraTarget;
        private System.Windows.Forms.ToolStripButton bRelocateToPipe;
        private System.Windows.Forms.ToolStripButton bRelocateToStatic;
        private System.Windows.Forms.ToolStripButton bRelocateToDynamic;
        private System.Windows.Forms.ToolStripButton bRelocateToVideo;
        private System.Windows.Forms.ToolStripButton bRelocateToDTM;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton bLinkEvents;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton bPopupProperties;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton bRelocateToTrack;
        private System.Windows.Forms.ToolStripButton bRelocateTooTrackBasedOnStaticProperty;
        private System.Windows.Forms.ToolStripButton bExportImages;
        private System.Windows.Forms.ToolStripButton bExportVideos;
        private System.Windows.Forms.ToolStripButton bAddDynamicProperties;
        private System.Windows.Forms.ToolStripButton bRemoveDynamicProperties;
        private System.Windows.Forms.ToolStripButton bAddStaticProperties;
        private System.Windows.Forms.ToolStripButton bRemoveStaticProperties;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton bQCButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel EventCountLable;
        private System.Windows.Forms.ToolStripLabel EventCollectionLabel;
        private System.Windows.Forms.ToolStripButton bFilter;
        private System.Windows.Forms.ToolStripButton toolStripButtonExport;
    }
}
