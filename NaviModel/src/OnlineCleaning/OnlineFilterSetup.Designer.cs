namespace NaviModel.OnlineCleaning
{
    partial class OnlineFilterSetup
    {
        #region Privates

        private const string _fileExtension = ".filtersconf";
        private const string _filter = "Online Filters Configuration (*.filtersconf)|*.filtersconf";
        NaviModel.NaviScan.Instruments.PointCloudInstrument pntCldInstrmnt;

        #endregion Privates

        #region components

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion components

        #region sciadEditors
        private global::SelroNor.ListEditorWithProperties listEditorScan;

        private global::SelroNor.ListEditorWithProperties listEditorArea;

        private global::SelroNor.ListEditorWithProperties listEditorOutputs;

        #endregion sciadEditors
        #region Design

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutScan = new System.Windows.Forms.TableLayoutPanel();
            this.labelScan = new System.Windows.Forms.Label();
            this.listEditorScan = new SelroNor.ListEditorWithProperties();
            this.tableLayoutArea = new System.Windows.Forms.TableLayoutPanel();
            this.labelArea = new System.Windows.Forms.Label();
            this.listEditorArea = new SelroNor.ListEditorWithProperties();
            this.tableLayoutOutputs = new System.Windows.Forms.TableLayoutPanel();
            this.labelOutputs = new System.Windows.Forms.Label();
            this.listEditorOutputs = new SelroNor.ListEditorWithProperties();
            this.panelBtns = new System.Windows.Forms.Panel();
            this.importButton = new System.Windows.Forms.Button();
            this.exportButton = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.okBtn = new System.Windows.Forms.Button();
            this.toolTipImport = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutScan.SuspendLayout();
            this.tableLayoutArea.SuspendLayout();
            this.tableLayoutOutputs.SuspendLayout();
            this.panelBtns.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutScan, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutArea, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutOutputs, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.panelBtns, 0, 3);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 4;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(534, 561);
            this.tableLayoutPanelMain.TabIndex = 1;
            // 
            // tableLayoutScan
            // 
            this.tableLayoutScan.ColumnCount = 1;
            this.tableLayoutScan.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutScan.Controls.Add(this.labelScan, 0, 0);
            this.tableLayoutScan.Controls.Add(this.listEditorScan, 0, 1);
            this.tableLayoutScan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutScan.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutScan.Name = "tableLayoutScan";
            this.tableLayoutScan.RowCount = 2;
            this.tableLayoutScan.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutScan.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutScan.Size = new System.Drawing.Size(528, 169);
            this.tableLayoutScan.TabIndex = 2;
            // 
            // labelScan
            // 
            this.labelScan.AutoSize = true;
            this.labelScan.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelScan.Location = new System.Drawing.Point(3, 0);
            this.labelScan.Name = "labelScan";
            this.labelScan.Size = new System.Drawing.Size(104, 15);
            this.labelScan.TabIndex = 1;
            this.labelScan.Text = "Scan based filters";
            // 
            // listEditorScan
            // 
            this.listEditorScan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listEditorScan.Location = new System.Drawing.Point(3, 23);
            this.listEditorScan.Name = "listEditorScan";
            this.listEditorScan.Size = new System.Drawing.Size(522, 143);
            this.listEditorScan.TabIndex = 2;
            // 
            // tableLayoutArea
            // 
            this.tableLayoutArea.ColumnCount = 1;
            this.tableLayoutArea.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutArea.Controls.Add(this.labelArea, 0, 0);
            this.tableLayoutArea.Controls.Add(this.listEditorArea, 0, 1);
            this.tableLayoutArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutArea.Location = new System.Drawing.Point(3, 178);
            this.tableLayoutArea.Name = "tableLayoutArea";
            this.tableLayoutArea.RowCount = 2;
            this.tableLayoutArea.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutArea.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutArea.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutArea.Size = new System.Drawing.Size(528, 169);
            this.tableLayoutArea.TabIndex = 3;
            // 
            // labelArea
            // 
            this.labelArea.AutoSize = true;
            this.labelArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelArea.Location = new System.Drawing.Point(3, 0);
            this.labelArea.Name = "labelArea";
            this.labelArea.Size = new System.Drawing.Size(75, 15);
            this.labelArea.TabIndex = 2;
            this.labelArea.Text = "EC-3D filters";
            // 
            // listEditorArea
            // 
            this.listEditorArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listEditorArea.Location = new System.Drawing.Point(3, 23);
            this.listEditorArea.Name = "listEditorArea";
            this.listEditorArea.Size = new System.Drawing.Size(522, 143);
            this.listEditorArea.TabIndex = 3;
            // 
            // tableLayoutOutputs
            // 
            this.tableLayoutOutputs.ColumnCount = 1;
            this.tableLayoutOutputs.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutOutputs.Controls.Add(this.labelOutputs, 0, 0);
            this.tableLayoutOutputs.Controls.Add(this.listEditorOutputs, 0, 1);
            this.tableLayoutOutputs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutOutputs.Location = new System.Drawing.Point(3, 353);
            this.tableLayoutOutputs.Name = "tableLayoutOutputs";
            this.tableLayoutOutputs.RowCount = 2;
            this.tableLayoutOutputs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutOutputs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutOutputs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutOutputs.Size = new System.Drawing.Size(528, 169);
            this.tableLayoutOutputs.TabIndex = 6;
            // 
            // labelOutputs
            // 
            this.labelOutputs.AutoSize = true;
            this.labelOutputs.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelOutputs.Location = new System.Drawing.Point(3, 0);
            this.labelOutputs.Name = "labelOutputs";
            this.labelOutputs.Size = new System.Drawing.Size(49, 15);
            this.labelOutputs.TabIndex = 2;
            this.labelOutputs.Text = "Outputs";
            // 
            // listEditorOutputs
            // 
            this.listEditorOutputs.CanOrderItems = false;
            this.listEditorOutputs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listEditorOutputs.Location = new System.Drawing.Point(3, 23);
            this.listEditorOutputs.Name = "listEditorOutputs";
            this.listEditorOutputs.Size = new System.Drawing.Size(522, 143);
            this.listEditorOutputs.TabIndex = 3;
            // 
            // panelBtns
            // 
            this.tableLayoutPanelMain.SetColumnSpan(this.panelBtns, 2);
            this.panelBtns.Controls.Add(this.importButton);
            this.panelBtns.Controls.Add(this.exportButton);
            this.panelBtns.Controls.Add(this.cancelBtn);
            this.panelBtns.Controls.Add(this.okBtn);
            this.panelBtns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBtns.Location = new System.Drawing.Point(3, 528);
            this.panelBtns.Name = "panelBtns";
            this.panelBtns.Size = new System.Drawing.Size(528, 30);
            this.panelBtns.TabIndex = 5;
            // 
            // importButton
            // 
            this.importButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.importButton.Location = new System.Drawing.Point(6, 4);
            this.importButton.Name = "importButton";
            this.importButton.Size = new System.Drawing.Size(75, 23);
            this.importButton.TabIndex = 3;
            this.importButton.Text = "Import";
            this.importButton.UseVisualStyleBackColor = true;
            this.importButton.Click += new System.EventHandler(this.importButton_Click);
            // 
            // exportButton
            // 
            this.exportButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.exportButton.Location = new System.Drawing.Point(87, 4);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new System.Drawing.Size(75, 23);
            this.exportButton.TabIndex = 2;
            this.exportButton.Text = "Export";
            this.exportButton.UseVisualStyleBackColor = true;
            this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelBtn.Location = new System.Drawing.Point(450, 4);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelBtn.TabIndex = 1;
            this.cancelBtn.Text = "Cancel";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // okBtn
            // 
            this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okBtn.Location = new System.Drawing.Point(369, 4);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 0;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // OnlineFilterSetup
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(534, 561);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Name = "OnlineFilterSetup";
            this.ShowIcon = false;
            this.Text = "Online DTM Filters";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnlineFilterSetup_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnlineFilterSetup_DragEnter);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutScan.ResumeLayout(false);
            this.tableLayoutScan.PerformLayout();
            this.tableLayoutArea.ResumeLayout(false);
            this.tableLayoutArea.PerformLayout();
            this.tableLayoutOutputs.ResumeLayout(false);
            this.tableLayoutOutputs.PerformLayout();
            this.panelBtns.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.TableLayoutPanel tableLayoutScan;
        private System.Windows.Forms.Label labelScan;
        private System.Windows.Forms.TableLayoutPanel tableLayoutArea;
        private System.Windows.Forms.Label labelArea;
        private System.Windows.Forms.Panel panelBtns;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Button importButton;
        private System.Windows.Forms.Button exportButton;
        private System.Windows.Forms.ToolTip toolTipImport;
        private System.Windows.Forms.TableLayoutPanel tableLayoutOutputs;
        private System.Windows.Forms.Label labelOutputs;

        #endregion Design
    }
}
