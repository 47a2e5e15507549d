/*
 * TIN filter that maps each triangle to an integer colour.
 */
namespace NaviModel
{
    public interface ITinFilter
    {
        int getColor(Alvetro.Common.MGeometry.Triangulator.tinTriangle t);
    }
}
