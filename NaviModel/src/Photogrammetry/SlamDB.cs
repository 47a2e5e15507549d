using System;
using System.Threading;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud.Database;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// The database point cloud that the SLAM landmarks are written into while a survey runs; shown
    /// and saved as any database point cloud.
    /// </summary>
    public class SlamDB : DatabasePointcloud
    {
        public SlamDB(string databaseDir, string pcName, Func<bool> databaseFinished, CancellationTokenSource cancelPipelineToken)
            : base(databaseDir, pcName, databaseFinished, cancelPipelineToken)
        {
        }

        /// <summary>
        /// Places the landmarks (metres, SLAM frame) in the world: the transform's rotation and
        /// translation become the point cloud's drawing rotation and translation.
        /// </summary>
        public void SetWorldTransformation(SE3.TF H_0_world)
        {
            var d = GetDrawInfoNodes;
            new EMatrix3D(H_0_world.rot).calcRotationDEG(out double roll, out double pitch, out double gyro);
            d.RotationX_deg = (float)pitch;
            d.RotationY_deg = (float)roll;
            d.RotationZ_deg = (float)gyro;
            var pos = H_0_world.pos;
            d.TranslationX_cm = pos[0, 0] * 100;
            d.TranslationY_cm = pos[1, 0] * 100;
            d.TranslationZ_cm = pos[2, 0] * 100;
        }
    }
}
