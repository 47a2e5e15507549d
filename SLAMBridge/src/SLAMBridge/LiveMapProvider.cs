using IDL.ALVETRO.VSLAM;

namespace SLAMBridge
{
    /// <summary>
    /// Receives messages on LiveMap topic and forwards them to users (using events)
    /// </summary>
    internal class LiveMapProvider : BaseSLAMProvider<LiveMap>, ILiveMapProvider
    {
        /// <summary>
        /// Invoked on the provider's worker thread, not on the thread that enqueued the map.
        /// </summary>
        public event LiveMapEventHandler OnLiveMapReceived;

        protected override void DoWork(LiveMap liveMap)
        {
            OnLiveMapReceived?.Invoke(liveMap);
        }
    }
}
