/*
 * Holds one point as public fields: doubles x, y and z, a float i and a Color c.
 */
using System.Drawing;

namespace NaviModel {
    public class iteratept {
        public double x, y, z;
        public float i;
        public Color c;
    }
}
