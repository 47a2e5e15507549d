/*
 * Hosts MBEControlDesignWrapper children in a dockable document panel and lets the user switch a
 * move or resize design mode from a right-click menu. It also saves and restores its own size,
 * location, dock state and anchor through ESerializer. The menu handlers keep the two mode flags
 * from both being set and push the combined state to every child. Callers store a target with
 * SetChangeControl, then call ChangeControl to apply a move or resize. kill drops the main form
 * and stored target references.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace NaviModel.MBE_Calibration
{
    public class MBEControlPanel : EDockForm, ESerializable
    {
        public MBE_Calibration_MainWindow m_MainForm = null;
        public bool InDesignMoveMode = false;
        public bool InDesignResizeMode = false;
        MBEControlDesignWrapper changingControl = null;
        private System.ComponentModel.IContainer components = null;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem designMoveModeToolStripMenuItem;
        private ToolStripMenuItem designResizeModeToolStripMenuItem;

        public MBEControlPanel(MBE_Calibration_MainWindow mainForm)
        {
            m_MainForm = mainForm;
            InitializeComponent();

            // Runs after InitializeComponent, so it overrides the designer's true. Closing the
            // panel then closes it rather than hiding it.
            HideOnClose = false;
            DockAreas |= WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Document;
        }
        /// <summary>
        /// Returned as the key that dock layout persistence uses to recognize this panel when a
        /// saved layout is reloaded.
        /// </summary>
        protected override string GetPersistString()
        {
            return "ControlPanel";
        }

        private void MBEControlPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                contextMenuStrip1.Show(Cursor.Position);
        }
        /// <summary>
        /// The current values go into locals passed by ref, so one method serves both directions.
        /// Saving writes them out; loading replaces them with stored values or the given defaults,
        /// which are applied below only when loading.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            Size sviews = Size;
            Point pviews = Location;
            var stateviews = this.DockState;
            AnchorStyles style = Anchor;

            ser.SerializeSize(ref sviews, "Size", new Size(1, 1));
            ser.SerializePoint(ref pviews, "Location", new Point(0, 0));
            ser.SerializeEnum(ref stateviews, "DockState", WeifenLuo.WinFormsUI.Docking.DockState.Float);
            ser.SerializeEnum(ref style, "Anchor", AnchorStyles.Top | AnchorStyles.Left);
            // Removing before adding keeps the handler attached once, even when Serialize runs
            // repeatedly.
            DockStateChanged -= MBEControlPanel_DockStateChanged;
            DockStateChanged += MBEControlPanel_DockStateChanged;

            if (ser.IsLoading())
            {
                Size = sviews;
                Location = pviews;
                DockState = stateviews;
                Anchor = style;
            }
        }

        private void MBEControlPanel_DockStateChanged(object sender, EventArgs e)
        {
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "Control";
        }

        private void MoveControl(MBEControlDesignWrapper sender, Point location)
        {
            if (sender != null)
            {
                sender.Location = location;
            }
        }

        /// <summary>
        /// location is a delta, not a position. For example, a 100x50 control with (10, -5) becomes
        /// 110x45.
        /// </summary>
        private void ResizeControl(MBEControlDesignWrapper sender, Point location)
        {
            if (sender != null)
            {
                sender.Size = new Size(sender.Size.Width + location.X, sender.Size.Height + location.Y);
            }
        }

        /// <summary>
        /// Move uses the control stored by SetChangeControl and ignores ctrl, setting its Location
        /// to p. Resize uses ctrl and adds p to its size. Both flags are tested, so both actions
        /// would run if both were set.
        /// </summary>
        public void ChangeControl(MBEControlDesignWrapper ctrl, Point p)
        {
            if (InDesignMoveMode)
            {
                MoveControl(changingControl, p);
            }
            if (InDesignResizeMode)
            {
                ResizeControl(ctrl, p);
            }
        }

        public void SetChangeControl(MBEControlDesignWrapper ctrl)
        {
            changingControl = ctrl;
        }

        public MBEControlDesignWrapper GetChangeControl()
        {
            return changingControl;
        }

        /// <summary>
        /// Taken out of Controls first, so GetChildren no longer returns it once it is disposed.
        /// </summary>
        public void RemoveControl(MBEControlDesignWrapper ctrl)
        {
            Controls.Remove(ctrl);
            ctrl.Dispose();
        }

        private void designModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // CheckOnClick has already toggled Checked when Click fires, so it holds the new
            // state. Turning move on turns resize off.
            InDesignMoveMode = designMoveModeToolStripMenuItem.Checked;
            InDesignResizeMode = false;
            designResizeModeToolStripMenuItem.Checked = false;
            foreach (MBEControlDesignWrapper child in GetChildren())
                child.SetDesignMode(InDesignResizeMode || InDesignMoveMode);
        }

        private void designResizeModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InDesignResizeMode = designResizeModeToolStripMenuItem.Checked;
            InDesignMoveMode = false;
            designMoveModeToolStripMenuItem.Checked = false;
            foreach (MBEControlDesignWrapper child in GetChildren())
                child.SetDesignMode(InDesignResizeMode || InDesignMoveMode);
        }

        public IEnumerable<MBEControlDesignWrapper> GetChildren()
        {
            return Controls.OfType<MBEControlDesignWrapper>();
        }

        /// <summary>
        /// Only clears references; nothing is disposed here.
        /// </summary>
        internal void kill()
        {
            m_MainForm = null;
            changingControl = null;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the context menu, so disposing it also releases the menu.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.designMoveModeToolStripMenuItem = new ToolStripMenuItem();
            this.designResizeModeToolStripMenuItem = new ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.designMoveModeToolStripMenuItem,
            this.designResizeModeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(180, 48);
            // 
            // designMoveModeToolStripMenuItem
            // 
            this.designMoveModeToolStripMenuItem.CheckOnClick = true;
            this.designMoveModeToolStripMenuItem.Name = "designMoveModeToolStripMenuItem";
            this.designMoveModeToolStripMenuItem.Size = new Size(179, 22);
            this.designMoveModeToolStripMenuItem.Text = "Design Move Mode";
            this.designMoveModeToolStripMenuItem.Click += new EventHandler(this.designModeToolStripMenuItem_Click);
            // 
            // designResizeModeToolStripMenuItem
            // 
            this.designResizeModeToolStripMenuItem.CheckOnClick = true;
            this.designResizeModeToolStripMenuItem.Name = "designResizeModeToolStripMenuItem";
            this.designResizeModeToolStripMenuItem.Size = new Size(179, 22);
            this.designResizeModeToolStripMenuItem.Text = "Design Resize Mode";
            this.designResizeModeToolStripMenuItem.Click += new EventHandler(this.designResizeModeToolStripMenuItem_Click);
            // 
            // MBEControlPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(587, 276);
            this.HideOnClose = true;
            this.Name = "MBEControlPanel";
            this.MouseDown += new MouseEventHandler(this.MBEControlPanel_MouseDown);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
