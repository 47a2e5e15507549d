/*
 * A 3D link drawn at reduced opacity as a preview pose. It has a floating control window with a
 * pitch slider that moves the ghost and a button that hands the pose to the parent RovControl. The
 * window is created lazily and reused. On every timer tick it is pinned to the top-left corner of
 * the current map view.
 */
using CaltaTec;
using Alvetro.Common.PointCloud;
using Alvetro.Common.MGeometry;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;
using System.Drawing;
using System.Windows.Forms;
using Alvetro;
using Alvetro.MGeodesy.Definitions;
using Alvetro.MGeodesy;
using Alvetro.Common.Utils;



namespace NaviModel
{
    class GhostPoint : E3DLink
    {
        AutoControlWindow acw;

        protected override void Init()
        {
        }

        public override void DrawGL(GLParameters Glp)
        {

            // Alpha is lowered only around the base draw and then reset to 1, so the object is
            // drawn opaque outside this call.
            var o=m_Object;
            if (o!=null)
            {
                o.alphaValue = 0.2f;
            }
            base.DrawGL(Glp);
            if(o!=null)o.alphaValue = 1;
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
        }

        public override void onEdit()
        {
            base.onEdit();
        }

        public override void SetSelected(bool bSelected)
        {
            base.SetSelected(bSelected);
            if (bSelected)
            {
                // Selecting the ghost opens its edit form straight away.
                base.onEdit();
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
        }

        public void setpitch(double d)
        {
            // The pitch is stored, then every view is redrawn so the new attitude shows at once.
            m_dP_deg.val = d;
            GlobalSingleton.updateAllViews();
        }

        private void onApply()
        {
            getParent<RovControl>().onGhostApply();
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = false;
        }

        public override EDockForm getForm()
        {
            if (acw == null)
            {
                // Built once and cached in acw, so later calls return the same window. ShowHint
                // makes it open floating.
                acw = new GhostControlWindow(this, new Controls(this));
                acw.ShowHint = DockState.Float;
            }
            return acw;
        }


        public override bool OnTimer(int ticks)
        {
            base.OnTimer(ticks);

            // The float window sits two parents above the form. If the form is not hosted in one,
            // the cast gives null and the window is not moved.
            FloatWindow f = getForm()?.Parent?.Parent as FloatWindow;
            if (f == null) return false;
            // Screen position of the map view's origin, so the window sits at the view's top-left
            // corner.
            var p=GlobalSingleton.currentMapView.PointToScreen(new Point(0,0));
            f.Location = p;
            return false;
        }

        private class GhostControlWindow : AutoControlWindow
        {
            public GhostControlWindow(ENMSelectable owner, SelroNor.AutoForm.Host host) : base(owner, host, "")
            {
            }
        }

        private class Controls : SelroNor.AutoForm.Host
        {
            public double pitch;
            private GhostPoint gp;

            public Controls(GhostPoint gp)
            {
                this.gp = gp;
            }

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // The slider range is -90 to 90.
                v.Slider("Pitch", ref pitch, -90, 90, false, true, "", 5, -1);

                v.Button("Send to vehicle", ()=>gp.onApply());
                // The slider's pitch is pushed to the ghost only on the FromVal pass; other passes
                // leave the ghost unchanged.
                if (v.action == SelroNor.AutoControl.exposeaction.FromVal)
                {
                    gp.setpitch(pitch);
                }
            }
        }
    }
}
