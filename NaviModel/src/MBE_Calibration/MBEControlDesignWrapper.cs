/*
 * Wraps one control in a padded, docked panel so that, while the owning MBEControlPanel is in a
 * design move or resize mode, the user can drag, resize, anchor or remove it. The constructor
 * sizes the wrapper around the control, fitting a GroupBox to its children first, then applies
 * design styling and adds anchor checkboxes to the context menu. Mouse down records a grab point
 * and registers the wrapper through SetChangeControl, mouse move passes a position or delta to the
 * parent's ChangeControl, and mouse up clears both. kill drops the parent, control and metadata
 * references.
 */
using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace NaviModel.MBE_Calibration
{
    public partial class MBEControlDesignWrapper : UserControl
    {
        /// <summary>
        /// The wrapper is iBorderDouble wider and taller than the wrapped control, which sits
        /// iBorder in from the top-left corner.
        /// </summary>
        private const int iBorder = 5;
        private const int iBorderDouble = 11;
        private MBEControlPanel m_Parent;
        /// <summary>
        /// Grab point in panel coordinates, set on mouse down; in resize mode it is replaced on
        /// each move so deltas are incremental.
        /// </summary>
        private Point m_ClickMovePoint = new Point(0, 0);
        private bool InDesignMode => m_Parent.InDesignMoveMode || m_Parent.InDesignResizeMode;
        /// <summary>
        /// Set on mouse down in design mode and cleared on mouse up; the move handler acts only
        /// while it is set.
        /// </summary>
        public bool IsChanging = false;

        /// <summary>
        /// Original back color of the wrapped control, restored in design mode because leaving
        /// design mode sets it to Transparent.
        /// </summary>
        private Color backColor;
        public List<string> vMeta = new List<string>();
        private Control wrappedCtrl;


        /// <summary>
        /// These flags mirror the anchor checkboxes in the context menu and start false, matching
        /// the unchecked boxes.
        /// </summary>
        private bool AnchorLeft = false;
        private bool AnchorRight = false;
        private bool AnchorTop = false;
        private bool AnchorBottom = false;

        public MBEControlDesignWrapper(System.Windows.Forms.Control ctrl, MBEControlPanel parent)
        {

            // With a null control the constructor returns before InitializeComponent, leaving
            // panel1, m_Parent and wrappedCtrl null.
            if(ctrl == null)
            {
                return;
            }
            wrappedCtrl = ctrl;
            if (ctrl.Tag != null)
            {
                vMeta.Add(ctrl.Tag.ToString());    
            }
            backColor = ctrl.BackColor;
            m_Parent = parent;
            // Must run before panel1 and contextMenuStrip1 are used below.
            InitializeComponent();
            panel1.Controls.Add(ctrl);
            if ((ctrl as GroupBox) == null)
            {
                ctrl.BringToFront();
            }
            else
            {
                // The GroupBox is sized to reach past its farthest child plus iBorder; children at
                // (10,20) 50x30 and (5,60) 40x20 give 65x55 after the first and 65x85 after the
                // second.
                ctrl.AutoSize = false;
                Size s = new Size(0, 0);
                foreach (Control c in ctrl.Controls.OfType<Control>())
                {
                    if (c.Location.X + c.Width > s.Width)
                    {
                        s.Width = c.Location.X + c.Width + iBorder;
                    }
                    if (c.Location.Y + c.Height > s.Height)
                    {
                        s.Height = c.Location.Y + c.Height + iBorder;
                    }
                }
                ctrl.Size = s;
            }
            // A 65x85 control gives a 76x96 wrapper.
            Size = new Size(ctrl.Size.Width + iBorderDouble, ctrl.Size.Height + iBorderDouble);
            ctrl.Location = new Point(iBorder, iBorder);
            // Anchoring on all four sides makes the control stretch with the wrapper when it is
            // resized.
            ctrl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right); ;

            // The false call resets styling; the second call turns design styling on only when the
            // parent is in move mode.
            SetDesignMode(false);
            SetDesignMode(m_Parent.InDesignMoveMode);
            AnchorMenu();
           
        }

        /// <summary>
        /// Appends four hosted checkboxes after the Remove item and separator; each updates its
        /// flag and rebuilds the anchor.
        /// </summary>
        private void AnchorMenu()
        {
           
            CheckBox cbLeft = new CheckBox { Text = "Anchor to Left Side" };
            cbLeft.BackColor = Color.Transparent;
            cbLeft.CheckStateChanged += (s, ex) => {
                AnchorLeft = cbLeft.Checked;
                SetAnchor();
            };
            ToolStripControlHost toolStripControlHost2 = new ToolStripControlHost(cbLeft);
            contextMenuStrip1.Items.Add(toolStripControlHost2);

            CheckBox cbRight = new CheckBox { Text = "Anchor to Right Side" };
            cbRight.BackColor = Color.Transparent;
            cbRight.CheckStateChanged += (s, ex) => {
                AnchorRight = cbRight.Checked;
                SetAnchor();
            };
            ToolStripControlHost toolStripControlHost3 = new ToolStripControlHost(cbRight);
            contextMenuStrip1.Items.Add(toolStripControlHost3);

            CheckBox cbTop = new CheckBox { Text = "Anchor to Top" };
            cbTop.BackColor = Color.Transparent;
            cbTop.CheckStateChanged += (s, ex) => {
                AnchorTop = cbTop.Checked;
                SetAnchor();
            };
            ToolStripControlHost toolStripControlHost4 = new ToolStripControlHost(cbTop);
            contextMenuStrip1.Items.Add(toolStripControlHost4);

            CheckBox cbBottom = new CheckBox { Text = "Anchor to Bottom" };
            cbBottom.BackColor = Color.Transparent;
            cbBottom.CheckStateChanged += (s, ex) => {
                AnchorBottom = cbBottom.Checked;
                SetAnchor();
            };
            ToolStripControlHost toolStripControlHost5 = new ToolStripControlHost(cbBottom);
            contextMenuStrip1.Items.Add(toolStripControlHost5);
        }
        /// <summary>
        /// Rebuilding from None lets an unchecked side drop out; it anchors the wrapper itself, not
        /// the wrapped control.
        /// </summary>
        private void SetAnchor()
        {
            Anchor = AnchorStyles.None;
            if (AnchorLeft)
            {
                Anchor = Anchor | AnchorStyles.Left;
            }
            if (AnchorRight)
            {
                Anchor = Anchor | AnchorStyles.Right;
            }
            if (AnchorTop)
            {
                Anchor = Anchor | AnchorStyles.Top;
            }
            if (AnchorBottom)
            {
                Anchor = Anchor | AnchorStyles.Bottom;
            }
        }
       
        /// <summary>
        /// Declared with new, so only calls through the wrapper's own type reach this version.
        /// </summary>
        public new void BringToFront()
        {
            base.BringToFront();
            if (wrappedCtrl is GroupBox)
            {
                (wrappedCtrl as GroupBox).AutoSize = false;
            }
        }
       
        /// <summary>
        /// Asks the main form for a fresh control of the given type.
        /// </summary>
        public Control GetCtrlFromType(MBE_Calibration_MainWindow.ControlsToUse type)
        {
            return m_Parent.m_MainForm.GetControl(type, false, null);
        }
        /// <summary>
        /// Checks run top to bottom and the first match wins; TextBox maps to Log and any unmatched
        /// control falls back to CheckBox.
        /// </summary>
        public static MBE_Calibration_MainWindow.ControlsToUse GetTypeFromCtrl(Control ctrl)
        {
            if (ctrl is FileGroupBox)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.Files;
            }
            if (ctrl is HeaderGroupBox)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.Headers;
            }
            if (ctrl is CheckBox)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.CheckBox;
            }
            if (ctrl is ComboBox)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.ComboBox;
            }
            if (ctrl is PatchTestScatterPlot)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.ScatterPlot;
            }
            if (ctrl is GroupBox)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.GroupBox;
            }
            if (ctrl is Label)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.Label;
            }
            if (ctrl is TextBox)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.Log;
            }
            if (ctrl is MBESliderControl)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.Slider;
            }
            if (ctrl is PatchTestGraph)
            {
                return MBE_Calibration_MainWindow.ControlsToUse.Graph;
            }
            return MBE_Calibration_MainWindow.ControlsToUse.CheckBox;
        }

        #region Serialize
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "WrapperCtrl";
        }

        /// <summary>
        /// Each call appends the Tag string to vMeta again, so repeated calls add repeated entries.
        /// </summary>
        public Control GetWrappedControl()
        {
            if (wrappedCtrl.Tag != null)
            {
                vMeta.Add(wrappedCtrl.Tag.ToString());
            }
            return wrappedCtrl;
        }
        #endregion

        /// <summary>
        /// Sets the inner panel's location, not the wrapper's.
        /// </summary>
        public void Move(Point location)
        {
            panel1.Location = location;
        }



        /// <summary>
        /// If both modes are on, resize's LightSkyBlue wins because it is applied second.
        /// </summary>
        public void SetDesignMode(bool designMode)
        {
            if (designMode)
            {
                panel1.BorderStyle = BorderStyle.FixedSingle;
                if (m_Parent.InDesignMoveMode)
                {
                    panel1.BackColor = Color.Salmon;
                }
                if (m_Parent.InDesignResizeMode)
                {
                    panel1.BackColor = Color.LightSkyBlue;
                }
                foreach (Control item in panel1.Controls.OfType<Control>())
                {
                    item.BackColor = backColor;
                }
            }
            else
            {
                panel1.BorderStyle = BorderStyle.None;
                panel1.BackColor = Color.Transparent;
                foreach (Control item in panel1.Controls.OfType<Control>())
                {
                    try
                    {
                        // Controls that reject a transparent back color throw here; such
                        // exceptions are ignored so the remaining children are still updated.
                        item.BackColor = Color.Transparent;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Move mode sends the new wrapper position as Location plus the offset from the grab
        /// point: Location (100,50), grab (10,10), mouse (25,18) gives (115,58).
        /// </summary>
        public void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            if (InDesignMode && e.Button == MouseButtons.Left)
            {
                if (IsChanging)
                {
                    if (m_Parent.InDesignMoveMode)
                    {
                        m_Parent.ChangeControl(this, new Point(e.Location.X + Location.X - m_ClickMovePoint.X, e.Location.Y + Location.Y - m_ClickMovePoint.Y));
                    }
                    if (m_Parent.InDesignResizeMode)
                    {
                        // Resize mode sends the change since the last event and then moves the
                        // grab point: grab (10,10), mouse (13,15) sends (3,5).
                        m_Parent.ChangeControl(this, new Point(e.Location.X - m_ClickMovePoint.X, e.Location.Y - m_ClickMovePoint.Y));
                        m_ClickMovePoint = e.Location;
                    }
                }
            }
        }

        /// <summary>
        /// IsChanging is set for any button in design mode; left registers this wrapper as the one
        /// being changed, right opens the menu at the cursor's screen position.
        /// </summary>
        private void panel1_MouseDown_1(object sender, MouseEventArgs e)
        {
            if (InDesignMode)
            {
                IsChanging = true;
                if (e.Button == MouseButtons.Left)
                {
                    // GroupBox wrappers keep their z-order instead of being raised above other
                    // wrappers.
                    if (!(wrappedCtrl is GroupBox))
                    {
                        BringToFront();
                    }
                    m_ClickMovePoint = e.Location;
                    IsChanging = true;
                    m_Parent.SetChangeControl(this);

                }
                if (e.Button == MouseButtons.Right)
                {
                    contextMenuStrip1.Show(Cursor.Position);
                }
            }
        }

        /// <summary>
        /// Runs even outside design mode, always clearing the grab point and the parent's change
        /// target.
        /// </summary>
        private void panel1_MouseUp(object sender, MouseEventArgs e)
        {
            m_ClickMovePoint = new Point(0, 0);
            IsChanging = false;
            m_Parent.SetChangeControl(null);

        }

        /// <summary>
        /// Removal is left to the parent panel.
        /// </summary>
        private void removeItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_Parent.RemoveControl(this);
        }

        /// <summary>
        /// Must be the last call on the wrapper, since most other members use m_Parent, wrappedCtrl
        /// or vMeta.
        /// </summary>
        internal void kill()
        {

            m_Parent = null;
            wrappedCtrl = null;
            vMeta.Clear();
            vMeta = null;
        }
    }

}
