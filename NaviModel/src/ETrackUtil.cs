using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GDAL;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Runline;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel {
    /// <summary>
    /// Contains helper functions for managing the Track
    /// Currently broken out as a separate function so the tracks can be simplified when large or refactored when needed
    /// </summary>
    public class ETrackUtil {
        /// <summary>
        /// Helper function for simplifying large tracks for visualization and decrease opengl workload
        /// </summary>
        /// <param name="q"> track to be simplified </param>
        /// <param name="d_m"> minimum horizontal distance between kept records, in meters </param>
        /// <returns> simplified list of track records </returns>
        public static List<TrackRecord> simplify(List<TrackRecord> q, double d_m) {
            // Track coordinates are stored in centimeters, so d_m is scaled by 100 before
            // squaring. Example: d_m = 2 gives 200 cm and a threshold of 40000.
            double maxDistanceSquared = d_m * 100.0 * (d_m * 100.0);
            List<TrackRecord> result = new List<TrackRecord>();
            // Throws on an empty list. The first record is always kept.
            result.Add(q[0]);
            int lastIdx = q.Count - 1;
            for (int i = 1; i < q.Count; i++) {
                TrackRecord t = q[i];
                // Distance is measured from the last kept record, not the previous one, so slow
                // drift still gets sampled. The final record is always kept so the track keeps its
                // end point.
                if (i == lastIdx || t.squaredHorizontalDistance(result.Last()) > maxDistanceSquared) {
                    result.Add(t);
                }
            }
            return result;
        }

        /// <summary>
        /// Helper function for testing if track is chronologically sorted by time
        /// </summary>
        /// <param name="v"> track to be tested </param>
        /// <returns> returns true if the track is sorted </returns>
        public static bool isSorted(List<TrackRecord> v) {
            for (int i = 1; i < v.Count; i++) {
                // Equal times count as sorted. Empty and single-record lists return true.
                if (v[i - 1].time > v[i].time) {
                    return false;
                }
            }
            return true;
        }

    }
}
