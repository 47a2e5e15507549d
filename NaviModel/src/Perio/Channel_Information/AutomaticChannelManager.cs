/*
 * Builds a fixed pool of A/B channel pairs from the slot settings and lends one pair to each buoy.
 * The constructor checks the settings and fills the pool through ComputeAvailableChannels. Get
 * moves a pair from the free stack into the occupied map under the buoy's id, and Free moves it
 * back. Update clears both collections and rebuilds the pool, so the record of which buoy held
 * which pair is lost. Both collections are concurrent, but each pop and the add that follows it
 * are separate steps.
 */
using NaviModel.Perio.UI_Objects;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace NaviModel.Perio.Channel_Information
{
    class AutomaticChannelManager : IChannelManager
    {
        public int BroadcastingInterval_s { get; set; }

        /// <summary>
        /// Buoy id to the pair it holds; TryAdd rejects a second entry for the same id, so a buoy
        /// holds at most one pair.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ChannelSettings> occupiedChannels = new ConcurrentDictionary<Guid, ChannelSettings>();
        /// <summary>
        /// Pairs not lent out; the build loop pushes the highest buoy index first, so the first Get
        /// pops the pair for index 0.
        /// </summary>
        private readonly ConcurrentStack<ChannelSettings> freeChannels = new ConcurrentStack<ChannelSettings>();

        /// <summary>
        /// The manager as XML (the program's own layout): its mode and broadcasting interval, and which channel
        /// pair each buoy holds.
        /// </summary>
        public System.Xml.Linq.XElement Serialize()
        {
            // Each held pair is written only by its Guid Id, not by its slot numbers.
            return new System.Xml.Linq.XElement("ChannelManager",
                new System.Xml.Linq.XAttribute("Mode", "Automatic"),
                new System.Xml.Linq.XAttribute("BroadcastingInterval_s", BroadcastingInterval_s),
                occupiedChannels.Select(kv => new System.Xml.Linq.XElement("Occupied", new System.Xml.Linq.XAttribute("Buoy", kv.Key), new System.Xml.Linq.XAttribute("Channels", kv.Value.Id))));
        }

        public AutomaticChannelManager(SlotSettings slotSettings)
        {
            // The minimum spacing depends on UIPerio.NewVersion: at least 10 slots when it is set,
            // otherwise at least 200.
            if (UIPerio.NewVersion)
            {
                if (slotSettings.SlotsBetweenBuoys < 10)
                {
                    throw new ArgumentOutOfRangeException("Slots Between Buoys", "The slot interval between buoys must be at least 10");
                }
            }
            else
            {
                if (slotSettings.SlotsBetweenBuoys < 200)
                {
                    throw new ArgumentOutOfRangeException("Slots Between Buoys", "The slot interval between buoys must be at least 200");
                }
            }
            
            // Checked after the spacing, so when both values are bad the spacing error is thrown.
            if (slotSettings.NumberOfBuoys < 1)
            {
                throw new ArgumentOutOfRangeException("Number Of Buoys", "The number of buoys must be greater than 0");
            }

            ComputeAvailableChannels(slotSettings);
        }

        private void ComputeAvailableChannels(SlotSettings slotSettings)
        {
			// Cycle length in slots: every buoy has two slots (A and B) that are SlotsBetweenBuoys
			// apart. For example, 4 buoys with 10 slots between them give 4*10*2 = 80.
			int broadcastingInterval = slotSettings.NumberOfBuoys * slotSettings.SlotsBetweenBuoys * 2;
            // Slots are turned into whole seconds, rounding up, with a double division; for
            // example, 80 / 37.5 = 2.13, which becomes 3.
            BroadcastingInterval_s = (int)Math.Ceiling(broadcastingInterval / 37.5);

            // Counts down so that the stack's top ends at index 0. Channel A sits at i*spacing and
            // channel B at (i+N)*spacing, so all A slots come before all B slots. For example,
            // with N=4 and spacing 10, buoy 1 gets A at slot 10 and B at slot 50.
            for (int i = slotSettings.NumberOfBuoys - 1; i > -1; i--)
            {
                int slot1 = i * slotSettings.SlotsBetweenBuoys;
                int slot2 = (i + slotSettings.NumberOfBuoys) * slotSettings.SlotsBetweenBuoys;

                // Splits an absolute slot into slot-in-minute, minute and hour, with 2250 slots
                // per minute and 135000 (2250*60) per hour. For example, slot 4500 becomes hour 0,
                // minute 2, slot 0. The hour is not wrapped.
                int slot1_calcMinSlot = slot1 % 2250;
                int slot2_calcMinSlot = slot2 % 2250;

                int slot1_calcMinute = (slot1 / 2250) % 60;
                int slot2_calcMinute = (slot2 / 2250) % 60;

                int slot1_calcHour = slot1 / 135000;
                int slot2_calcHour = slot2 / 135000;

                Channel channelA = new Channel("A", slot1_calcHour, slot1_calcMinute, slot1_calcMinSlot, broadcastingInterval);
                Channel channelB = new Channel("B", slot2_calcHour, slot2_calcMinute, slot2_calcMinSlot, broadcastingInterval);
                // Each pair gets a fresh Guid, which Serialize writes as its identity.
                ChannelSettings settings = new ChannelSettings(channelA, channelB);

                freeChannels.Push(settings);
            }
        }

        public ChannelSettings Get(Guid buoyId)
        {
            // The Any check is only a shortcut; TryPop alone decides, because another thread can
            // empty the stack in between.
            if (!freeChannels.Any())
                return null;

            if (!freeChannels.TryPop(out ChannelSettings freeChannel))
                return null;

            // TryAdd fails when this buoy already holds a pair. The popped pair is then pushed
            // back so the pool keeps it, and null is returned, the same result as an empty pool.
            bool successfulAdd = occupiedChannels.TryAdd(buoyId, freeChannel);

            if (!successfulAdd)
            {
                freeChannels.Push(freeChannel);
                return null;
            }

            return freeChannel;
        }

        public FreeResultType Free(Guid buoyId)
        {
            // Another thread can remove the entry between ContainsKey and TryRemove; that case
            // returns FailedToRemove.
            if (!occupiedChannels.ContainsKey(buoyId))
                return FreeResultType.NoTakenChannel;

            bool successfulRemove = occupiedChannels.TryRemove(buoyId, out ChannelSettings channel);


            if (!successfulRemove)
                return FreeResultType.FailedToRemove;

            freeChannels.Push(channel);

            return FreeResultType.Success;
        }

        public void Update(SlotSettings slotSettings)
        {
            // Pairs already handed to callers are dropped from both collections, and every pair
            // rebuilt afterwards has a new Id.
            freeChannels.Clear();
            occupiedChannels.Clear();
            ComputeAvailableChannels(slotSettings);
        }
    }
}
