/*
 * Queues overlay line segments and then draws each one twice, first as a 4 px black line and then
 * as a 2 px white line, so each segment appears white with a dark outline. It also carries the
 * seafloor pen and brush and the gate depths for one paint pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NaviModel.eboss {
    public class PaintHelp {
        public Pen black;
        public Pen white;
        public Pen seafloorPen;
        public Brush seafloorBrush;
        /// <summary>
        /// Four ints per segment: x0, y0, x1, y1.
        /// </summary>
        private List<int> lines = new List<int>();
        public int gate0;
        public int gate1;

        public PaintHelp() {
            this.black = new Pen(Color.Black, 4);
            this.white = new Pen(Color.White, 2);
            var c = Color.FromArgb(15, 155, 255); // seafloor color
            seafloorPen = new Pen(c, 2);
            seafloorBrush = new SolidBrush(c);
        }

        internal void DrawLine(int x0, int y0, int x1, int y1) {
            lines.Add(x0);
            lines.Add(y0);
            lines.Add(x1);
            lines.Add(y1);
        }

        /// <summary>
        /// All black strokes go down before any white one, so where lines cross the white strokes
        /// stay on top. A drawing exception ends the pass without a message.
        /// </summary>
        public void paint(Graphics g) {
            try {
                for (int i = 0; i < lines.Count; i += 4) {
                    g.DrawLine(black, lines[i + 0], lines[i + 1], lines[i + 2], lines[i + 3]);
                }
                for (int i = 0; i < lines.Count; i += 4) {
                    g.DrawLine(white, lines[i + 0], lines[i + 1], lines[i + 2], lines[i + 3]);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Only the seafloor pen and brush are disposed here.
        /// </summary>
        public void dispose() {
            seafloorPen.Dispose();
            seafloorBrush.Dispose();
        }
    }
}
