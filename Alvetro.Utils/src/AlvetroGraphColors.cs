/*
 * Hands out a fixed palette of six RGB colours in turn. The static Colors array is built from the
 * six colour properties. Each instance keeps its own position, so GetNextColor returns the colours
 * in array order and starts over after the last.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils {
    /// <summary>
    /// Static colors
    /// </summary>
    public class AlvetroGraphColors {
        public static System.Drawing.Color[] Colors = new System.Drawing.Color[] { DarkBlue, LightBlue, DarkGreen, LightGreen, Orange, Yellow };
        public static System.Drawing.Color DarkBlue => System.Drawing.Color.FromArgb(0, 91, 130);
        public static System.Drawing.Color LightBlue => System.Drawing.Color.FromArgb(0, 175, 216);
        public static System.Drawing.Color DarkGreen => System.Drawing.Color.FromArgb(45, 130, 5);
        public static System.Drawing.Color LightGreen => System.Drawing.Color.FromArgb(107, 255, 0);
        public static System.Drawing.Color Orange => System.Drawing.Color.FromArgb(255, 130, 0);
        public static System.Drawing.Color Yellow => System.Drawing.Color.FromArgb(255, 239, 0);

        private int index;
        public AlvetroGraphColors() {
            index = 0;
        }

        public System.Drawing.Color GetNextColor() {
            var color = Colors[index];
            // Wraps after the sixth entry, so the seventh call returns DarkBlue again; the modulus
            // 6 matches the length of Colors and has to change with it.
            index = (index + 1) % 6;
            return color;
        }
    }

}
