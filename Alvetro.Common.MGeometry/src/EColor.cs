/*
 * Holds a colour as four int channels with no range check; constructors set all channels from one
 * value, default A to 255 for three values, or copy another colour.
 */
namespace Alvetro.Common.MGeometry
{
    public struct EColor
    {
        public int R;
        public int G;
        public int B;
        public int A;

        /// <summary>
        /// The one value sets A as well, unlike the three-argument constructor.
        /// </summary>
        public EColor(int value)
        {
            R = value;
            G = value;
            B = value;
            A = value;
        }

        public EColor(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
            A = 255;
        }

        public EColor(int r, int g, int b, int a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public EColor(EColor col)
        {
            R = col.R;
            G = col.G;
            B = col.B;
            A = col.A;
        }
    }
}
