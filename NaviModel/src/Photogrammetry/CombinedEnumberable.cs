/*
 * Merges two point sources into one lazy sequence. It first yields the position of every landmark
 * of a SLAM map as an EVector3D, then the points the database point cloud returns. The second part
 * is skipped when the cloud yields null, and nothing runs until the sequence is enumerated.
 */
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud.Database;
using SLAMBridge;
using System.Collections.Generic;

namespace NaviModel.Photogrammetry
{
    public class CombinedEnumberable
    {
        private SLAMMap inputMap;
        private DatabasePointcloud inputPC;

        public CombinedEnumberable(SLAMMap map, DatabasePointcloud pc)
        {
            this.inputMap = map;
            this.inputPC = pc;
        }

        public IEnumerable<EVector3D> getPoints()
        {
            // Landmarks come first, in the dictionary's own value order.
            foreach (var l in inputMap.landmarks.Values)
            {
                yield return new EVector3D(l.p_0);
            }

            var e = inputPC.GetPoints_IEnumerable(out Dictionary<string, List<int>> mask, 1);
            if (e != null)
            {
                foreach (var pick in e)
                {
                    yield return pick;
                }
            }
        }
    }
}
