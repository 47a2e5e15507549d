namespace Alvetro.Common.PointCloud.Helpers
{
    /// <summary>
    /// How the points of a point cloud are shown.
    /// </summary>
    public class ViewingConfiguration
    {
        /// <summary>
        /// Per-point visibility byte stored with each Data blob: 0 shown, 1 hidden (deleted).
        /// </summary>
        public enum Visibility : byte
        {
            visible = 0,
            hidden = 1
        }
    }
}
