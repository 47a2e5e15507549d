/*
 * Shows a listing for one pipe line in a window docked at the bottom, drawn by a
 * PipeListingControl that shares this window's PipeWindowData. The constructor registers the
 * window as a timer target. Each onTick closes the window once the pipe leaves the data model's
 * tree. Otherwise it finds the polyline point nearest the camera target and repaints when that
 * index changes, or on every fourth tick.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.MGeometry;
using static NaviModel.DataModel;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class PipeListingWindow : EDockForm, TimerTarget
    {

        public class PipeWindowData
        {
            public EPipeLine pipe;
            public int iCurrentPipeIndex;

            public PipeWindowData()
            {
                // -1 marks that no nearest point has been found yet.
                iCurrentPipeIndex = -1;
            }
        }

        private PipeWindowData pwd;
        public bool dirty;
        private int refreshrate;

        private IContainer components;
        private PipeListingControl pipeListingControl1;

        public PipeListingWindow(EPipeLine pl)
        {
            InitializeComponent();

            pwd = new PipeWindowData();
            pwd.pipe = pl;
            pwd.iCurrentPipeIndex = -1;
            pipeListingControl1.pipe = pl;
            // Window and control share one PipeWindowData object, so the index onTick stores is
            // what the control reads when it repaints.
            pipeListingControl1.pwd = this.pwd;

            HideOnClose = false;

            MainForm.setDocking(this, DockState.DockBottom);

            GlobalSingleton.DataModel.addTimerTarget(this);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Undoes the constructor's registration.
            GlobalSingleton.DataModel.removeTimerTarget(this);
        }

        public void onTick()
        {
            try
            {
                // A pipe no longer in the tree ends this window before any lookup on its polyline.
                if (!GlobalSingleton.DataModel.residentInTree(pwd.pipe))
                {
                    GlobalSingleton.DataModel.removeTimerTarget(this);
                    this.Close();
                    return;
                }

                EVector3D v = GlobalSingleton.glp.Camera.TargetENZ_cm;
                int ix = ((ETouchTree<EVector3D>)pwd.pipe.m_polyline.m_TouchTree).FindNearestPoint(v, (EVector3D)null);
                if (pwd.iCurrentPipeIndex != ix)
                {
                    pwd.iCurrentPipeIndex = ix;
                    dirty = true;
                }

                // The post-increment tests the old count, so ticks 0, 4, 8 and so on force a
                // repaint even without an index change.
                dirty |= (refreshrate++ % 4) == 0;
                if (dirty)
                {
                    dirty = false;
                    pipeListingControl1.Invalidate();
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pipeListingControl1 = new PipeListingControl();
            this.SuspendLayout();
            // 
            // pipeListingControl1
            // 
            this.pipeListingControl1.Dock = DockStyle.Fill;
            this.pipeListingControl1.Location = new Point(0, 0);
            this.pipeListingControl1.Name = "pipeListingControl1";
            this.pipeListingControl1.Size = new Size(507, 364);
            this.pipeListingControl1.TabIndex = 0;
            // 
            // PipeListingWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(507, 364);
            this.Controls.Add(this.pipeListingControl1);
            this.Name = "PipeListingWindow";
            this.Text = "Pipe Listing Window";
            this.ResumeLayout(false);
        }
    }
}
