namespace NaviModel {
    partial class ButtonsForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(199, 297);
            this.HideOnClose = true;
            this.Name = "ButtonsForm";
            this.TabText = "ButtonsForm";
            this.Text = "ButtonsForm";
            this.ResumeLayout(false);
        }
    }
}
