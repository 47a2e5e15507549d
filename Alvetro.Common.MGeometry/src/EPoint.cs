/*
 * A mutable pair of integer coordinates, built from one value shared by both (3 gives (3, 3)),
 * separate X and Y, or another point.
 */
namespace Alvetro.Common.MGeometry
{
    public struct EPoint
    {
        public int X;

        public int Y;

        public EPoint(int value)
        {
            X = value;
            Y = value;
        }

        public EPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public EPoint(EPoint vec)
        {
            X = vec.X;
            Y = vec.Y;
        }
    }
}
