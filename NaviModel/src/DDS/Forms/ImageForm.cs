/*
 * Shows a GStreamer video stream inside a dockable form. The constructor stores the owner, builds
 * a panel that fills the form, docks the form on the right and allows every dock area. SetPipeline
 * replaces any running instance with a new pipeline read from the named channel and drawn into the
 * panel's window. Dispose stops the instance with the form.
 */
using SelroNor;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using Alvetro.Gstreamer;

namespace NaviModel.DDS.Forms
{
    internal class ImageForm : EDockForm
    {
        /// <summary>
        /// Returned by getOwner, which also feeds the persist string.
        /// </summary>
        ENMSelectable owner = null;
        GStreamerInstanceForWindowHost gsInstance;
        DynamicPipeline pipeline;
        private Panel panel;

        public ImageForm(ENMSelectable owner) 
        {
            this.owner = owner;
            InitializeComponent();

            MainForm.setDocking(this, WeifenLuo.WinFormsUI.Docking.DockState.DockRight);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.Document | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom |
                WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop |
                WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight;
        }


        public void SetPipeline(string topicName)
        {
            // Drops the earlier instance first, so each call leaves only the new pipeline drawing
            // into the panel.
            gsInstance?.Dispose();
            // intervideosrc reads frames published on the channel named topicName, and sync=false
            // shows them as they arrive.
            pipeline = new DynamicPipeline($"intervideosrc channel={topicName} timeout=-1 ! autovideosink sync = false", -1);
            AssignGSInstance();
        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        public override ESelectable getOwner()
        {
            return owner;
        }

        private void AssignGSInstance()
        {
            // Reading panel.Handle creates the panel's window if it does not exist yet.
            gsInstance = new GStreamerInstanceForWindowHost(panel.Handle, pipeline);
            gsInstance.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                gsInstance?.Dispose();
                gsInstance = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.DoubleBuffered = true;
            this.panel = new Panel();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Dock = DockStyle.Fill;
            this.panel.Location = new Point(0, 0);
            this.panel.Name = "Frames";
            this.panel.Size = new Size(585, 283);
            this.panel.TabIndex = 0;
            // 
            // ImageForm
            // 
            this.ClientSize = new Size(585, 283);
            this.Controls.Add(this.panel);
            this.ResumeLayout(false);
        }
    }
}
