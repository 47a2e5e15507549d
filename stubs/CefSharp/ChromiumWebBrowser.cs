// Stands for CefSharp.WinForms.ChromiumWebBrowser, the embedded Chromium browser control: a plain
// stand-in (no browser engine here). It keeps the address it is sent to and shows it as text; the page
// itself is not rendered.
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IBrowser
    {
        public ChromiumWebBrowser(string address)
        {
            Address = address;
        }

        /// <summary>The address the browser shows.</summary>
        public string Address { get; private set; }

        public void Load(string url)
        {
            Address = url;
            Invalidate();
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        public void Reload(bool ignoreCache)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Address ?? "", Font, ClientRectangle, ForeColor, TextFormatFlags.Left | TextFormatFlags.Top);
        }
    }
}
