/*
 * ToolStrip subclass that draws with a RenriNixToolbarRenderer and a font two points larger than
 * the inherited one. It also focuses itself when a WM_MOUSEACTIVATE message arrives while it can
 * take focus and does not yet have it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.GUI.GUIConverters
{
    public class ClickOnceHackToolStrip : ToolStrip
    {
        private Font _font;

        private const uint WM_MOUSEACTIVATE = 33u;

        public override Font Font
        {
            get
            {
                // Built lazily on first read, so a 9pt base font gives 11pt. A value set through
                // the setter replaces it, and setting null makes the next read rebuild it from
                // base.Font.
                if (_font == null)
                {
                    Font baseFont = base.Font;
                    _font = new Font(baseFont.FontFamily, baseFont.Size + 2f);
                }
                return _font;
            }
            set
            {
                _font = value;
            }
        }

        public ClickOnceHackToolStrip()
        {
            Renderer = new RenriNixToolbarRenderer();
        }

        public ClickOnceHackToolStrip(params ToolStripItem[] items) : base(items)
        {
            Renderer = new RenriNixToolbarRenderer();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_MOUSEACTIVATE && this.CanFocus && !this.Focused)
            {
                this.Focus();
            }
            base.WndProc(ref m);
        }
    }
}
