/*
 * Hosts a dockable "KP Axis" window made of a toolbar over a KpAxisStripsPanel, and defines the
 * range and drawing helpers that panel uses. The window builds its controls, gives the panel a
 * back reference to itself, and forwards each toolbar click to the panel as the clicked item's
 * index. Update and selection events only invalidate the panel so it repaints, while document
 * notifications are passed on to it. KPAxisRange holds one sorted KP interval with a pen and a
 * name, and DrawParameters converts KP to pixels linearly and draws a clipped range as a bar with
 * end ticks and a length label.
 */
using Alvetro.Common.MGeometry;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Utils;
using System;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class KpAxisWindow : EDockForm
    {
        /// <summary>
        /// Static form of the persist string, so code can match a saved docking layout entry to
        /// this window without needing an instance.
        /// </summary>
        public static string s_GetPersistString()
        {
            return "KpAxisWindow";
        }
        protected override string GetPersistString()
        {
            return s_GetPersistString();
        }

        /// <summary>
        /// An interval on the KP axis with the pen used to draw it; the constructor swaps the ends
        /// if needed so kp0 is not above kp1.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("KPAxisRange: {name} ({kp0.ToString(\"F3\")} - {kp1.ToString(\"F3\")})")]
        public class KPAxisRange
        {
            private double m_kp0;
            public double kp0
            {
                get { return m_kp0; }
                set { m_kp0 = value; }
            }
            private double m_kp1;
            public double kp1
            {
                get { return m_kp1; }
                set { m_kp1 = value; }
            }

            public bool m_bCustomRange;
            public string name;
            public System.Drawing.Pen pen;

            public KPAxisRange()
            {

            }
            public KPAxisRange(double kp0, double kp1, System.Drawing.Pen p = null, string name = null)
            {
                Geometry.Sort(ref kp0, ref kp1);
                this.kp0 = kp0;
                this.kp1 = kp1;
                this.pen = p;
                this.name = name;
            }

            public override int GetHashCode()
            {
                // The hash is built from the name and both ends, while Equals compares both ends
                // and the pen by reference.
                return (name + kp0.ToString() + kp1.ToString()).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj is KPAxisRange)
                {
                    KPAxisRange oo = (KPAxisRange)obj;
                    if (this.kp0 == oo.kp0 && this.kp1 == oo.kp1 && this.pen == oo.pen)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Pairs a range with a distance value so that a list of candidates sorts by that
            /// distance alone.
            /// </summary>
            public class RngCheck : IComparable<RngCheck>
            {
                public KPAxisRange m_rng;
                public double m_d;
                public RngCheck(double d, KPAxisRange rng)
                {
                    m_rng = rng; m_d = d;
                }
                public int CompareTo(RngCheck other)
                {
                    return m_d.CompareTo(other.m_d);
                }
            } //distance to range
        }

        /// <summary>
        /// Linear KP to pixel mapping around a centre point, plus the visible KP window and
        /// vertical band that DrawRange clips and positions against.
        /// </summary>
        public class DrawParameters
        {
            public double m_dpxperkp = 100;
            public double m_dCenter_px;
            public double m_dCenter_kp;

            public double m_dkpmin;
            public double m_dkpmax;

            public int y0_px;
            public int y1_px;

            public Graphics g;
            public Font f;

            public float kp2px(double kp)
            {
                // Example: with 100 px per KP and KP 10 at 200 px, KP 10.5 maps to (0.5 * 100) +
                // 200 = 250 px; px2kp is the exact inverse.
                return (float)((kp - m_dCenter_kp) * m_dpxperkp + m_dCenter_px);
            }
            public double px2kp(double px)
            {
                return (px - m_dCenter_px) / m_dpxperkp + m_dCenter_kp;
            }

            public void DrawRange(KPAxisRange range)
            {
                // Ranges lying wholly outside the visible KP window are skipped.
                if (range.kp1 < m_dkpmin)
                    return;
                if (range.kp0 > m_dkpmax)
                    return;

                // Length is taken from the unclipped range and scaled by 1000, so a 0.25 KP range
                // gives a label value of 250.
                double sz_m = (double)Math.Round(((range.kp1 - range.kp0) * 1000));

                double d_extra = 5.0 / m_dpxperkp; //this prevents possibility of loosing range when translation from kp to px crosses intopixel
                // Clipped ends are pushed 5 px past the visible edges, 0.05 KP at 100 px per KP,
                // so rounding cannot pull an end tick inside the view.
                double kp0Ltd = m_dkpmin - d_extra;
                double kp1Ltd = m_dkpmax + d_extra;

                double kp0 = Math.Min(range.kp0, range.kp1);
                double kp1 = Math.Max(range.kp0, range.kp1);
                if (range.kp0 < kp0Ltd)
                    kp0 = kp0Ltd;
                if (range.kp1 > kp1Ltd)
                    kp1 = kp1Ltd;

                int i = (int)Math.Round(kp2px(kp0));
                int j = (int)Math.Round(kp2px(kp1));

                float midy = (int)Math.Round(((y0_px + y1_px) * 0.5));

                //Range is too small and only a line is drawn
                if (j - i < 3)
                {
                    int midx = (i + j) >> 1;
                    g.DrawLine(range.pen, midx, midy - 3, midx, midy + 3);
                    return;
                }

                SolidBrush color = new SolidBrush(range.pen.Color);

                g.FillRectangle(color, i, midy - 1, j - i, 3);
                g.DrawLine(range.pen, i, midy - 3, i, midy + 3);
                g.DrawLine(range.pen, j, midy - 3, j, midy + 3);
                // The length label is drawn only when the bar is wider than 70 px, centred
                // horizontally just above the bar's middle line.
                if (j - i > 70)
                {
                    String txt = GlobalUnitScheme.GetXYValueText(sz_m, 2, true, true) ?? "";
                    SizeF Sz = g.MeasureString(txt, f);
                    float mid_x = (i + j - Sz.Width) * 0.5f;

                    g.DrawString(txt, f, Brushes.White, mid_x, midy - Sz.Height);

                }
            }
        }

        #region Private
        public System.Windows.Forms.ToolStripButton m_FollowButton;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip m_ToolStrip;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        public KpAxisStripsPanel kpAxisStripsPanel1;
        #endregion
        public KpAxisWindow()
        {
            // InitializeComponent must run first because it creates the panel and toolbar that the
            // following lines use.
            this.InitializeComponent();

            this.Text = "KP Axis";

            MainForm.setDocking(this, DockState.DockBottom);

            kpAxisStripsPanel1.m_kpaw = this;

            // The designer adds no toolbar items, so these get indices 0 to 7 in this order, and
            // the panel's OnToolBarClicked acts on those indices; inserting or reordering items
            // changes what each click does.
            m_ToolStrip.Items.Add(new ToolStripLabel("Zoom"));
            m_ToolStrip.Items.Add(new ToolStripButton("Runline"));
            m_ToolStrip.Items.Add(new ToolStripButton("+"));
            m_ToolStrip.Items.Add(new ToolStripButton("-"));
            m_FollowButton = new ToolStripButton("Auto-centre");
            // Auto-centre starts checked and toggles itself on each click; the public field lets
            // other code read its state.
            m_FollowButton.CheckState = CheckState.Checked;
            m_FollowButton.CheckOnClick = true;
            m_ToolStrip.Items.Add(m_FollowButton);
            m_ToolStrip.Items.Add(new ToolStripButton("Show..."));
            m_ToolStrip.Items.Add(new ToolStripButton("Custom..."));
            m_ToolStrip.Items.Add(new ToolStripButton("Export.."));

            m_ToolStrip.ItemClicked += (sender, e) =>
            {
                int idx = m_ToolStrip.Items.IndexOf(e.ClickedItem);
                kpAxisStripsPanel1.OnToolBarClicked(idx);
            };
        }

        public override void OnUpdate(object param)
        {
            this.kpAxisStripsPanel1.Invalidate();
        }

        public override void OnSelect(ESelectable sel)
        {
            this.kpAxisStripsPanel1.Invalidate();
        }

        public override void Notify(NotifyCode nCode, IDocument doc)
        {
            // The document is cast to DataModel, so any other document type throws an
            // InvalidCastException here.
            DataModel dm = (DataModel)doc;
            kpAxisStripsPanel1.Notify(nCode, dm);
        }

        internal void Reset()
        {
            this.kpAxisStripsPanel1.Reset();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_ToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.kpAxisStripsPanel1 = new NaviModel.KpAxisStripsPanel();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_ToolStrip
            // 
            this.m_ToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_ToolStrip.Location = new System.Drawing.Point(3, 0);
            this.m_ToolStrip.Name = "m_ToolStrip";
            this.m_ToolStrip.Size = new System.Drawing.Size(109, 25);
            this.m_ToolStrip.TabIndex = 0;
            this.m_ToolStrip.Text = "toolStrip1";
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.kpAxisStripsPanel1);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(292, 241);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(292, 266);
            this.toolStripContainer1.TabIndex = 1;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.m_ToolStrip);
            // 
            // kpAxisStripsPanel1
            // 
            this.kpAxisStripsPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kpAxisStripsPanel1.Location = new System.Drawing.Point(0, 0);
            this.kpAxisStripsPanel1.Name = "kpAxisStripsPanel1";
            this.kpAxisStripsPanel1.Size = new System.Drawing.Size(292, 241);
            this.kpAxisStripsPanel1.TabIndex = 0;
            // 
            // KpAxisWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.toolStripContainer1);
            this.HideOnClose = true;
            this.Name = "KpAxisWindow";
            this.TabText = "KP Axis";
            this.Text = "KP Axis";
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
