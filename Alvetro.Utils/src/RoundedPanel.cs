/*
 * Draws a borderless control whose visible shape is a horizontal pill (stadium) filled with a
 * settable colour, leaving the rest of the client area transparent. Painting is done in the
 * control's own Paint handler, wired up in InitializeComponent, and ResizeRedraw forces a full
 * repaint so the shape follows every size change.
 */
namespace Alvetro.Utils {
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class RoundedPanel : UserControl {
        private IContainer components = null;

        public RoundedPanel() {
            this.InitializeComponent();
            // Without ResizeRedraw a resize would only repaint newly exposed areas, leaving a
            // stretched or partly drawn pill.
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        private Color bg = Color.White;
        public Color color { get { return this.bg; } set { this.bg = value; } }

        private void UserControl1_Paint(object sender, PaintEventArgs e) {
            int left = this.ClientRectangle.Left;
            int top = this.ClientRectangle.Top;
            int width = this.ClientRectangle.Width;
            int height = this.ClientRectangle.Height;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            SolidBrush solidBrush = new SolidBrush(this.bg);
            // Two circles of diameter height cap each end and a rectangle joins their centres; for
            // 219×119 the circles start at x 0 and 100 and the rectangle runs from x 59, 100 wide.
            e.Graphics.FillEllipse((Brush)solidBrush, 0, 0, height, height);
            e.Graphics.FillEllipse((Brush)solidBrush, width - height, 0, height, height);
            e.Graphics.FillRectangle((Brush)solidBrush, height / 2, 0, width - height, height);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.DoubleBuffered = true;
            this.Name = "RoundedPanel";
            this.Size = new Size(219, 119);
            this.Paint += new PaintEventHandler(this.UserControl1_Paint);
            this.ResumeLayout(false);
        }
    }
}
