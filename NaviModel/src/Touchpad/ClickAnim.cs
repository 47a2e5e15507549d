/*
 * Fades a widget color from a "clicked" color back to its normal color over the next three color
 * requests after a tap.
 */
using System;
using System.Drawing;
using Alvetro.Common.MGeometry;

namespace NaviModel.Touchpad
{
    public class clickanim
    {
        private static int numframes = 3;
        private int cnt;

        /// <summary>
        /// Restarts the fade; a second tap during a fade begins again at full strength.
        /// </summary>
        public void onClick()
        {
            cnt = numframes;
        }

        /// <summary>
        /// Each call with a fade in progress consumes one frame: with three frames the weights are
        /// 1, 2/3 and 1/3, and after that the normal color comes back unchanged. The two colors are
        /// mixed linearly and rounded back into an RGB color.
        /// </summary>
        public Color getClickedColor(Color clicked, Color normal)
        {
            if (cnt == 0)
                return normal;
            double t = 1.0 * cnt / numframes;
            cnt--;
            EVector3D c1 = new EVector3D(clicked.ToArgb());
            EVector3D c2 = new EVector3D(normal.ToArgb());
            EVector3D mix = (c1 - c2) * t + c2;
            return Color.FromArgb((int)Math.Round(mix.x), (int)Math.Round(mix.y), (int)Math.Round(mix.z));
        }
    }
}
