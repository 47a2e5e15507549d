/*
 * Embeds a Chromium browser control inside a touchpad widget. On the first paint the control is
 * created and added to the parent form's controls. Every later paint positions it inside the
 * widget rectangle. Because the control is a real window over the form, `freeze` can swap it for a
 * screenshot bitmap and hide it; the next paint after unfreezing shows it again and reloads it.
 * `OnTimer` keeps `url` and the browser's address in step in both directions.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.Touchpad
{
    class BrowserWidget : TouchWidget
    {
        public string url;
        private ChromiumWebBrowser browser;
        private Bitmap bmfreeze;
        private bool frozen;
        public BrowserWidget()
        {
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);
            // The control is created lazily on first paint, because it needs the parent view's
            // form and that form is reached through the widget tree.
            if (browser == null)
            {
                browser = new ChromiumWebBrowser("");
                TouchpadForm form = getParent<TouchpadViewNode>().getForm() as TouchpadForm;
                browser.Dock = DockStyle.None;
                browser.Location = new Point((int)r.Left, (int)r.Right);
                browser.Size = new Size((int)r.Width, (int)r.Height);
                browser.Size = new Size(200, 200);
                form.Controls.Add(browser);
            }
            gw.FillRectangle(pa.bgbrush2, r);
            // The control's area is the widget rectangle shortened by four caph at the bottom and
            // inset 30 pixels on all sides.
            r = r.inflateBot(-pa.caph * 4);
            r = r.inflate(-30);
            browser.Location = new Point((int)r.Left, (int)r.Top);
            browser.Size = new Size((int)r.Width, (int)r.Height);
            // While frozen the control is hidden, and this snapshot is drawn in its place.
            if (bmfreeze != null)
                gw.DrawBitmap(bmfreeze, r);
            // Unfreezing only clears the flag; the control becomes visible again here, on the next
            // paint, and its page is reloaded.
            if (!frozen && !browser.Visible)
            {
                browser.Visible = true;
                browser.GetBrowser()?.Reload(false);
            }
        }

        public override void freeze(bool v)
        {
            if (browser == null)
                return;
            // The snapshot copies the control's on-screen pixels, so it must be taken while the
            // control is still visible. That is why the control is hidden only after the copy.
            if (v)
            {
                Rectangle rect = browser.ClientRectangle;
                rect = browser.RectangleToScreen(rect);
                if (bmfreeze != null)
                    bmfreeze.Dispose();
                bmfreeze = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
                Graphics.FromImage(bmfreeze).CopyFromScreen(new Point(rect.Left, rect.Top), new Point(0, 0), new Size(rect.Width, rect.Height));
                browser.Visible = false;
            }
            // A call with false does not dispose the old snapshot, so it is still drawn under the
            // control until the next freeze replaces it.
            frozen = v;
        }

        public override void hidecontrols()
        {
            if (browser != null)
                browser.Visible = false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addString("URL", "url", "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref url, "URL", "");
        }

        public override bool OnTimer(int ticks)
        {
            bool result = base.OnTimer(ticks);
            if (browser != null)
            {
                // The "k" check fires when `url` changes, for example after an edit in the
                // property grid, and then loads the new address.
                if (DirtyCheck.begin(this, "k").add(url).isDirty())
                    browser.Load(url);
                // The "h" check fires when the browser navigates by itself. The widget then adopts
                // the browser's address as its `url`.
                if (DirtyCheck.begin(this, "h").add(browser.Address).isDirty())
                {
                    url = browser.Address;
                    // Records the adopted url under "k", so the next tick does not see it as a
                    // change and load it a second time.
                    DirtyCheck.begin(this, "k").add(url).isDirty();
                    Refresh();
                }
            }
            return result;
        }

        public override void OnDelete(object sender, EventArgs e)
        {
            base.OnDelete(sender, e);
            // The control is only hidden, not removed from the form.
            if (browser != null)
                browser.Visible = false;
        }

        public override string type()
        {
            return "Browser";
        }
    }
}
