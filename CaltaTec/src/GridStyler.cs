/*
 * Switches GL line colour and width between three grid styles and skips the GL calls when the
 * requested style is already current.
 */
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace CaltaTec {
    public class GridStyler {
        public static Color minor = Color.FromArgb(30, 255, 255, 255);
        public static Color major = Color.FromArgb(100, 255, 255, 255);
        public static double max_ticks = 12;
        /// <summary>
        /// -1 matches no style, so the first setStyle call always applies.
        /// </summary>
        private int style = -1;
        public void setStyle(int i) {
            if (i == style) {
                return;
            }
            if (i == 0) {
                eGl.glColor(minor);
                eGl.LineWidth(1);
            }
            if (i == 1) {
                eGl.glColor(major);
                eGl.LineWidth(1);
            }
            if (i == 2) {
                eGl.glColor(Color.FromArgb(255, 255, 255));
                eGl.LineWidth(1);
            }
            // Values other than 0 to 2 change no GL state but are still cached.
            style = i;
        }
    }
}
