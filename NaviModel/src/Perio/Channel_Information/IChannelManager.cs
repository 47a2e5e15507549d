/*
 * Manages channels per buoy id. Get returns settings, and Free reports no taken channel, a failed
 * removal or success. The state serializes to XML.
 */
using System;
using System.Xml.Linq;

namespace NaviModel.Perio.Channel_Information
{
    public enum FreeResultType
    {
        NoTakenChannel,
        FailedToRemove,
        Success
    }

    interface IChannelManager
    {
        ChannelSettings Get(Guid buoyId);
        FreeResultType Free(Guid buoyId);
        void Update(SlotSettings newSettings);
        XElement Serialize();
    }
}
