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

        /// <summary>The manager as XML (the program's own layout): only its mode, manual holding no channels.</summary>
        public System.Xml.Linq.XElement Serialize()
        {
            return new System.Xml.Linq.XElement("ChannelManager", new System.Xml.Linq.XAttribute("Mode", "Manual"));
        }
    }
}
