/*
 * Hands out precomputed AIS slot assignments, each an MMSI plus a start minute and start slot per
 * channel, from static stacks so all instances share one pool. PopulatePreConfiguratedSlots fills
 * the main stack in id order. GetSlot pops from it and, when only one slot remains, generates
 * another so the stack does not run dry, and FreeSlot pushes a slot back for reuse. A separate
 * test stack works the same way, and Serialize saves and restores the main stack, the slot count
 * and the next MMSI.
 */
using Alvetro.Common.ESerializer;
using System.Collections.Generic;

namespace NaviModel.AIS
{
    class BuoySlotHandler : ESerializable
    {
        /// <summary>
        /// Both stacks, the slot count and the MMSI counter are static, so they are shared by every
        /// instance and by the main and test pools alike.
        /// </summary>
        private static Stack<BuoySlotInformation> preConfiguratedTestSlots = new Stack<BuoySlotInformation>();
        private static Stack<BuoySlotInformation> preConfiguratedSlots = new Stack<BuoySlotInformation>();
        private static int numberOfPreConfiguratedSlots = 250;
        /// <summary>
        /// Next MMSI to assign; every generated slot takes the current value and increments it.
        /// </summary>
        private static int mmsi = 111111111;
        public BuoySlotHandler()
        {

        }

        /// <summary>
        /// Populates the Buoy Slot Handler with pre-configurated slots that the buoys can use. This is a 
        /// stop-gap solution because we cannot generate random values outside of the Buoy Slot Handler 
        /// because of the lack of knowledge of the decentral setup of AIS.
        /// </summary>
        public static void PopulatePreConfiguratedSlots()
        {
            preConfiguratedSlots = new Stack<BuoySlotInformation>();

            List<BuoySlotInformation> listOfSlots = new List<BuoySlotInformation>();
            for (int i = 0; i < numberOfPreConfiguratedSlots; i++)
            {
                // Slots are laid out 11 per row with 200 slots between them. For example, i = 0
                // gives minutes 0 and 1 and slots 1 and 3; i = 10 gives slots 2001 and 2003; i =
                // 11 starts the next row at minutes 2 and 3; and i = 249 gives minutes 44 and 45
                // and slots 1401 and 1403.
                int rowNumber = listOfSlots.Count / 11 * 2; // Each row consists of 22 minutes and one minute is 2 rows. 
                int startingMinuteChannelB = 1 + rowNumber;
                int startingSlotChannelA = 1 + 200 * (listOfSlots.Count % 11);
                int startingSlotChannelB = 2 + startingSlotChannelA;


                listOfSlots.Add(new BuoySlotInformation
                {
                    SlotId = i,
                    MMSI = mmsi++,
                    StartingMinuteChannelA = rowNumber,
                    StartingMinuteChannelB = startingMinuteChannelB,
                    StartingSlotChannelA = startingSlotChannelA,
                    StartingSlotChannelB = startingSlotChannelB,
                });
            }
            // Pushing in reverse leaves slot 0 on top, so GetSlot returns slots in ascending id
            // order.
            for (int i = numberOfPreConfiguratedSlots - 1; i >= 0; i--)
            {
                preConfiguratedSlots.Push(listOfSlots[i]);
            }
        }
        public static void PopulatePreConfiguratedTestSlots()
        {
            preConfiguratedTestSlots = new Stack<BuoySlotInformation>();

            List<BuoySlotInformation> listOfSlots = new List<BuoySlotInformation>();
            for (int i = 0; i < numberOfPreConfiguratedSlots; i++)
            {
                int rowNumber = listOfSlots.Count / 11 * 2; // Each row consists of 22 minutes and one minute is 2 rows. 
                int startingMinuteChannelB = 1 + rowNumber;
                int startingSlotChannelA = 1 + 200 * (listOfSlots.Count % 11);
                int startingSlotChannelB = 2 + startingSlotChannelA;

                listOfSlots.Add(new BuoySlotInformation
                {
                    SlotId = i,
                    MMSI = mmsi++,
                    StartingMinuteChannelA = rowNumber,
                    StartingMinuteChannelB = startingMinuteChannelB,
                    StartingSlotChannelA = startingSlotChannelA,
                    StartingSlotChannelB = startingSlotChannelB,
                });
            }
            for (int i = numberOfPreConfiguratedSlots - 1; i >= 0; i--)
            {
                preConfiguratedTestSlots.Push(listOfSlots[i]);
            }
        }

        /// <summary>
        /// PopulatePreConfiguratedTestSlots must have run first, because Pop on an empty stack
        /// throws InvalidOperationException. When one slot is left it is returned and a newly
        /// generated slot replaces it.
        /// </summary>
        public static BuoySlotInformation GetTestSlot()
        {
            if (preConfiguratedTestSlots.Count == 1)
            {
                BuoySlotInformation slot = preConfiguratedTestSlots.Pop();

                // Make sure we can go on forever
                ++numberOfPreConfiguratedSlots;
                // The new slot is computed from the incremented count. From 250 the count becomes
                // 251, the slot id is 250, the row is 251 / 11 * 2 = 44 and slot A is 1 + 200 *
                // (251 % 11) = 1801.
                int slotId = numberOfPreConfiguratedSlots - 1;
                int rowNumber = numberOfPreConfiguratedSlots / 11 * 2; // Each row consists of 22 minutes and one minute is 2 rows. 
                int startingMinuteChannelB = 1 + rowNumber;
                int startingSlotChannelA = 1 + 200 * (numberOfPreConfiguratedSlots % 11);
                int startingSlotChannelB = 2 + startingSlotChannelA;

                preConfiguratedTestSlots.Push(new BuoySlotInformation
                {
                    SlotId = slotId,
                    MMSI = mmsi++,
                    StartingMinuteChannelA = rowNumber,
                    StartingMinuteChannelB = startingMinuteChannelB,
                    StartingSlotChannelA = startingSlotChannelA,
                    StartingSlotChannelB = startingSlotChannelB,
                });

                return slot;
            }
            return preConfiguratedTestSlots.Pop();
        }
        public static BuoySlotInformation GetSlot()
        {
            if (preConfiguratedSlots.Count == 1)
            {
                BuoySlotInformation slot = preConfiguratedSlots.Pop();

                // Make sure we can go on forever
                ++numberOfPreConfiguratedSlots;
                int slotId = numberOfPreConfiguratedSlots - 1;
                int rowNumber = numberOfPreConfiguratedSlots / 11 * 2; // Each row consists of 22 minutes and one minute is 2 rows. 
                int startingMinuteChannelB = 1 + rowNumber;
                int startingSlotChannelA = 1 + 200 * (numberOfPreConfiguratedSlots % 11);
                int startingSlotChannelB = 2 + startingSlotChannelA;

                preConfiguratedSlots.Push(new BuoySlotInformation
                {
                    SlotId = slotId,
                    MMSI = mmsi++,
                    StartingMinuteChannelA = rowNumber,
                    StartingMinuteChannelB = startingMinuteChannelB,
                    StartingSlotChannelA = startingSlotChannelA,
                    StartingSlotChannelB = startingSlotChannelB,
                });

                return slot;
            }
            return preConfiguratedSlots.Pop();
        }

        /// <summary>
        /// The freed slot goes on top and is the next one handed out. Nothing checks for
        /// duplicates, so a slot freed twice is handed out twice.
        /// </summary>
        public static void FreeSlot(BuoySlotInformation slot)
        {
            preConfiguratedSlots.Push(slot);
        }
        /// <summary>
        /// Saving writes the stack top to bottom as a list, and loading pushes the list back from
        /// its end. A stack with 5, 6, 7 on top to bottom is saved as [5, 6, 7] and reloaded with 5
        /// on top again.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeInt(ref numberOfPreConfiguratedSlots, "NumberOfPreSlots", 50);
            ser.SerializeInt(ref mmsi, "CurrentMMSIValue", 992196020);
            List<BuoySlotInformation> reversedSlots = new List<BuoySlotInformation>();
            if (ser.IsSaving())
            {
                // Saving works on a copy, so popping to build the list leaves the live stack
                // intact.
                var clone = ClonePreConfiguratedSlots();
                while (clone.Count > 0)
                {
                    reversedSlots.Add(clone.Pop());
                }
                ser.SerializeList<BuoySlotInformation>(ref reversedSlots, "preConfiguratedSlots");
            }
            else if (ser.IsLoading())
            {
                Stack<BuoySlotInformation> slots = new Stack<BuoySlotInformation>();

                ser.SerializeList<BuoySlotInformation>(ref reversedSlots, "preConfiguratedSlots");
                for (int i = reversedSlots.Count - 1; i >= 0; i--)
                {
                    slots.Push(reversedSlots[i]);
                }
                preConfiguratedSlots = slots;
            }
        }
        static Stack<BuoySlotInformation> ClonePreConfiguratedSlots()
        {
            // Constructing a Stack from another Stack enumerates it top to bottom and pushes each
            // item, which reverses the order; doing it twice gives a copy in the original order.
            return new Stack<BuoySlotInformation>(new Stack<BuoySlotInformation>(preConfiguratedSlots));
        }


        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {

        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName()
        {
            return "BuoySlotHandler";
        }
    }
}
