/*
 * Describes one runline element: KP conversion and comparison, length, finalisation, partitioning
 * into points or boxes, its bounding box, and creation of a parallel copy at an offset.
 */
using System.Collections.Generic;

using Alvetro.Common.MGeometry;

namespace Alvetro.GeneralObject
{
    public interface IRunlineAtom : IKpProvider, IKpComparable
    {
        #region Methods

        int ID { set; }
        double Length { get; }

        void Finalise(bool inverted);
        void Partition(List<ParamPoint3D> poiList, double maxDeviation);
        void Partition(List<EBoundingBox> boxList);
        EBoundingBox BoundingBox();
        BaseObject createParallel(double dol_m);

        #endregion
    }
}
