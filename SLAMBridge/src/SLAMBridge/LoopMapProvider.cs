using IDL.ALVETRO.VSLAM;

namespace SLAMBridge
{
    /// <summary>
    /// Receives messages on LoopUpdate topic and forwards them to users (using events)
    /// </summary>
    internal class LoopMapProvider : BaseSLAMProvider<LoopUpdate>, ILoopMapProvider
    {
        /// <summary>
        /// Invoked on the provider's worker thread in the order the updates were enqueued.
        /// </summary>
        public event LoopUpdateEventHandler OnLoopUpdateReceived;

        protected override void DoWork(LoopUpdate data)
        {
            OnLoopUpdateReceived?.Invoke(data);
        }

    }
}
