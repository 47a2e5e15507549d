using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// A see-through control laid over the video player: it paints no background, so the player
    /// shows through, and it takes the mouse events for the video form.
    /// </summary>
    public class TranspCtrl : Control
    {
        public TranspCtrl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20; // WS_EX_TRANSPARENT
                return cp;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
    }
}
