/*
 * Runs over points, feeding an IPointEater and reporting progress, and returns a string.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public interface IPointIterator
    {
        string run(progressCallback cb, IPointEater writer);
    }
}
