/*
 * Helpers that mirror transforms and landmarks across the z axis.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.Photogrammetry
{
    internal static class TransformationHelper
    {
        public static EMatrix FlipZ(double[] H_frame_0_array)
        {
            EMatrix.InitDiag scale = new EMatrix.InitDiag(4);
            scale.Add(1);
            scale.Add(1);
            scale.Add(-1);
            scale.Add(1);
            var flip = (EMatrix)scale;

            EMatrix mat = new EMatrix(4, 4, H_frame_0_array);
            // Conjugating by diag(1,1,-1,1) negates the entries with exactly one z index,
            // including z translation, and keeps the z-z entry.
            return flip * mat * flip;
        }

        public static void FlipZ(IDL.ALVETRO.VSLAM.Landmark_t landmark)
        {
            landmark.z(-landmark.z());
        }

    }
}
