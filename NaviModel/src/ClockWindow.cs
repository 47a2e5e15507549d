/*
 * Shows a live clock in a dockable window that starts out floating. The window's text is refreshed
 * on each timer notification, and its fonts are refitted to the window during paint. The owning
 * ClockWindowNode supplies the UTC flag and the text color, and it bumps the resized counter when
 * its properties change. Each resize or property change queues one refit, and each paint uses up
 * one.
 */
using SelroNor;
using System;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using System.Windows.Forms;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;
using System.Media;

namespace NaviModel
{
    /// <summary>
    /// Docking view: "Clock". Opened by ClockWindowNode
    /// </summary>
    public partial class ClockWindow : EDockForm
    {
        private readonly ClockWindowNode _owner;
        /// <summary>
        /// Count of pending font refits. It starts at 2, so the first two paints fit the fonts
        /// before any resize has happened.
        /// </summary>
        public int resized = 2;

        public ClockWindow(ClockWindowNode owner)
        {
            this.InitializeComponent();
            this.DoubleBuffered = true;
            _owner = owner;
            MainForm.setDocking(this, DockState.Float);
            this.DockAreas = DockAreas.Float | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.DockLeft | DockAreas.DockRight;
            label1.Font = new Font("Arial", 70, FontStyle.Bold);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Both labels take the full form bounds, so the fitted font is measured against the
            // whole window; the increment below queues a refit for the next paint.
            label1.Size = this.Bounds.Size;
            label2.Size = this.Bounds.Size;
            resized++;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.resized > 0)
            {
                --resized;
                label2.Parent = label1;

                // Measures the current text in label1's current font and scales that size to fit
                // Bounds; see NewFontSize.
                float fontSize = NewFontSize(e.Graphics, Bounds.Size, label1.Font, label1.Text);
                FontStyle fs = FontStyle.Bold;
                if (_owner.UTC)
                {
                    fs = fs | FontStyle.Underline;
                }
                Font font1 = new Font("Arial", fontSize, fs),
                    font2 = new Font("Arial", fontSize / 6, FontStyle.Bold);
                label1.Font = font1;
                label2.Font = font2;
                label1.ForeColor = _owner.TextColor;
                // Moves the date label up relative to its parent by half the time font size plus
                // the date font size. For example, fontSize 120 gives Top = -(60 + 20) = -80.
                label2.Top = -(int)(fontSize / 2 + fontSize / 6);
            }
        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        public override void Notify(NotifyCode nCode, IDocument doc)
        {
            base.Notify(nCode, doc);
            //view
            if (nCode == NotifyCode.OnTimer)
            {
                if (_owner.UTC)
                {
                    // Only the text changes on a tick. The font size is refitted on a later paint
                    // only if resized is positive.
                    label1.Text = DateTime.UtcNow.ToLongTimeString();
                    label2.Text = "UTC " + DateTime.UtcNow.ToShortDateString();
                }
                else
                {
                    label1.Text = DateTime.Now.ToLongTimeString();
                    label2.Text = DateTime.Now.ToShortDateString();
                }
            }
        }

        public override ESelectable getOwner()
        {
            return _owner;
        }

        public static float NewFontSize(Graphics graphics, Size size, Font font, String str)
        {
            // The font is scaled by the ratio for the tighter dimension. For example, bounds of
            // 400x200 with the text measuring 200x50 give wRatio 2 and hRatio 4, so a size of 70
            // becomes 140.
            SizeF stringSize = graphics.MeasureString(str, font);
            float wRatio = size.Width / stringSize.Width;
            float hRatio = size.Height / stringSize.Height;
            float ratio = Math.Min(hRatio, wRatio);
            return font.Size * ratio;
        }

        public override void GetPreferredFloatingSize(out float width, out float height)
        {
            width = 400;
            height = 200;
        }
    }
}
