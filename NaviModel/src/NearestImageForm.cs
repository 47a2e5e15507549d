/*
 * A dockable window that shows an image from an imaging series and lets the user step through that
 * series. The constructor loads the image for the time the data model gives for the camera target.
 * The mouse wheel and the Up/Down keys shift the image index through LoadImageFromIndex, which
 * starts one background load on the owner at a time and, while a load is busy, pushes the
 * requested index onto the owner's stack so the next step continues from it. Notify repaints only
 * when the current file name changes, draw fits the bitmap into the window, and the context menu
 * exports images at the camera target.
 */
using SelroNor;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NaviModel
{
    internal class NearestImageForm : EDockForm
    {
        //path of current displayed image
        public string PictureInView = "";
        /// <summary>
        /// The view holding the series, the current image and the loading state; this form reads
        /// and writes those fields directly.
        /// </summary>
        private NMNearestImageView owner;
        private ToolStripMenuItem exportToolStripMenuItem;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem currentImageToolStripMenuItem;
        private ToolStripMenuItem allImagesAtThisLocationToolStripMenuItem;
        /// <summary>
        /// Kept from the last key event because MouseEventArgs carries no modifier keys, so
        /// OnMouseWheel relies on it.
        /// </summary>
        private bool ctrlKeyDown = false;
        private System.ComponentModel.IContainer components;

        public static string s_GetPersistString()
        {
            return "NearestImageWindow";
        }
        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
        }


        public NearestImageForm(NMNearestImageView owner): base()
        {
             this.owner = owner;

            // Double buffering with all painting done in OnPaint keeps redraws on resize from
            // flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            MainForm.setDocking(this, WeifenLuo.WinFormsUI.Docking.DockState.Float);
            ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottom;

            InitializeComponent();

            Alvetro.Common.MGeometry.EVector3D pos = GlobalSingleton.getTargetENZ_cm();
            if (pos != null)
            {
                DateTime tTargetPos = GlobalSingleton.DataModel.getTimeForPosition(pos);
                owner.LoadImage(tTargetPos);
            }
        }


        public override ESelectable getOwner()
        {
            return owner;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            draw(e.Graphics);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // Playback is toggled only when an imaging series manager exists, and the owner starts
            // playing only if the toggle left playback on.
            if (GlobalSingleton.DataModel.getSelectable<ProjectTree.ImagingSeriesManager>() == null)
                return;

            GlobalSingleton.DataModel.ToggleImagingPlayback();
            if (NMNearestImageView.isPlaying() == true)
            {
                owner.PlayImaging();
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // One wheel notch is 120 in Delta, so each notch moves one image; with Ctrl held, the
            // project's scroll speed is used instead, in the wheel direction.
            int move = e.Delta / 120;
            if (ctrlKeyDown)
            {
                //speed up
                move = Math.Sign(e.Delta) * GlobalSingleton.DataModel.projectSettings.generalSettings.m_iSpeedScroll;
            }
            LoadImageFromIndex(move);
            base.OnMouseWheel(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Claiming Up and Down as input keys makes them reach OnKeyDown instead of moving
            // focus.
            if (keyData == Keys.Up || keyData == Keys.Down)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Down steps back one image and Up steps forward one; any other key gives 0, which
            // requests the same index again.
            int move = 0;
            if (e.KeyCode == Keys.Down)
            {
                move -= 1;
            }
            if (e.KeyCode == Keys.Up)
            {
                move += 1;
            }
            ctrlKeyDown = e.Control;
            LoadImageFromIndex(move);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            ctrlKeyDown = e.Control;
        }


        private void LoadImageFromIndex(int indexFromUser)
        {
            NaviModel.VideoImaging.ImagingSeries showSeries = owner.series;

            int index;
            // A pending index from a busy load wins over the displayed one, so quick steps add up:
            // with image 10 shown and a load running, two Up presses push 11, then pop 11 and push
            // 12.
            if (owner.fileindexToLoad.Any())
                index = owner.fileindexToLoad.Pop();
            else
                index = owner.getCurrentImageIndex();

            // -1 means the owner has no current image, so nothing is requested.
            if (index == -1)
                return;

            index += indexFromUser;
            // The index is clamped to the series: index 3 with a move of -5 gives 0, and any move
            // past the end stays on the last path.
            if (index < 0)
                index = 0;
            if (index >= showSeries.ImagePaths.Count)
                index = showSeries.ImagePaths.Count - 1;

            string fn = showSeries.ImagePaths[index];

            owner.s_NearestImage = fn;

            // The flag is set before the task starts so only one load runs at a time, and stale
            // pending indexes are cleared because this request replaces them.
            if (owner.loading == false)
            {
                owner.loading = true;
                owner.fileindexToLoad.Clear();
                Task.Factory.StartNew(() =>
                {
                    owner.loadImage(fn);
                });
            }
            else
            {
                owner.fileindexToLoad.Push(index);
            }
        }

        public override void Notify(NotifyCode nCode, IDocument doc)
        {
            base.Notify(nCode, doc);
            if (nCode == EDockForm.NotifyCode.NmLoadChanged)
            {
                // The check is keyed on this form and the current file name, so the window
                // repaints only when that name changes.
                if (Alvetro.Common.Utils.DirtyCheck.begin(this, "cam").add(owner.currentImage?.fn).isDirty())
                    Invalidate();
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            owner.Select(owner);
        }

        private void draw(Graphics g)
        {
            if (string.IsNullOrEmpty(owner.currentImage?.fn))
                return;

            NMNearestImageView.CurrentImage current = owner.currentImage;

            if (current?.bm == null)
                return;

            double start = Alvetro.Utils.HiPerfTimer.GetTime_ms();
            int width = ClientRectangle.Width;
            // The image is fitted by width first and limited by height if too tall: an 800x600
            // image in a 400x200 client gets height 200, width 266, x 67, y 0.
            int height = width * current.Height / current.Width;
            if (height > ClientRectangle.Height)
            {
                height = ClientRectangle.Height;
                width = height * current.Width / current.Height;
            }

            int x = (ClientRectangle.Width - width) / 2;
            int y = (ClientRectangle.Height - height) / 2;
            Rectangle rect = new Rectangle(x, y, width, height);
            // Source copy and nearest-neighbour scaling keep drawing cheap, and draw errors are
            // caught so painting does not throw.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            try
            {
                g.DrawImage(current.bm, rect);
            }
            catch(Exception)
            {
            }
            
            // The draw time in milliseconds is reported to the live data handler under the
            // project.
            double stop = Alvetro.Utils.HiPerfTimer.GetTime_ms();
            GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel.getChild<NaviModel.EProject>(), stop - start, "NearestImageForm:draw()", "NaviModel Performance", "ms", null);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.currentImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allImagesAtThisLocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(108, 26);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentImageToolStripMenuItem,
            this.allImagesAtThisLocationToolStripMenuItem});
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.exportToolStripMenuItem.Text = "Export";
            // 
            // currentImageToolStripMenuItem
            // 
            this.currentImageToolStripMenuItem.Name = "currentImageToolStripMenuItem";
            this.currentImageToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
            this.currentImageToolStripMenuItem.Text = "Current Image";
            this.currentImageToolStripMenuItem.Click += new System.EventHandler(this.currentImageToolStripMenuItem_Click);
            // 
            // allImagesAtThisLocationToolStripMenuItem
            // 
            this.allImagesAtThisLocationToolStripMenuItem.Name = "allImagesAtThisLocationToolStripMenuItem";
            this.allImagesAtThisLocationToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
            this.allImagesAtThisLocationToolStripMenuItem.Text = "All Images at this location";
            this.allImagesAtThisLocationToolStripMenuItem.Click += new System.EventHandler(this.allImagesAtThisLocationToolStripMenuItem_Click);
            // 
            // NearestImageForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "NearestImageForm";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void currentImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExportImage(true);
        }

        private void ExportImage(bool onlyExportthisimage = false)
        {
            // Export uses the camera target; passing the owner's series name limits it to the
            // current series, while null covers every series.
            Alvetro.Common.MGeometry.EVector3D pos = GlobalSingleton.glp.Camera.TargetENZ_cm;

            List<NaviModel.VideoImaging.ImagingSeries> allSeries = GlobalSingleton.DataModel.getSelectables<NaviModel.VideoImaging.ImagingSeries>();
            NaviModel.Event.Event.ExportVideoImageAtTarget(pos, allSeries, new HashSet<string>(), null, false, onlyExportthisimage ? owner.series.EModel.Name : null);
        }

        private void allImagesAtThisLocationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExportImage(false);
        }
    }
}
