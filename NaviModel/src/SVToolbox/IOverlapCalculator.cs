/*
 * Overlap test for two IOverlapItem blocks that returns a bool and outputs the intersections as
 * lists of EVector2D point lists, together with a centroid.
 */
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;
using System.Collections.Generic;

namespace NaviModel.SVToolbox
{
    public interface IOverlapCalculator
    {
        bool ItemsAreOverlapping(IOverlapItem blockA, IOverlapItem blockB, out List<List<EVector2D>> intersectionList, out EVector2D centroid);
    }
}
