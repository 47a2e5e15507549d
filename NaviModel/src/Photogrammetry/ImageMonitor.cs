/*
 * Shows the most recent bitmap in a dockable window owned by a scene item. The form is created
 * only when getForm is first asked for it. setImage passes the bitmap to the form and invalidates
 * it, and the repaint scales the image into the window. Until a form exists, or after deletion
 * clears it, setImage does nothing.
 */
using SelroNor;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Photogrammetry
{
    public class ImageMonitor: ENMSelectable
    {
        ImageMonitorForm form;

        public ImageMonitor(string title) : base()
        {
            EModel.Name = title;
        }

        public void setImage(Bitmap bm)
        {

            // With no form yet the image is dropped; a later image has to be set once the form
            // exists.
            form?.setImage(bm);
            form?.Invalidate();
        }

        public void setUITitle(string title) {
            EModel.Name = title;
        }

        /// <summary>
        /// The form is created on first request and reused after that.
        /// </summary>
        public override EDockForm getForm()
        {
            if (form == null)
                form = new ImageMonitorForm(this);
            return form;
        }

        public override void Select(ESelectable selectedObject)
        {

        }

        public override void OnDelete(object sender, EventArgs e)
        {
            base.OnDelete(sender, e);
            // Clearing the reference makes the next getForm build a new form.
            form = null;
        }


    }

    public class ImageMonitorForm : EDockForm
    {
        ESelectable monitor;
        Bitmap cb_global;



        public ImageMonitorForm(ESelectable monitor) : base()
        {
            // User painting with double buffering and redraw on resize, so resizing rescales the
            // image without flicker.
            this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            MainForm.setDocking(this, DockState.Float);
            this.ShowHint = DockState.DockRight;
            this.monitor = monitor;
            InitializeComponent();
        }

        public void setImage(Bitmap bm)
        {

            cb_global = bm;
        }

        private void InitializeComponent()
        {
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.Name = "Last Processed image by SLAM";
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Scales the image to the window width and falls back to the height if that is too tall,
        /// then centres it. Example: a 640x480 image in a 400x200 client gives h=300 &gt; 200, so
        /// h=200, w=266 and x=67 in integer arithmetic. The bitmap reference is read once into a
        /// local variable.
        /// </summary>
        private void draw(Graphics g)
        {
            Bitmap bm = cb_global;
            if (bm == null) return;
            int w = this.ClientRectangle.Width, h = w * bm.Height / bm.Width;

            if (h > this.ClientRectangle.Height)
            {
                h = this.ClientRectangle.Height;
                w = h * bm.Width / bm.Height;
            }

            int x = (this.ClientRectangle.Width - w) / 2;
            int y = (this.ClientRectangle.Height - h) / 2;
            Rectangle rect = new Rectangle(x, y, w, h);

            // Pixels are copied without blending or smoothing.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;

            // A drawing failure is logged instead of being thrown out of the paint handler.
            try
            {
                g.DrawImage(bm, rect);
            }
            catch (Exception e) {
                GlobalSingleton.LogMessage(e.ToString());
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            draw(e.Graphics);
        }

        public override ESelectable getOwner()
        {
            return monitor;
        }
    }
}
