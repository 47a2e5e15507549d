/*
 * Provides a browser view node. s_onBrowser creates one and adds it to the data model's views.
 * Each node owns a BrowserForm docked on the right that hosts a ChromiumWebBrowser. The node's url
 * field is persisted by Serialize and shown in the property grid, and OnTimer keeps url and the
 * browser's address in step in both directions.
 */
using CefSharp.WinForms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class NMBrowserViewNode : ENMSelectable
    {
        BrowserForm form;
        public string url;

        public NMBrowserViewNode()
            : base()
        {
            this.url = "homepage.example";
            form = new BrowserForm(this);
            this.EModel.Name = "Browser";
        }
        public override EDockForm getForm()
        {
            return form;
        }

        public static void s_onBrowser(logWindowParams parameters)
        {
            NMBrowserViewNode b = new NMBrowserViewNode();
            GlobalSingleton.DataModel.GetViews().AddChild(b);
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = false;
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
        /// <summary>
        /// A change to url, such as an edit in the grid or a deserialized value, makes the browser
        /// load it. A change to the browser's address, such as navigation inside the page, is
        /// copied back into url.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool b = base.OnTimer(ticks);


            // Dirty check url
            if (DirtyCheck.begin(this, "k").add(url).isDirty())
            {
                this.form.browser.Load(url);
            }


            // Dirty check browser url
            if (DirtyCheck.begin(this, "h").add(form.browser.Address).isDirty())
            {
                this.url = form.browser.Address;
                // Records the new url under the "k" check as well, so the next tick does not treat
                // it as an edit and reload the page.
                DirtyCheck.begin(this, "k").add(this.url).isDirty();
                Refresh();
            }


            return b;
        }
    }

    internal class BrowserForm : EDockForm
    {
        NMBrowserViewNode owner;
        public ChromiumWebBrowser browser;

        public BrowserForm(NMBrowserViewNode owner) : base()
        {
            this.owner = owner;
            MainForm.setDocking(this, DockState.DockRight);

            // Starts with an empty address; the owner's OnTimer loads url into it.
            this.browser = new ChromiumWebBrowser("");
            this.Controls.Add(browser);
        }

        public override ESelectable getOwner()
        {
            return this.owner;
        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }
    }
}
