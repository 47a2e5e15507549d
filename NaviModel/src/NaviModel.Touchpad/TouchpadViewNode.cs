using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Touchpad
{
    /// <summary>
    /// A touch panel view: its children are the panel's top widgets, painted one over the other across the
    /// whole window in tree order (so an OntopMenu lies over the siblings before it). caph is the caption
    /// height in px that all widget sizes are measured in.
    /// </summary>
    class TouchpadViewNode : ENMSelectable
    {
        TouchpadForm form;
        Skin skin = new Skin();
        public double caph = 14;

        public TouchpadViewNode()
        {
            EModel.Name = "Touch pad";
        }

        public override EDockForm getForm()
        {
            if (form == null || form.IsDisposed)
                form = new TouchpadForm(this);
            return form;
        }

        /// <summary>Re-links the panel's widgets to this project's properties (TouchpadRepair).</summary>
        public void onRepair() => TouchpadRepair.onRepair(this);

        public Skin getSkin() => skin;

        /// <summary>Dialogs opened from the panel take its colours.</summary>
        public AutoControl.ACSkin getAutoformSkin()
        {
            var acSkin = new AutoControl.ACSkin("a");
            acSkin.bgColor = skin.bg2;
            acSkin.textBoxBackgroundColor = skin.bg1;
            acSkin.margin = 30;
            acSkin.border = false;
            return acSkin;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDouble("Caption height", "caph", "px", 1, "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref caph, "caph", 14);
        }
    }

    /// <summary>The window of a TouchpadViewNode: paints its widgets and hands presses to the touched zone.</summary>
    class TouchpadForm : EDockForm
    {
        TouchpadViewNode owner;
        PaintArgs last;

        public TouchpadForm(TouchpadViewNode owner) : base(null, owner.GetLabel())
        {
            this.owner = owner;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public override ESelectable getOwner() => owner;

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("Touchpad", getOwner());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var gw = new FormGraphicsWrapper(e.Graphics, ClientRectangle);
            var pa = new PaintArgs(gw, owner.getSkin(), owner.caph);
            var r = new ERectangle(0, 0, ClientSize.Width, ClientSize.Height);
            gw.FillRectangle(gw.CreateBrush(pa.bgColorCurrent), r);
            foreach (var w in owner.m_Children.OfType<TouchWidget>())
                w.onPaint(gw, r, pa);
            last = pa;
        }

        /// <summary>The zone painted last (uppermost) under the press gets it.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || last == null)
                return;
            var t = last.touch.LastOrDefault(k => k.r.Contains(e.X, e.Y));
            if (t == null)
                return;
            t.owner.onLeftMouseDown(new TouchMouseArgs(t.id, e.X, e.Y));
            Invalidate();
        }
    }
}
