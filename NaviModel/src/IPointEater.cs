/*
 * Point sink: writep receives each point and done ends the stream.
 */
namespace NaviModel
{
    public interface IPointEater
    {
        void writep(iteratept p);
        void done();
    }
}
