/*
 * Holds one channel's start time (hour, minute and slot within the minute) and its broadcasting
 * interval. It moves these four numbers between a GUI handler, a read-only grid, XML and a
 * comma-separated string. Name only labels the GUI entries and forms the XML element name.
 * Deserialize reads the four numbers but not the name, so the name given at construction must
 * match the element being read.
 */
using static SelroNor.AutoControl;
using SelroNor;
using System.Xml.Linq;

namespace NaviModel.Perio.Channel_Information
{
    class Channel
    {
        public string Name;
        public int StartingHour;
        public int StartingMinute;
        public int StartingSlot;
        public int BroadcastingInterval;

        /// <summary>
        /// Tag names shared by Serialize and Deserialize; changing one stops existing XML from
        /// being read back.
        /// </summary>
        const string xmlStartingHour = "Starting_Hour";
        const string xmlStartingMinute = "Starting_Minute";
        const string xmlStartingSlot = "Starting_Slot";
        const string xmlBroadcastingInternal = "Broadcasting_Interval";

        /// <summary>
        /// Chains to the name-only constructor, so Name is set before the numbers.
        /// </summary>
        public Channel(string name, int startingHour, int startingMinute, int startingSlot, int broadcastingInterval) : this(name)
        {
            StartingHour = startingHour;
            StartingMinute = startingMinute;
            StartingSlot = startingSlot;
            BroadcastingInterval = broadcastingInterval;
        }

        public Channel(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A channel with all four numbers set to zero.
        /// </summary>
        public static Channel GetDefaultSettings(string name)
        {
            return new Channel(name, 0, 0, 0, 0);
        }

        /// <summary>
        /// Passes the fields by ref, so edits in the handler are written straight into this object.
        /// </summary>
        public void ExposeGui(Handler handler)
        {
            handler.Int("Starting hour channel " + Name, ref StartingHour);
            handler.Int("Starting minute channel " + Name, ref StartingMinute);
            handler.Int("Starting slot channel " + Name, ref StartingSlot);
            handler.Int("Broadcasting interval channel " + Name, ref BroadcastingInterval);
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            // SetClientObject and RestoreClientObject bracket the rows added here and must stay
            // paired.
            DynamicClientObject.SetClientObject(dgc, this);

            dgc.addCategory("Channel " + Name);
            dgc.addIntReadOnly("Starting hour", StartingHour, "", 1, "Starting hour for channel " + Name);
            dgc.addIntReadOnly("Starting minute", StartingMinute, "", 1, "Starting minute for channel " + Name);
            dgc.addIntReadOnly("Starting slot", StartingSlot, "", 1, "Starting slot for channel " + Name);
            dgc.addIntReadOnly("Broadcasting interval", BroadcastingInterval, "", 1, "Broadcasting interval for channel " + Name);

            DynamicClientObject.RestoreClientObject(dgc);
        }

        public XElement Serialize()
        {
            // The element is named "Channel_" + Name. ChannelSettings.Deserialize looks only for
            // "Channel_A" and "Channel_B", so other names are not found there.
            return new XElement("Channel_" + Name,
                new XElement(xmlStartingHour, StartingHour),
                new XElement(xmlStartingMinute, StartingMinute),
                new XElement(xmlStartingSlot, StartingSlot),
                new XElement(xmlBroadcastingInternal, BroadcastingInterval)
            );
        }

        public void Deserialize(XElement channelRoot)
        {
            // A missing element causes a NullReferenceException, and non-numeric text causes a
            // FormatException. Fields assigned before the failing one keep their new values.
            StartingHour = int.Parse(channelRoot.Element(xmlStartingHour).Value);
            StartingMinute = int.Parse(channelRoot.Element(xmlStartingMinute).Value);
            StartingSlot = int.Parse(channelRoot.Element(xmlStartingSlot).Value);
            BroadcastingInterval = int.Parse(channelRoot.Element(xmlBroadcastingInternal).Value);
        }

        public override string ToString()
        {
            // Order is hour, minute, slot, interval, for example "0,2,0,80".
            return $"{StartingHour},{StartingMinute},{StartingSlot},{BroadcastingInterval}";
        }
    }
}
