/*
 * Point source giving a count and each point's x and y through ref parameters.
 */
namespace NaviModel
{
    public interface ValueProvider
    {
        int getNumPoints();
        void getXY(int i, ref double x, ref double y);
    }
}
