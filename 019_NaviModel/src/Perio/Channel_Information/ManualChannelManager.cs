using System;

namespace NaviModel.Perio.Channel_Information
{
    /// <summary>
    /// Manual mode: never assigns slots, and Free always reports failure.
    /// </summary>
    class ManualChannelManager : IChannelManager
    {
		public ChannelSettings Get(Guid buoyId)
        {
            return null;
        }

        public FreeResultType Free(Guid buoyId)
        {
            return FreeResultType.FailedToRemove;
        }

        public void Update(SlotSettings newSettings)
        {
            
        }
    }
}
