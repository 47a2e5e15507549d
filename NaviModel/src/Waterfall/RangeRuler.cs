/*
 * Draws a horizontal ruler whose zero sits at the control's center, with values rising to Range
 * toward both the left and right edges. A timer redraws it every 50 ms, and each paint picks a
 * tick step, then draws tick lines and labels that mirror each other around the center.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Alvetro.Common.MGeometry;

namespace NaviModel.Waterfall
{
    public class RangeRuler : UserControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The value shown at both edges; each paint reads it once.
        /// </summary>
        public int Range = 100;
        

        public RangeRuler()
        {
            InitializeComponent();

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Because of this periodic repaint, a changed Range shows up within about 50 ms
            // without the caller invalidating.
            Timer tmr = new Timer() { Interval = 50 };
            tmr.Tick += (sender, args) => { Invalidate(); };
            tmr.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            int range = Range;
            Font font = SystemFonts.MenuFont;

            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Brush backBrush = SystemBrushes.ButtonHighlight;
            Pen linePen = SystemPens.MenuText;
            Brush fontBrush = SystemBrushes.MenuText;


            // CLEAR
            g.FillRectangle(backBrush, ClientRectangle);

            // Half the width, which is both the center x and the pixel span of 0..range on each
            // side.
            int width = Bounds.Width / 2;

            int numPoints = width / 150;
            // Example: a control 600 wide gives width 300, numPoints 2, and passes 100/2 = 50 when
            // Range is 100.
            int step = (int)Geometry.FindNiceStep((float)range / (float)numPoints, 1d);

            // A step of zero would never advance the loop below.
            if (step <= 0)
                step = 1;

            for (int i = 0; i <= range; i += step)
            {
                // With width 300 and range 100, i = 50 gives x = 150, so the lines fall at 450 and
                // 150.
                float x = ((float)width / (float)range) * i;
                string text = i.ToString("F0");
                SizeF txtSize = g.MeasureString(text, font);
                g.DrawLine(linePen, x + width, 0, x + width, Bounds.Height);
                // The label is shifted left by its own width so it ends at the line.
                g.DrawString(text, font, fontBrush, x + width - txtSize.Width, 0);

                // Zero is drawn only once, on the center line.
                if (i > 0)
                {
                    g.DrawLine(linePen, width - x, 0, width - x, Bounds.Height);
                    g.DrawString(text, font, fontBrush, width - x, 0);
                }
            }            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
