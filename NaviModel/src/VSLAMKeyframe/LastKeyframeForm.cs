/*
 * Hosts a dockable panel that shows keyframe video from a GStreamer intervideosrc channel for one
 * owner. The constructor builds the panel and docks the form right, SetPipeline then binds a
 * pipeline to the panel's window handle, and Dispose releases it.
 */
using SelroNor;
using EGstreamer;
using EGstreamer.Pipelines;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.VSLAMKeyframe
{
    class LastKeyframeForm : EDockForm
    {
        private ENMSelectable owner;
        private System.Windows.Forms.Panel panel;

        public WindowPipeline windowPipeline;

        public LastKeyframeForm(ENMSelectable owner)
        {
            this.owner = owner;

            // Must run before SetPipeline, since the pipeline renders into the panel created here.
            InitializeComponent();
			MainForm.setDocking(this, DockState.DockRight);
			this.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
		}

        /// <summary>
        /// Replaces any earlier pipeline and renders the named intervideosrc channel into the panel
        /// handle. With timeout=-1 the source keeps waiting for frames.
        /// </summary>
        public void SetPipeline(string serialNumber)
        {
            windowPipeline?.Dispose();
            // The channel name is the serial number followed by Keyframe, so serial 42 reads
            // channel 42Keyframe, and sync=false shows frames as they arrive.
            string pipeline = $"intervideosrc channel={serialNumber}Keyframe timeout=-1 ! autovideosink sync = false";
			windowPipeline = GStreamerManager.CreateWindowPipeline(GStreamerManager.CreatePipeline(pipeline), panel.Handle);
        }

        /// <summary>
        /// The pipeline is released here, which runs however the form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                windowPipeline?.Dispose();
                windowPipeline = null;
            }
            base.Dispose(disposing);
        }

        protected override string GetPersistString()
        {
            // Saved dock layouts tag this form as ViewForm, referenced to its owner.
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

		public override ESelectable getOwner()
        {
            return owner;
        }

        void InitializeComponent()
        {
            this.DoubleBuffered = true;
            this.panel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // Frames
            // 
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "Frames";
            this.panel.Size = new System.Drawing.Size(585, 283);
            this.panel.TabIndex = 0;
            this.ClientSize = new System.Drawing.Size(585, 283);
            this.Controls.Add(this.panel);
            this.ResumeLayout(false);

        }
    }
}
