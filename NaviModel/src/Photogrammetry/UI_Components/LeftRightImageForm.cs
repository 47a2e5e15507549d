/*
 * Shows a stereo pair in a dockable form. Two panels split the client area, and each panel's
 * window handle is given to a GStreamer pipeline that reads frames from the Left or Right
 * intervideosrc channel and renders them into that panel. Callers set each pipeline, then start,
 * pause or stop both together, and a side whose pipeline was never set is skipped. StopPipelines
 * and Dispose both release the pipelines.
 */
using SelroNor;
using EGstreamer;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.Photogrammetry.UI_Components
{
    internal class LeftRightImageForm : EDockForm
    {
        private readonly ENMSelectable owner;
        private EGstreamer.Pipelines.WindowPipeline leftPipeline;
        private EGstreamer.Pipelines.WindowPipeline rightPipeline;
        private Panel leftPanel;
        private Panel rightPanel;

        public LeftRightImageForm(ENMSelectable owner)
        {
            this.owner = owner;
            InitializePanels();
            ShowInTaskbar = false;
            // The form may float, dock on any edge or open as a document, and the next call opens
            // it floating.
            DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft
                | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop
                | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom | WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            SetName("Left Right Stereo Pair");
            MainForm.setDocking(this, WeifenLuo.WinFormsUI.Docking.DockState.Float);
            Resize += LeftRightImageForm_Resize;
        }

        public void SetLeftPipeline()
        {
            // The earlier pipeline is disposed first, so a repeated call does not leave the old
            // pipeline running alongside the new one.
            leftPipeline?.Dispose();
            // Setting sync=false makes the sink show frames as soon as they arrive instead of
            // waiting for the pipeline clock.
            string pipelineDescription = "intervideosrc channel=Left timeout=-1 ! autovideosink sync = false";
            var gstPipeline = GStreamerManager.CreatePipeline(pipelineDescription);
            leftPipeline = GStreamerManager.CreateWindowPipeline(gstPipeline, leftPanel.Handle);
        }

        public void SetRightPipeline()
        {
            rightPipeline?.Dispose();
            string pipelineDescription = "intervideosrc channel=Right timeout=-1 ! autovideosink sync = false";
            var gstPipeline = GStreamerManager.CreatePipeline(pipelineDescription);
            rightPipeline = GStreamerManager.CreateWindowPipeline(gstPipeline, rightPanel.Handle);
        }

        public void StartPipelines()
        {
            leftPipeline?.Start();
            rightPipeline?.Start();
        }

        public void StopPipelines()
        {
            leftPipeline?.Stop();
            rightPipeline?.Stop();

            leftPipeline?.Dispose();
            rightPipeline?.Dispose();
        }

        public void PausePipelines()
        {
            leftPipeline?.Pause();
            rightPipeline?.Pause();
        }

        private void InitializePanels()
        {
            DoubleBuffered = true;
            leftPanel = CreatePanel("Left");
            leftPanel.Dock = DockStyle.Left;
            rightPanel = CreatePanel("Right");
            rightPanel.Dock = DockStyle.Right;

            // Layout is suspended while both panels are added and resumed without forcing an
            // immediate layout pass.
            SuspendLayout();
            Controls.Add(leftPanel);
            Controls.Add(rightPanel);
            ResumeLayout(false);
        }

        private Panel CreatePanel(string panelName)
        {
            return new Panel
            {
                Location = new Point(0, 0),
                Name = panelName,
                Size = new Size(585, 283),
                TabIndex = 0
            };
        }

        private void LeftRightImageForm_Resize(object sender, System.EventArgs e)
        {
            // Integer division gives any odd pixel to the right panel. A width of 801 yields a
            // left panel 400 wide and a right panel at x 400 that is 401 wide.
            int panelWidth = ClientSize.Width / 2;
            int panelHeight = ClientSize.Height;

            leftPanel?.SetBounds(0, 0, panelWidth, panelHeight);
            rightPanel?.SetBounds(panelWidth, 0, ClientSize.Width - panelWidth, panelHeight);
        }

        /// <summary>
        /// The pipelines are released here, so any disposal path releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Pipelines are released only when disposing is true, and the fields are cleared so
            // later start or pause calls skip them.
            if (disposing)
            {
                leftPipeline?.Dispose();
                rightPipeline?.Dispose();
                leftPipeline = null;
                rightPipeline = null;
            }
            base.Dispose(disposing);
        }

        protected override string GetPersistString()
        {
            // The persist string ties the saved docking layout to this form's owner.
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        public override ESelectable getOwner()
        {
            return owner;
        }
    }
}
