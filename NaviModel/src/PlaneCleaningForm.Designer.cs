namespace NaviModel
{
    partial class PlaneCleaningForm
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
            this.components = new System.ComponentModel.Container();
            this.applyButton = new System.Windows.Forms.Button();
            this.userControlHistogramView1 = new SelroNor.UserControlHistogramView();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // applyButton
            // 
            this.applyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.applyButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.applyButton.Location = new System.Drawing.Point(384, 261);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.TabIndex = 0;
            this.applyButton.Text = "Apply";
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.onOk_Click);
            // 
            // userControlHistogramView1
            // 
            this.userControlHistogramView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userControlHistogramView1.HidePointCount = false;
            this.userControlHistogramView1.HistogramT = SelroNor.UserControlHistogramView.HistogramType.Depth;
            this.userControlHistogramView1.Location = new System.Drawing.Point(12, 12);
            this.userControlHistogramView1.MaxRange = double.MinValue;
            this.userControlHistogramView1.MinRange = double.MaxValue;
            this.userControlHistogramView1.Name = "userControlHistogramView1";
            this.userControlHistogramView1.Size = new System.Drawing.Size(529, 233);
            this.userControlHistogramView1.TabIndex = 1;
            this.userControlHistogramView1.UseManualRange = false;
            this.userControlHistogramView1.useRangeBars = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cancelButton.Location = new System.Drawing.Point(465, 261);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.onCancel_Click);
            // 
            // PlaneCleaningForm
            // 
            this.AcceptButton = this.applyButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(553, 296);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.userControlHistogramView1);
            this.Controls.Add(this.applyButton);
            this.Name = "PlaneCleaningForm";
            this.Text = "Histogram plane cleaning";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlaneCleaningForm_FormClosing);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button applyButton;
        private SelroNor.UserControlHistogramView userControlHistogramView1;
        private System.Windows.Forms.Button cancelButton;
    }
}
