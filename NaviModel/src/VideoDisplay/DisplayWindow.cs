/*
 * Dockable window that renders a camera's GStreamer pipeline into a panel, with an optional WPF
 * overlay and a video slider docked at the bottom. It registers with the data model's timer. Each
 * tick redraws the overlay, counts down the slider's auto-hide and moves the slider to the current
 * playback position. The stream is bound to the panel's native handle through
 * GStreamerInstanceForWindowHost, and AssignGSInstance disposes any previous instance before
 * binding a new one. Clicks and the space key toggle play and pause, and dragging the slider
 * pauses playback and resumes it on release.
 */
using static NaviModel.DataModel;
using SelroNor;
using Alvetro.Gstreamer;
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;
using System;
using System.Windows.Interop;

namespace NaviModel.VideoDisplay
{
    public class DisplayWindow : EDockForm, TimerTarget
    {
        private readonly CameraInstance _owner;
        /// <summary>
        /// True once the owner's pipeline holds a native pipeline; the slider's hiding and updates
        /// wait for it.
        /// </summary>
        private bool gstreamerInitialiced { get { return _owner.gstPipeline?.pipeline != null; } }
        private GStreamerInstanceForWindowHost gsInstance;
        private WindowInteropHelper wiHelper;
        public System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.Integration.ElementHost elementHost1;
        public VideoOverlayWPF overlayForm;
        VideoSlider videoSlider1;
        bool slider_mouseDown = false;
        /// <summary>
        /// Ticks left before the slider hides. Mouse movement resets it to 10, and so does a cursor
        /// still over the window when it reaches zero.
        /// </summary>
        private int sliderTimer = 0;

        /// <summary>
        /// The timer is registered before the controls exist. If the owner already has a pipeline,
        /// any old stream is disposed and the panel is bound. The overlay and its interop helper
        /// are created only when paintowner is non-null, sized and placed like this window.
        /// </summary>
        public DisplayWindow(CameraInstance owner, InterfacesAbstractsStructs.IOverlayPainter paintowner)
        {
            GlobalSingleton.DataModel.addTimerTarget(this);
            _owner = owner;
            InitializeComponent();
            MainForm.setDocking(this, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);

            DockAreas = (WeifenLuo.WinFormsUI.Docking.DockAreas.Float |
                WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom |
                WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft |
                WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight |
                WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop |
                WeifenLuo.WinFormsUI.Docking.DockAreas.Document);

            if (_owner.gstPipeline != null)
            {
                Kill();
                AssignGSInstance();
            }


            if (paintowner != null)
            {
                overlayForm = new VideoOverlayWPF(new System.Windows.Point(this.AccessibilityObject.Bounds.Location.X,
                    this.AccessibilityObject.Bounds.Location.Y), new System.Windows.Size(this.Size.Width, this.Size.Height), paintowner);

                wiHelper = new WindowInteropHelper(overlayForm);
            }

        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        /// <summary>
        /// Needs panel1, so it is valid only after InitializeComponent. The overlay, if any, is
        /// tied to the owner right after the stream starts.
        /// </summary>
        public void AssignGSInstance()
        {

            this.gsInstance?.Dispose();
            this.gsInstance = new GStreamerInstanceForWindowHost(panel1.Handle, _owner.gstPipeline);
            gsInstance.Start();
            overlayForm?.InitOverlayForm(_owner, null);

        }

        public override ESelectable getOwner()
        {
            return _owner;
        }

        /// <summary>
        /// Default floating size, 640 by 360 pixels.
        /// </summary>
        public override void GetPreferredFloatingSize(out float width, out float height)
        {
            width = 640;
            height = 360;
        }

        public string GetPipelineString()
        {
            return this.gsInstance.GetRunningPipelingString();
        }

        /// <summary>
        /// Ignores clicks when there is no owner; the right-click handler does nothing.
        /// </summary>
        void Control_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (_owner == null)
                return;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                OnLeftClicked(e);
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                OnRightClicked(e);
            }

        }

        /// <summary>
        /// Toggles playback only if the camera config allows screen clicks to pause and play.
        /// </summary>
        void OnLeftClicked(EventArgs e)
        {
            if (!_owner.GetCameraConfig().allowScreenClickPauseAndPlay)
                return;
            _owner.TogglePlayPause();
        }

        void OnRightClicked(EventArgs e)
        {

        }

        /// <summary>
        /// The down flag freezes the auto-hide countdown. Playback pauses only if it was running,
        /// and the slider text shows the position at that moment.
        /// </summary>
        void MySlider_MouseDown(object sender, EventArgs e)
        {
            slider_mouseDown = true;
            if (_owner.IsPlaying())
            {
                videoSlider1.SliderText.Text = _owner.GetPosition().ToString();
                _owner.Pause();
            }
        }

        /// <summary>
        /// Resumes whenever playback is stopped on release, so a video that was paused before the
        /// drag also starts playing.
        /// </summary>
        void MySlider_MouseLeftButtonUp(object sender, EventArgs e)
        {
            slider_mouseDown = false;
            videoSlider1.SliderText.Text = _owner.GetPosition().ToString();

            if (!_owner.IsPlaying())
            {
                _owner.Play();
            }
        }

        /// <summary>
        /// Space toggles playback and is marked handled so it goes no further.
        /// </summary>
        void OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ')
            {
                _owner.TogglePlayPause();
                e.Handled = true;
            }

        }

        /// <summary>
        /// Disposes only the stream and keeps the overlay, unlike Kill, which disposes both.
        /// </summary>
        public void Reset()
        {
            this.gsInstance?.Dispose();
        }

        public void Kill()
        {
            overlayForm?.Kill();
            this.gsInstance?.Dispose();
        }

        /// <summary>
        /// Runs once per data-model timer tick.
        /// </summary>
        public void onTick()
        {
            UpdateOverlay();
            HideSliderWhenNecessary();
            UpdateSlider();
        }
        /// <summary>
        /// wiHelper exists whenever overlayForm does, because both are created together. Setting
        /// its Owner to the panel handle makes the panel's window own the overlay window.
        /// </summary>
        public void UpdateOverlay()
        {
            if (overlayForm == null)
                return;

            overlayForm.InvalidateVisual();

            if (panel1 != null && panel1.Parent != null)
            {

                wiHelper.Owner = this.panel1.Handle;
            }

            if (this.gsInstance == null)
                return;

            // The stream instance is assigned in the constructor before the overlay exists, and the
            // owner's form is set only after the constructor returns, so the overlay is first tied
            // to its camera here.
            if (!overlayForm.isInitiated)
                overlayForm.InitOverlayForm(_owner, null);
            overlayForm.UpdateOverlay();

        }


        /// <summary>
        /// Trace: a mouse move sets 10, and each tick subtracts one. At zero, a cursor still inside
        /// the client area restarts the count; otherwise the slider host hides. The slider
        /// therefore disappears about ten ticks after the cursor leaves.
        /// </summary>
        private void HideSliderWhenNecessary()
        {
            if (slider_mouseDown)
                return;

            if (sliderTimer > 0)
            {
                sliderTimer--;
            }

            if (sliderTimer <= 0 && gstreamerInitialiced)
            {
                if (this.ClientRectangle.Contains(PointToClient(MousePosition)))
                {
                    sliderTimer = 10;
                    return;
                }
                elementHost1.Hide();
            }
        }

        /// <summary>
        /// The slider moves only while playing, so a paused or dragged slider keeps its value.
        /// </summary>
        private void UpdateSlider()
        {
            if (!_owner.IsPlaying() || !gstreamerInitialiced)
                return;

            UpdateSliderWithDateTime();
        }

        private void UpdateSliderWithDateTime()
        {
            if (!gstreamerInitialiced)
                return;

            videoSlider1.SliderText.Text = _owner.GetPosition().ToString();

            // The slider value is set straight from the owner's percent of playtime.
            videoSlider1.MySlider.Value = _owner.GetPercentOfPlaytime();

        }

        /// <summary>
        /// Shows the slider only once a native pipeline exists, and restarts its hide countdown.
        /// </summary>
        void ControlMouseMove(object sender, EventArgs e)
        {
            if (_owner.gstPipeline?.pipeline == null)
                return;

            if (!elementHost1.Visible)
                elementHost1.Show();

            sliderTimer = 10;

        }

        public int GetSliderHeight()
        {
            return this.elementHost1.Height;
        }

        public bool IsSliderVisible()
        {
            return this.elementHost1.Visible;
        }

        /// <summary>
        /// The panel fills the window and receives the video handle and mouse events. The slider
        /// host is docked at the bottom, hidden until the mouse moves over the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.DoubleBuffered = true;

            this.videoSlider1 = new NaviModel.VideoSlider(this);
            this.panel1 = new System.Windows.Forms.Panel();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // Frames
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "Frames";
            this.panel1.Size = new System.Drawing.Size(585, 283);
            this.panel1.TabIndex = 0;
            this.panel1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Control_Click);
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ControlMouseMove);
            // 
            // elementHost1
            // 
            this.elementHost1.AutoSize = true;
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.elementHost1.Location = new System.Drawing.Point(0, 272);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(292, 1);
            this.elementHost1.TabIndex = 2;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Visible = false;
            this.elementHost1.Child = this.videoSlider1;
            // 
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);

            this.ClientSize = new System.Drawing.Size(585, 283);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.elementHost1);
            this.ResumeLayout(false);

            this.videoSlider1.OnSlider_LeftMouseButtonUp += MySlider_MouseLeftButtonUp;
            this.videoSlider1.OnSlider_LeftMouseButtonDown += MySlider_MouseDown;
        }


    }
}
