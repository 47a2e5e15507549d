/*
 * Holds one slot assignment as plain public fields: the slot id, the MMSI, and the start minute
 * and start slot for channels A and B. Serialize reads or writes each field under its own key, and
 * BuoySlotHandler saves and loads its slot stack as a list of these.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel.AIS
{
    public class BuoySlotInformation : ESerializable
    {
        public int SlotId;
        public int MMSI;
        public int StartingMinuteChannelA;
        public int StartingMinuteChannelB;
        public int StartingSlotChannelA;
        public int StartingSlotChannelB;

        /// <summary>
        /// The object initializers in BuoySlotHandler use this constructor and set the fields
        /// afterwards.
        /// </summary>
        public BuoySlotInformation()
        {

        }
        public BuoySlotInformation(int slotId, int mmsi, int startingMinuteChannelA, int startingMinuteChannelB, int startingSlotChannelA, int startingSlotChannelB)
        {
            SlotId = slotId;
            MMSI = mmsi;
            StartingMinuteChannelA = startingMinuteChannelA;
            StartingMinuteChannelB = startingMinuteChannelB;
            StartingSlotChannelA = startingSlotChannelA;
            StartingSlotChannelB = startingSlotChannelB;
        }

        /// <summary>
        /// Each field has its own key and a fallback value. The keys are what the saved slot lists
        /// hold, so renaming one changes how existing saved data is read.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeInt(ref SlotId, "SlotId", 0);
            ser.SerializeInt(ref MMSI, "MMSI", 111111111);
            ser.SerializeInt(ref StartingMinuteChannelA, "StartingMinuteChannelA", 0);
            ser.SerializeInt(ref StartingMinuteChannelB, "StartingMinuteChannelB", 1);
            ser.SerializeInt(ref StartingSlotChannelA, "StartingSlotChannelA", 33);
            ser.SerializeInt(ref StartingSlotChannelB, "StartingSlotChannelB", 34);
        }

        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {

        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName()
        {
            return "BuoySlotInformation";
        }
    }
}
