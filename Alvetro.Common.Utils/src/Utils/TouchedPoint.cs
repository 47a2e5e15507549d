using System.Collections.Generic;

namespace Alvetro.Common.Utils.Utils {
	
    /// <summary> A touched point. </summary>
    public class TouchedPoint {
        /// <summary> The x coordinate of the point that has been touched (on screen) </summary>
        public double x;
        /// <summary> The y coordinate of the point that has been touched (on screen) </summary>
        public double y;
        /// <summary> The z coordinate of the point that has been touched. </summary>
        public double z;
        /// <summary> The original hoverText of the point that was touched in the same format used for regular point hit testing. </summary>
        public Dictionary<string, string> hoverText;

        /// <summary> Constructor. </summary>
        /// <param name="x">        The x coordinate. </param>
        /// <param name="y">        The y coordinate. </param>
        /// <param name="z">        The z coordinate. </param>
        /// <param name="hoverText">The hover text. </param>
        public TouchedPoint(double x, double y, double z, Dictionary<string, string> hoverText) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.hoverText = hoverText;
        }
    }
}
