using SelroNor;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.Runline
{
    public partial class RunlineArcRadiusWindow
    {
        private System.ComponentModel.IContainer components;
        private SliderControl sliderControl1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            sliderControl1 = new SliderControl();
            SuspendLayout();
            sliderControl1.Dock = DockStyle.Fill;
            sliderControl1.Location = new Point(0, 0);
            sliderControl1.Name = "sliderControl1";
            sliderControl1.Size = new Size(530, 101);
            sliderControl1.TabIndex = 0;
            sliderControl1.Value = 20.0;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(530, 101);
            Controls.Add(sliderControl1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "RunlineArcRadius";
            StartPosition = FormStartPosition.Manual;
            Text = "Arc Radius";
            ResumeLayout(false);
        }
    }
}
