using IDL.ALVETRO.VSLAM;
using System.Collections.Concurrent;

namespace SLAMBridge
{
    /// <summary>
    /// Receives messages on MapUpdate topic and forwards them to users (using events)
    /// </summary>
    internal class MapUpdateProvider : BaseSLAMProvider<MapUpdate>, IMapUpdateProvider
    {
        /// <summary>
        /// Invoked on the provider's worker thread for each dequeued map update.
        /// </summary>
        public event MapUpdateEventHandler OnMapUpdateReceived;
        protected override void DoWork(MapUpdate mapUpdate)
        {
            OnMapUpdateReceived?.Invoke(mapUpdate);
        }
    }
}
