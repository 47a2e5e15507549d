/*
 * Pairs an A and a B channel under a Guid and forwards GUI, grid, XML and string calls to both, A
 * first. The parameterless constructor leaves Id empty and both channels null, so Deserialize must
 * run before any other call on such an instance.
 */
using static SelroNor.AutoControl;
using SelroNor;
using System;
using System.Xml.Linq;

namespace NaviModel.Perio.Channel_Information
{
    class ChannelSettings
    {
        public Guid Id 
        { 
            get; 
            set; 
        }

        public Channel ChannelA 
        { 
            get; 
            set; 
        }

        public Channel ChannelB 
        { 
            get; 
            set; 
        }

        public ChannelSettings(Channel channelA, Channel channelB)
        {
            // Each construction makes a new Id; Deserialize does not read or restore an Id.
            Id = Guid.NewGuid();
            ChannelA = channelA;
            ChannelB = channelB;
        }

        public ChannelSettings() { }

        public void ExposeGui(Handler handler)
        {
            ChannelA.ExposeGui(handler);
            ChannelB.ExposeGui(handler);
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            ChannelA.GetDynamicGrid(dgc);
            ChannelB.GetDynamicGrid(dgc);
        }

        public XElement Serialize()
        {
            return new XElement("Channel_Settings", ChannelA.Serialize(), ChannelB.Serialize());
        }

        public void Deserialize(XElement channelSettingsRoot)
        {
            // Recreated with the names "A" and "B" so they match the "Channel_A" and "Channel_B"
            // tags written by Channel.Serialize.
            ChannelA = new Channel("A");
            ChannelA.Deserialize(channelSettingsRoot.Element("Channel_A"));

            ChannelB = new Channel("B");
            ChannelB.Deserialize(channelSettingsRoot.Element("Channel_B"));
        }

        public override string ToString()
        {
            // Gives eight comma-separated numbers: A's four, then B's four.
            return $"{ChannelA},{ChannelB}";
        }
    }

}
