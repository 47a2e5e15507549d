using IDL.ALVETRO.VSLAM;

namespace SLAMBridge
{
    /// <summary>
    /// Receives messages on LiveData topic and forwards them to users (using events)
    /// </summary>
    internal class LiveDataProvider : BaseSLAMProvider<LiveData>, ILiveDataProvider
    {
        /// <summary>
        /// Invoked on the provider's worker thread, not the thread that enqueued the data.
        /// </summary>
        public event LiveDataEventHandler OnLiveDataReceived;

        protected override void DoWork(LiveData liveData)
        {
            OnLiveDataReceived?.Invoke(liveData);
        }
    }
}
