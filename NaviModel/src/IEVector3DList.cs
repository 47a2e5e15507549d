/*
 * Minimal indexable, growable list of EVector3D points with read and write access by index.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public interface IEVector3DList
    {
        int Count { get; }
        EVector3D this[int index] { get; set; }
        void Insert(int insertIndex, EVector3D p);
        void Add(EVector3D p);
    }
}
