namespace NaviModel
{
  partial class PipeProfileControl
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
      this.SuspendLayout();
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.Name = "PipeProfileControl";
      this.Size = new System.Drawing.Size(364, 335);
      this.ResumeLayout(false);
    }
  }
}
