namespace NaviModel.EC3D
{
    partial class EC3DForm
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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.loadLinkedBtn = new System.Windows.Forms.Button();
            this.tableLayoutMethods = new System.Windows.Forms.TableLayoutPanel();
            this.datagridViewPanel = new System.Windows.Forms.Panel();
            this.flowLayoutPanelDgvBtns = new System.Windows.Forms.FlowLayoutPanel();
            this.DeleteDgv = new System.Windows.Forms.Button();
            this.newMethodBtn = new System.Windows.Forms.Button();
            this.histogramViewPanel = new System.Windows.Forms.Panel();
            this.userControlHistogramViewSingle = new SelroNor.UserControlHistogramView();
            this.selectedMethodNullLabel = new System.Windows.Forms.Label();
            this.saveLinkedBtn = new System.Windows.Forms.Button();
            this.statisticsPanelAll = new System.Windows.Forms.Panel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.totalLabel = new System.Windows.Forms.Label();
            this.labelPoints = new System.Windows.Forms.Label();
            this.checkBoxAccepted = new System.Windows.Forms.CheckBox();
            this.totalRejectedLabel = new System.Windows.Forms.Label();
            this.checkBoxRejected = new System.Windows.Forms.CheckBox();
            this.totalAcceptedLabel = new System.Windows.Forms.Label();
            this.topBtnPanel = new System.Windows.Forms.Panel();
            this.flowLayoutPanelRight = new System.Windows.Forms.FlowLayoutPanel();
            this.topConfBtn = new System.Windows.Forms.Button();
            this.relativeCheckBox = new System.Windows.Forms.CheckBox();
            this.absoluteCheckBox = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanelLeft = new System.Windows.Forms.FlowLayoutPanel();
            this.previewAllPanel = new System.Windows.Forms.Panel();
            this.pieChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.trackBarPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.trackBarLabelCount = new System.Windows.Forms.Label();
            this.trackBar = new System.Windows.Forms.TrackBar();
            this.trackBarVoting = new System.Windows.Forms.TrackBar();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelResult = new System.Windows.Forms.TableLayoutPanel();
            this.panelCutOutApply = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.okBtn = new System.Windows.Forms.Button();
            this.cutoutBtn = new System.Windows.Forms.Button();
            this.tableLayoutMethods.SuspendLayout();
            this.flowLayoutPanelDgvBtns.SuspendLayout();
            this.histogramViewPanel.SuspendLayout();
            this.statisticsPanelAll.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.topBtnPanel.SuspendLayout();
            this.flowLayoutPanelRight.SuspendLayout();
            this.flowLayoutPanelLeft.SuspendLayout();
            this.previewAllPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pieChart)).BeginInit();
            this.trackBarPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVoting)).BeginInit();
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutPanelResult.SuspendLayout();
            this.panelCutOutApply.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // loadLinkedBtn
            // 
            this.loadLinkedBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.loadLinkedBtn.Location = new System.Drawing.Point(82, 5);
            this.loadLinkedBtn.Margin = new System.Windows.Forms.Padding(5, 5, 1, 1);
            this.loadLinkedBtn.Name = "loadLinkedBtn";
            this.loadLinkedBtn.Size = new System.Drawing.Size(75, 24);
            this.loadLinkedBtn.TabIndex = 4;
            this.loadLinkedBtn.Text = "Load";
            this.loadLinkedBtn.UseVisualStyleBackColor = true;
            this.loadLinkedBtn.Click += new System.EventHandler(this.loadBtn_Click);
            // 
            // tableLayoutMethods
            // 
            this.tableLayoutMethods.AutoSize = true;
            this.tableLayoutMethods.ColumnCount = 1;
            this.tableLayoutMethods.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMethods.Controls.Add(this.datagridViewPanel, 0, 0);
            this.tableLayoutMethods.Controls.Add(this.flowLayoutPanelDgvBtns, 0, 1);
            this.tableLayoutMethods.Controls.Add(this.histogramViewPanel, 0, 2);
            this.tableLayoutMethods.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMethods.Location = new System.Drawing.Point(3, 494);
            this.tableLayoutMethods.Name = "tableLayoutMethods";
            this.tableLayoutMethods.RowCount = 3;
            this.tableLayoutMethods.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutMethods.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutMethods.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutMethods.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutMethods.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutMethods.Size = new System.Drawing.Size(978, 29);
            this.tableLayoutMethods.TabIndex = 1;
            // 
            // datagridViewPanel
            // 
            this.datagridViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.datagridViewPanel.Location = new System.Drawing.Point(3, 3);
            this.datagridViewPanel.Name = "datagridViewPanel";
            this.datagridViewPanel.Size = new System.Drawing.Size(972, 1);
            this.datagridViewPanel.TabIndex = 35;
            // 
            // flowLayoutPanelDgvBtns
            // 
            this.flowLayoutPanelDgvBtns.Controls.Add(this.DeleteDgv);
            this.flowLayoutPanelDgvBtns.Controls.Add(this.newMethodBtn);
            this.flowLayoutPanelDgvBtns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelDgvBtns.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelDgvBtns.Location = new System.Drawing.Point(3, 1);
            this.flowLayoutPanelDgvBtns.Name = "flowLayoutPanelDgvBtns";
            this.flowLayoutPanelDgvBtns.Size = new System.Drawing.Size(972, 29);
            this.flowLayoutPanelDgvBtns.TabIndex = 36;
            // 
            // DeleteDgv
            // 
            this.DeleteDgv.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.DeleteDgv.Location = new System.Drawing.Point(894, 3);
            this.DeleteDgv.Name = "DeleteDgv";
            this.DeleteDgv.Size = new System.Drawing.Size(75, 24);
            this.DeleteDgv.TabIndex = 37;
            this.DeleteDgv.Text = "Delete";
            this.DeleteDgv.UseVisualStyleBackColor = true;
            this.DeleteDgv.Click += new System.EventHandler(this.DeleteDgv_Click);
            // 
            // newMethodBtn
            // 
            this.newMethodBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.newMethodBtn.Location = new System.Drawing.Point(813, 3);
            this.newMethodBtn.Name = "newMethodBtn";
            this.newMethodBtn.Size = new System.Drawing.Size(75, 24);
            this.newMethodBtn.TabIndex = 38;
            this.newMethodBtn.Text = "New";
            this.newMethodBtn.UseVisualStyleBackColor = true;
            this.newMethodBtn.Click += new System.EventHandler(this.newMethodBtn_Click);
            // 
            // histogramViewPanel
            // 
            this.histogramViewPanel.Controls.Add(this.userControlHistogramViewSingle);
            this.histogramViewPanel.Controls.Add(this.selectedMethodNullLabel);
            this.histogramViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.histogramViewPanel.Location = new System.Drawing.Point(3, 36);
            this.histogramViewPanel.Name = "histogramViewPanel";
            this.histogramViewPanel.Size = new System.Drawing.Size(972, 1);
            this.histogramViewPanel.TabIndex = 35;
            // 
            // userControlHistogramViewSingle
            // 
            this.userControlHistogramViewSingle.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.userControlHistogramViewSingle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userControlHistogramViewSingle.HidePointCount = false;
            this.userControlHistogramViewSingle.HistogramT = SelroNor.UserControlHistogramView.HistogramType.Neighbourscores;
            this.userControlHistogramViewSingle.Location = new System.Drawing.Point(0, 0);
            this.userControlHistogramViewSingle.MaxRange = double.MinValue;
            this.userControlHistogramViewSingle.MinRange = double.MaxValue;
            this.userControlHistogramViewSingle.Name = "userControlHistogramViewSingle";
            this.userControlHistogramViewSingle.Size = new System.Drawing.Size(972, 1);
            this.userControlHistogramViewSingle.TabIndex = 0;
            this.userControlHistogramViewSingle.UseManualRange = false;
            this.userControlHistogramViewSingle.useRangeBars = true;
            // 
            // selectedMethodNullLabel
            // 
            this.selectedMethodNullLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.selectedMethodNullLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectedMethodNullLabel.Location = new System.Drawing.Point(0, 0);
            this.selectedMethodNullLabel.Name = "selectedMethodNullLabel";
            this.selectedMethodNullLabel.Size = new System.Drawing.Size(972, 1);
            this.selectedMethodNullLabel.TabIndex = 1;
            this.selectedMethodNullLabel.Text = "Select a method to choose parameters and calculate preview";
            this.selectedMethodNullLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // saveLinkedBtn
            // 
            this.saveLinkedBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.saveLinkedBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.saveLinkedBtn.Location = new System.Drawing.Point(1, 5);
            this.saveLinkedBtn.Margin = new System.Windows.Forms.Padding(1, 5, 1, 1);
            this.saveLinkedBtn.Name = "saveLinkedBtn";
            this.saveLinkedBtn.Size = new System.Drawing.Size(75, 24);
            this.saveLinkedBtn.TabIndex = 3;
            this.saveLinkedBtn.Text = "Save";
            this.saveLinkedBtn.UseVisualStyleBackColor = true;
            this.saveLinkedBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // statisticsPanelAll
            // 
            this.statisticsPanelAll.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.statisticsPanelAll.Controls.Add(this.tableLayoutPanel2);
            this.statisticsPanelAll.Location = new System.Drawing.Point(305, 343);
            this.statisticsPanelAll.Name = "statisticsPanelAll";
            this.statisticsPanelAll.Size = new System.Drawing.Size(368, 54);
            this.statisticsPanelAll.TabIndex = 33;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.Controls.Add(this.totalLabel, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelPoints, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.checkBoxAccepted, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.totalRejectedLabel, 2, 1);
            this.tableLayoutPanel2.Controls.Add(this.checkBoxRejected, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.totalAcceptedLabel, 1, 1);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(368, 54);
            this.tableLayoutPanel2.TabIndex = 8;
            // 
            // totalLabel
            // 
            this.totalLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.totalLabel.AutoSize = true;
            this.totalLabel.Location = new System.Drawing.Point(41, 9);
            this.totalLabel.Name = "totalLabel";
            this.totalLabel.Size = new System.Drawing.Size(39, 13);
            this.totalLabel.TabIndex = 1;
            this.totalLabel.Text = "Points:";
            this.totalLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelPoints
            // 
            this.labelPoints.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelPoints.AutoSize = true;
            this.labelPoints.Location = new System.Drawing.Point(43, 36);
            this.labelPoints.Name = "labelPoints";
            this.labelPoints.Size = new System.Drawing.Size(35, 13);
            this.labelPoints.TabIndex = 7;
            this.labelPoints.Text = "label1";
            this.labelPoints.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxAccepted
            // 
            this.checkBoxAccepted.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxAccepted.AutoSize = true;
            this.checkBoxAccepted.Checked = true;
            this.checkBoxAccepted.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAccepted.Location = new System.Drawing.Point(145, 7);
            this.checkBoxAccepted.Name = "checkBoxAccepted";
            this.checkBoxAccepted.Size = new System.Drawing.Size(75, 17);
            this.checkBoxAccepted.TabIndex = 5;
            this.checkBoxAccepted.Text = "Accepted:";
            this.checkBoxAccepted.UseVisualStyleBackColor = true;
            this.checkBoxAccepted.CheckedChanged += new System.EventHandler(this.checkBoxAccepted_CheckedChanged);
            // 
            // totalRejectedLabel
            // 
            this.totalRejectedLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.totalRejectedLabel.AutoSize = true;
            this.totalRejectedLabel.Location = new System.Drawing.Point(279, 36);
            this.totalRejectedLabel.Name = "totalRejectedLabel";
            this.totalRejectedLabel.Size = new System.Drawing.Size(53, 13);
            this.totalRejectedLabel.TabIndex = 3;
            this.totalRejectedLabel.Text = "Rejected:";
            this.totalRejectedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxRejected
            // 
            this.checkBoxRejected.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxRejected.AutoSize = true;
            this.checkBoxRejected.Checked = true;
            this.checkBoxRejected.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxRejected.Location = new System.Drawing.Point(270, 7);
            this.checkBoxRejected.Name = "checkBoxRejected";
            this.checkBoxRejected.Size = new System.Drawing.Size(72, 17);
            this.checkBoxRejected.TabIndex = 6;
            this.checkBoxRejected.Text = "Rejected:";
            this.checkBoxRejected.UseVisualStyleBackColor = true;
            this.checkBoxRejected.CheckedChanged += new System.EventHandler(this.checkBoxRejected_CheckedChanged);
            // 
            // totalAcceptedLabel
            // 
            this.totalAcceptedLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.totalAcceptedLabel.AutoSize = true;
            this.totalAcceptedLabel.Location = new System.Drawing.Point(153, 36);
            this.totalAcceptedLabel.Name = "totalAcceptedLabel";
            this.totalAcceptedLabel.Size = new System.Drawing.Size(59, 13);
            this.totalAcceptedLabel.TabIndex = 2;
            this.totalAcceptedLabel.Text = "Accepted: ";
            this.totalAcceptedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // topBtnPanel
            // 
            this.topBtnPanel.Controls.Add(this.flowLayoutPanelRight);
            this.topBtnPanel.Controls.Add(this.flowLayoutPanelLeft);
            this.topBtnPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.topBtnPanel.Location = new System.Drawing.Point(3, 3);
            this.topBtnPanel.Name = "topBtnPanel";
            this.topBtnPanel.Size = new System.Drawing.Size(978, 34);
            this.topBtnPanel.TabIndex = 35;
            // 
            // flowLayoutPanelRight
            // 
            this.flowLayoutPanelRight.Controls.Add(this.topConfBtn);
            this.flowLayoutPanelRight.Controls.Add(this.relativeCheckBox);
            this.flowLayoutPanelRight.Controls.Add(this.absoluteCheckBox);
            this.flowLayoutPanelRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.flowLayoutPanelRight.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelRight.Location = new System.Drawing.Point(727, 0);
            this.flowLayoutPanelRight.Name = "flowLayoutPanelRight";
            this.flowLayoutPanelRight.Size = new System.Drawing.Size(251, 34);
            this.flowLayoutPanelRight.TabIndex = 41;
            // 
            // topConfBtn
            // 
            this.topConfBtn.Location = new System.Drawing.Point(171, 5);
            this.topConfBtn.Margin = new System.Windows.Forms.Padding(5);
            this.topConfBtn.Name = "topConfBtn";
            this.topConfBtn.Size = new System.Drawing.Size(75, 24);
            this.topConfBtn.TabIndex = 34;
            this.topConfBtn.Text = "Advanced ->";
            this.topConfBtn.UseVisualStyleBackColor = true;
            this.topConfBtn.Click += new System.EventHandler(this.topConfBtn_Click);
            // 
            // relativeCheckBox
            // 
            this.relativeCheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.relativeCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.relativeCheckBox.Location = new System.Drawing.Point(90, 5);
            this.relativeCheckBox.Margin = new System.Windows.Forms.Padding(1);
            this.relativeCheckBox.Name = "relativeCheckBox";
            this.relativeCheckBox.Size = new System.Drawing.Size(75, 24);
            this.relativeCheckBox.TabIndex = 38;
            this.relativeCheckBox.Text = "Relative";
            this.relativeCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.relativeCheckBox.UseVisualStyleBackColor = true;
            this.relativeCheckBox.CheckedChanged += new System.EventHandler(this.relativeCheckBox_CheckedChanged);
            // 
            // absoluteCheckBox
            // 
            this.absoluteCheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.absoluteCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.absoluteCheckBox.Location = new System.Drawing.Point(13, 5);
            this.absoluteCheckBox.Margin = new System.Windows.Forms.Padding(5, 1, 1, 1);
            this.absoluteCheckBox.Name = "absoluteCheckBox";
            this.absoluteCheckBox.Size = new System.Drawing.Size(75, 24);
            this.absoluteCheckBox.TabIndex = 39;
            this.absoluteCheckBox.Text = "Sequential";
            this.absoluteCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.absoluteCheckBox.UseVisualStyleBackColor = true;
            this.absoluteCheckBox.CheckedChanged += new System.EventHandler(this.absoluteCheckBox_CheckedChanged);
            // 
            // flowLayoutPanelLeft
            // 
            this.flowLayoutPanelLeft.Controls.Add(this.saveLinkedBtn);
            this.flowLayoutPanelLeft.Controls.Add(this.loadLinkedBtn);
            this.flowLayoutPanelLeft.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelLeft.Name = "flowLayoutPanelLeft";
            this.flowLayoutPanelLeft.Size = new System.Drawing.Size(174, 34);
            this.flowLayoutPanelLeft.TabIndex = 40;
            // 
            // previewAllPanel
            // 
            this.previewAllPanel.Controls.Add(this.pieChart);
            this.previewAllPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.previewAllPanel.Location = new System.Drawing.Point(3, 3);
            this.previewAllPanel.Name = "previewAllPanel";
            this.previewAllPanel.Size = new System.Drawing.Size(972, 334);
            this.previewAllPanel.TabIndex = 4;
            // 
            // pieChart
            // 
            this.pieChart.BackColor = System.Drawing.SystemColors.Control;
            this.pieChart.BackSecondaryColor = System.Drawing.SystemColors.Control;
            this.pieChart.BorderlineColor = System.Drawing.SystemColors.Control;
            this.pieChart.BorderSkin.BorderColor = System.Drawing.SystemColors.Control;
            this.pieChart.BorderSkin.PageColor = System.Drawing.SystemColors.Control;
            chartArea1.Name = "ChartArea1";
            this.pieChart.ChartAreas.Add(chartArea1);
            this.pieChart.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            this.pieChart.Legends.Add(legend1);
            this.pieChart.Location = new System.Drawing.Point(0, 0);
            this.pieChart.Name = "pieChart";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.pieChart.Series.Add(series1);
            this.pieChart.Size = new System.Drawing.Size(972, 334);
            this.pieChart.TabIndex = 8;
            this.pieChart.Text = "chart1";
            // 
            // trackBarPanel
            // 
            this.trackBarPanel.Controls.Add(this.tableLayoutPanel1);
            this.trackBarPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBarPanel.Location = new System.Drawing.Point(3, 403);
            this.trackBarPanel.Name = "trackBarPanel";
            this.trackBarPanel.Size = new System.Drawing.Size(972, 39);
            this.trackBarPanel.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 130F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.trackBarLabelCount, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.trackBar, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(972, 39);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // trackBarLabelCount
            // 
            this.trackBarLabelCount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBarLabelCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.trackBarLabelCount.Location = new System.Drawing.Point(3, 0);
            this.trackBarLabelCount.Name = "trackBarLabelCount";
            this.trackBarLabelCount.Size = new System.Drawing.Size(124, 39);
            this.trackBarLabelCount.TabIndex = 0;
            this.trackBarLabelCount.Text = "label1";
            this.trackBarLabelCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // trackBar
            // 
            this.trackBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBar.Location = new System.Drawing.Point(133, 3);
            this.trackBar.Name = "trackBar";
            this.trackBar.Size = new System.Drawing.Size(836, 33);
            this.trackBar.TabIndex = 1;
            this.trackBar.ValueChanged += new System.EventHandler(this.trackBarVoting_ValueChanged);
            // 
            // trackBarVoting
            // 
            this.trackBarVoting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBarVoting.Location = new System.Drawing.Point(113, 3);
            this.trackBarVoting.Name = "trackBarVoting";
            this.trackBarVoting.Size = new System.Drawing.Size(856, 45);
            this.trackBarVoting.TabIndex = 1;
            this.trackBarVoting.ValueChanged += new System.EventHandler(this.trackBarVoting_ValueChanged);
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.topBtnPanel, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutMethods, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelResult, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.panelCutOutApply, 0, 2);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 1;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(984, 561);
            this.tableLayoutPanelMain.TabIndex = 36;
            this.tableLayoutPanelMain.DragDrop += new System.Windows.Forms.DragEventHandler(this.Ec3dForm_DragDrop);
            this.tableLayoutPanelMain.DragEnter += new System.Windows.Forms.DragEventHandler(this.Ec3dForm_DragEnter);
            // 
            // tableLayoutPanelResult
            // 
            this.tableLayoutPanelResult.ColumnCount = 1;
            this.tableLayoutPanelResult.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelResult.Controls.Add(this.previewAllPanel, 0, 0);
            this.tableLayoutPanelResult.Controls.Add(this.statisticsPanelAll, 0, 1);
            this.tableLayoutPanelResult.Controls.Add(this.trackBarPanel, 0, 2);
            this.tableLayoutPanelResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelResult.Location = new System.Drawing.Point(3, 43);
            this.tableLayoutPanelResult.Name = "tableLayoutPanelResult";
            this.tableLayoutPanelResult.RowCount = 3;
            this.tableLayoutPanelResult.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelResult.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelResult.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.tableLayoutPanelResult.Size = new System.Drawing.Size(978, 445);
            this.tableLayoutPanelResult.TabIndex = 9;
            // 
            // panelCutOutApply
            // 
            this.panelCutOutApply.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panelCutOutApply.Controls.Add(this.flowLayoutPanel1);
            this.panelCutOutApply.Location = new System.Drawing.Point(363, 529);
            this.panelCutOutApply.Name = "panelCutOutApply";
            this.panelCutOutApply.Size = new System.Drawing.Size(257, 29);
            this.panelCutOutApply.TabIndex = 9;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.CancelBtn);
            this.flowLayoutPanel1.Controls.Add(this.okBtn);
            this.flowLayoutPanel1.Controls.Add(this.cutoutBtn);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(257, 29);
            this.flowLayoutPanel1.TabIndex = 9;
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(177, 5);
            this.CancelBtn.Margin = new System.Windows.Forms.Padding(5);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 24);
            this.CancelBtn.TabIndex = 0;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // okBtn
            // 
            this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okBtn.Location = new System.Drawing.Point(92, 5);
            this.okBtn.Margin = new System.Windows.Forms.Padding(5);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 24);
            this.okBtn.TabIndex = 8;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // cutoutBtn
            // 
            this.cutoutBtn.Location = new System.Drawing.Point(7, 5);
            this.cutoutBtn.Margin = new System.Windows.Forms.Padding(5);
            this.cutoutBtn.Name = "cutoutBtn";
            this.cutoutBtn.Size = new System.Drawing.Size(75, 24);
            this.cutoutBtn.TabIndex = 2;
            this.cutoutBtn.Text = "Cut out";
            this.cutoutBtn.UseVisualStyleBackColor = true;
            this.cutoutBtn.Visible = false;
            this.cutoutBtn.Click += new System.EventHandler(this.cutoutBtn_Click);
            // 
            // EC3DForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 561);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Name = "EC3DForm";
            this.ShowInTaskbar = false;
            this.Text = "EC-3D";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.EC3DForm_FormClosed);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Ec3dForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Ec3dForm_DragEnter);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.EC3DForm_HelpRequested);
            this.tableLayoutMethods.ResumeLayout(false);
            this.flowLayoutPanelDgvBtns.ResumeLayout(false);
            this.histogramViewPanel.ResumeLayout(false);
            this.statisticsPanelAll.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.topBtnPanel.ResumeLayout(false);
            this.flowLayoutPanelRight.ResumeLayout(false);
            this.flowLayoutPanelLeft.ResumeLayout(false);
            this.previewAllPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pieChart)).EndInit();
            this.trackBarPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVoting)).EndInit();
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.tableLayoutPanelResult.ResumeLayout(false);
            this.panelCutOutApply.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private SelroNor.UserControlHistogramView userControlHistogramViewSingle;
        private System.Windows.Forms.Button loadLinkedBtn;
        private System.Windows.Forms.Panel previewAllPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutMethods;
        private System.Windows.Forms.Panel topBtnPanel;
        private System.Windows.Forms.Button topConfBtn;
        private System.Windows.Forms.Panel statisticsPanelAll;
        private System.Windows.Forms.Label totalLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.Panel trackBarPanel;
        private System.Windows.Forms.Label trackBarLabelCount;
        private System.Windows.Forms.TrackBar trackBarVoting;
        private System.Windows.Forms.DataVisualization.Charting.Chart pieChart;
        private System.Windows.Forms.Button newMethodBtn;
        private System.Windows.Forms.Label labelPoints;
        private System.Windows.Forms.CheckBox checkBoxAccepted;
        private System.Windows.Forms.CheckBox checkBoxRejected;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label totalAcceptedLabel;
        private System.Windows.Forms.Label totalRejectedLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelResult;
        private System.Windows.Forms.Panel histogramViewPanel;
        private System.Windows.Forms.Label selectedMethodNullLabel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelDgvBtns;
        private System.Windows.Forms.Button DeleteDgv;
        private System.Windows.Forms.Button saveLinkedBtn;
        private System.Windows.Forms.Panel datagridViewPanel;
        private System.Windows.Forms.Panel panelCutOutApply;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Button cutoutBtn;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TrackBar trackBar;
        private System.Windows.Forms.CheckBox absoluteCheckBox;
        private System.Windows.Forms.CheckBox relativeCheckBox;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelRight;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelLeft;
    }
}
