/*
 * Point file writer named for an open, write, close sequence, with stats and geodesy given at
 * open.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;

namespace NaviModel
{
    public interface ISomeWriter
    {
        void open(string fn, BlobStats stats, SimpleGeodesy geo);
        void writepoint(EVector3D xyz, EVector3D rgb, float intensity);
        void close(progressCallback cb);
    }
}
