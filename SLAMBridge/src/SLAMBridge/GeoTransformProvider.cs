using IDL.ALVETRO.VSLAM;

namespace SLAMBridge
{
    /// <summary>
    /// Receives messages on GeoTransform topic and forwards them to users (using events)
    /// </summary>

    public class GeoTransformProvider: BaseSLAMProvider<GeoTransform>,IGeoTransformProvider
    {
        /// <summary>
        /// Raised on the worker thread, one call per received message, in arrival order.
        /// </summary>
        public event IGeoTransformUpdateEventHandler GeoTransformUpdate;

        protected override void DoWork(GeoTransform data)
        {
            GeoTransformUpdate?.Invoke(data);
        }
    }
}
