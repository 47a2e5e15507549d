/*
 * Hosts a waterfall view in a dockable form: a range ruler sits above an OpenGL surface whose
 * drawing is done by the owning WaterfallViewNode. Mouse and key events raised on the GL control
 * are routed through this form's overrides and then passed on to the owner. A left mouse-up also
 * selects the owner in the data model. Toolbar toggle buttons write option flags onto the owner,
 * and UpdateToolbar reads those flags back into the check states, both at creation and on later
 * invalidations.
 */
using SelroNor;
using CaltaTec.Controls;
using NaviModel.GUI.GUIConverters;
using NaviModel.Waterfall;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;


namespace NaviModel.NaviScan.SideScan
{
    public class WaterfallForm : EDockForm
    {
        private OpenGL2DControl _glControl;
        private ToolStripContainer toolStripContainer1;
        private TableLayoutPanel FlowLayoutPanel1;
        /// <summary>
        /// View node supplied to the constructor; it renders the scene, receives all input and
        /// holds every flag the toolbar shows.
        /// </summary>
        private WaterfallViewNode _owner;
        private RangeRuler _rulerControl;
        /// <summary>
        /// Created in CreateToolstrip rather than InitializeComponent, so it exists only after the
        /// constructor has run.
        /// </summary>
        public ClickOnceHackToolStrip _menuStrip;

        /// <summary>
        /// The container fills the form, and a single-column table in its content panel stacks the
        /// ruler above the GL control, which takes the remaining height.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this._glControl = new CaltaTec.Controls.OpenGL2DControl();
            this.FlowLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._rulerControl = new NaviModel.Waterfall.RangeRuler();
            this.toolStripContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(318, 235);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(318, 260);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";

            // 
            // _rulerControl
            // 
            this._rulerControl.Location = new System.Drawing.Point(0, 0);
            this._rulerControl.Name = "RulerControl";
            this._rulerControl.Dock = System.Windows.Forms.DockStyle.Top;
            this._rulerControl.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this._rulerControl.Size = new System.Drawing.Size(318, 25);
            this._rulerControl.TabIndex = 0;
            // 
            // _glControl
            // 
            this._glControl.Location = new System.Drawing.Point(0, 55);
            this._glControl.Name = "_glControl";
            this._glControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._glControl.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this._glControl.Size = new System.Drawing.Size(318, 10);
            this._glControl.TabIndex = 0;

            // 
            // FlowLayoutPanel
            // 
            this.FlowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.FlowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FlowLayoutPanel1.ColumnCount = 1;
            this.FlowLayoutPanel1.RowCount = 0;
            this.FlowLayoutPanel1.Controls.Add(this._rulerControl);
            this.FlowLayoutPanel1.Controls.Add(this._glControl);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.FlowLayoutPanel1);


            // 
            // WaterfallForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(318, 260);
            this.Controls.Add(this.toolStripContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "WaterfallForm";
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The GL control is invalidated as well so the waterfall redraws with the form. The
        /// toolbar resync runs only when more than a second has passed since the last one; for
        /// example, invalidations 0.5 s after a resync skip it, and one at 1.2 s refreshes it.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            _glControl.Invalidate();
            base.OnInvalidated(e);
        
            if((DateTime.Now - _lastToolbarUpdate).TotalSeconds > 1)
            {
                UpdateToolbar();
            }
        }

        /// <summary>
        /// Reports the GL drawing area, not the whole form with ruler and toolbar.
        /// </summary>
        public Size GetSize()
        {
            return new Size(_glControl.Width, _glControl.Height);
        }


        /// <summary>
        /// InitializeComponent must run first because it creates _glControl and
        /// toolStripContainer1, which the event wiring and CreateToolstrip use. The lambdas send GL
        /// control events into this form's overrides, which forward them to the owner.
        /// </summary>
        public WaterfallForm(WaterfallViewNode owner)
        {
            _owner = owner;
            this.InitializeComponent();
        
            this._glControl.Dock = DockStyle.Fill;
            this._glControl.MouseMove += (o, e) => OnMouseMove(e);
            this._glControl.MouseUp += (o, e) => OnMouseUp(e);
            this._glControl.MouseDown += (o, e) => OnMouseDown(e);
            this._glControl.MouseWheel += (o, e) => OnMouseWheel(e);
            this._glControl.KeyDown += (o, e) => OnKeyDown(e);
            this._glControl.Cursor = Cursors.Cross;
            CreateToolstrip();
            this._glControl.SetRenderFunction(owner.RenderScene);
            MainForm.setDocking(this, DockState.DockBottom);
        }

        /// <summary>
        /// Starts at MinValue, but it is overwritten during construction when CreateToolstrip calls
        /// UpdateToolbar.
        /// </summary>
        DateTime _lastToolbarUpdate = DateTime.MinValue;

        void CreateToolstrip()
        {
            _menuStrip = new ClickOnceHackToolStrip();

            _menuStrip.Items.Add("TOP", null, (object sender, EventArgs args) =>
                {
                    // The null-conditional call does nothing when there is no owner.
                    _owner?.SetLive();
                });
            // Button captions double as lookup keys in UpdateToolbar, so renaming one here without
            // changing it there stops its check state from syncing.
            _menuStrip.Items.Add(new ToolStripButton("Slant Range", null, OnSlantRangeButton));
            _menuStrip.Items.Add(new ToolStripButton("Speed correction", null, OnSpeedCorrectionButton));
            _menuStrip.Items.Add(new ToolStripButton("Eventing", null, OnEventingButton));
            _menuStrip.Items.Add(new ToolStripButton("ATR", null, OnAtrButton));
            _menuStrip.Items.Add(new ToolStripButton("Zoom", null, OnZoomButton));
            _menuStrip.Items.Add(new ToolStripButton("Tool", null, OnToolButton));
            _menuStrip.Items.Add(new ToolStripButton("Move to Target", null, OnGoto3D));
            _menuStrip.Items.Add(new ToolStripButton("Move target here", null, On3Dgoto));
            UpdateToolbar();

            this.toolStripContainer1.TopToolStripPanel.Orientation = Orientation.Horizontal;
            _menuStrip.GripStyle = ToolStripGripStyle.Visible;
            this.toolStripContainer1.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.Controls.Clear();
            this.toolStripContainer1.TopToolStripPanel.Join(_menuStrip);
            // The toolbar stays hidden until showToolbar(true) is called.
            this.toolStripContainer1.TopToolStripPanel.Visible = false;
            this.toolStripContainer1.ResumeLayout();
        }

        /// <summary>
        /// Buttons are matched by caption. The two move buttons have no flag and are left
        /// untouched.
        /// </summary>
        void UpdateToolbar()
        {
            _lastToolbarUpdate = DateTime.Now;

            foreach (var b in _menuStrip.Items.OfType<ToolStripButton>())
            {
                if (b.Text == "Slant Range")
                {
                    b.Checked = _owner.SlantRangeCorrection;
                }
                if (b.Text == "Speed correction")
                {
                    b.Checked = _owner.SpeedCorrection;
                }
        
                if (b.Text == "Eventing")
                {
                    b.Checked = _owner.ManualEventing;
                }
                if (b.Text == "ATR")
                {
                    b.Checked = _owner.AtrEventing;
                }
                if (b.Text == "Zoom")
                {
                    b.Checked = _owner.ZoomEnabled;
                }
                if (b.Text == "Tool")
                {
                    b.Checked = _owner.ClassifierTool;
                }
            }
        }


        public Rectangle GetGLBounds()
        {
            return _glControl.Bounds;
        }

        /// <summary>
        /// Ranges of zero or below are ignored and the ruler keeps its previous range; for example,
        /// SetRange(0) changes nothing, while SetRange(50) sets 50.
        /// </summary>
        public void SetRange(int range_m)
        {
            if (range_m > 0)
            {
                _rulerControl.Range = range_m;
            }
        }

        private void OnZoomButton(object sender, EventArgs e)
        {
            ToolStripButton ztsb = (ToolStripButton)sender;
            ztsb.Checked = !ztsb.Checked;
            _owner.ZoomEnabled = ztsb.Checked;
        }
        private void OnEventingButton(object sender, EventArgs e)
        {
            ToolStripButton ztsb = (ToolStripButton)sender;
            ztsb.Checked = !ztsb.Checked;
            _owner.ManualEventing = ztsb.Checked;
        }
        /// <summary>
        /// Setup steps run only when switching ATR on, that is, when the button was unchecked
        /// before the click. The new state is then pushed to the host in both directions.
        /// </summary>
        private void OnAtrButton(object sender, EventArgs e)
        {
            ToolStripButton ztsb = (ToolStripButton)sender;
            if (!ztsb.Checked)
            {
                _owner.MachineLearningSetupSteps();
            }
            ztsb.Checked = !ztsb.Checked;
            _owner.AtrEventing = ztsb.Checked;
            _owner.SetAtrOnHost();
        }

        /// <summary>
        /// This button does not toggle: its check mirrors the classifier view's visibility at click
        /// time, and the owner flag is always set to true.
        /// </summary>
        private void OnToolButton(object sender, EventArgs e)
        {
            ToolStripButton ztsb = (ToolStripButton)sender;
            ztsb.Checked = GlobalSingleton.MF.ClassifierToolView.Visible;
            _owner.ClassifierTool = true;
        }

        private void OnSpeedCorrectionButton(object sender, EventArgs e)
        {
            ToolStripButton ztsb = (ToolStripButton)sender;
            ztsb.Checked = !ztsb.Checked;
            _owner.SpeedCorrection = ztsb.Checked;
        }
        private void OnSlantRangeButton(object sender, EventArgs e)
        {
            ToolStripButton ztsb = (ToolStripButton)sender;
            ztsb.Checked = !ztsb.Checked;
            _owner.SlantRangeCorrection = ztsb.Checked;
        }

        /// <summary>
        /// The two handlers mirror each other: one multiplies the owner's position by 100 for the
        /// camera's _cm target, and the other divides the camera target by 100 before handing it to
        /// the owner.
        /// </summary>
        private void On3Dgoto(object sender, EventArgs e)
        {
            GlobalSingleton.setCameraTarget(_owner.GetCenterOfWaterfall3DPosition() * 100);
        }
        private void OnGoto3D(object sender, EventArgs e)
        {
            Alvetro.Common.MGeometry.EVector3D position = GlobalSingleton.glp?.Camera.TargetENZ_cm;
            if (position != null)
            {
                _owner?.SetPosition(position / 100);
            }
        }

        public override ESelectable getOwner()
        {
            return _owner;
        }
        /// <summary>
        /// The persist string ties the saved dock layout entry to this form's owner.
        /// </summary>
        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The copy carries identical values, and its coordinates are not translated.
            MouseEventArgs loc = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            _owner.On3DMouseMove(loc);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Selection happens before the owner handles the release.
            if (e.Button == MouseButtons.Left) GlobalSingleton.DataModel.Select(_owner);
            _owner.On3DMouseUp(e);
        }

        public void showToolbar(bool show)
        {
            this.toolStripContainer1.TopToolStripPanel.Visible = show;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            _owner.OnKeyDown(e);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _owner.On3DMouseDown(e);
        }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            _owner.On3DScroll(e);
        }

        /// <summary>
        /// Maps one pixel row to one scan; for example, 40 pixels from the top gives scan 40.
        /// </summary>
        public int GetScanNumber(int pixelsFromTop)
        {
            return pixelsFromTop;
        }

        public bool MouseOverGL()
        {
            // The screen cursor position is converted into GL client coordinates, so the ruler and
            // toolbar areas count as outside.
            if (_glControl.ClientRectangle.Contains(_glControl.PointToClient(Cursor.Position)))
            {
                return true;
            }
            return false;
        }
    }
}
