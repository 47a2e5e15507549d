/*
 * Names the columns an importer reads for each buoy. Each member is paired with a display text
 * through FriendlyName, and the A and B members repeat the same four timing fields, one set per
 * channel.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Perio.Importer_Information
{
    internal enum FieldName
    {
        [FriendlyName("MMSI")]
        MMSI,
        [FriendlyName("Buoy Name")]
        BuoyName,
        [FriendlyName("Longitude")]
        Longitude,
        [FriendlyName("Latitude")]
        Latitude,
        [FriendlyName("Type")]
        Type,
        [FriendlyName("Dimension A")]
        DimensionA,
        [FriendlyName("Dimension B")]
        DimensionB,
        [FriendlyName("Dimension C")]
        DimensionC,
        [FriendlyName("Dimension D")]
        DimensionD,
        [FriendlyName("Power")]
        Power,
        [FriendlyName("Accuracy")]
        Accuracy,
        [FriendlyName("Starting Hour A")]
        StartingHourA,
        [FriendlyName("Starting Minute A")]
        StartingMinuteA,
        /// <summary>
        /// The display text here is "Start Slot A", not "Starting Slot A". Any match against column
        /// titles must use the attribute text rather than the member name, and the same holds for
        /// StartingSlotB.
        /// </summary>
        [FriendlyName("Start Slot A")]
        StartingSlotA,
        [FriendlyName("Slot Interval A")]
        SlotIntervalA,
        [FriendlyName("Starting Hour B")]
        StartingHourB,
        [FriendlyName("Starting Minute B")]
        StartingMinuteB,
        [FriendlyName("Start Slot B")]
        StartingSlotB,
        [FriendlyName("Slot Interval B")]
        SlotIntervalB
    }
}
