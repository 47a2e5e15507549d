/*
 * Result codes of a response, each tied to a readable message through FriendlyName. Success is 0,
 * and the error codes count up by position through the per-field checks, with the channel A and
 * channel B fields in matching order.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Perio.NavSim_Protocol.Response
{
    public enum ResponseType
    {
        /// <summary>
        /// Success must stay first so it keeps the value 0, and reordering any member before the
        /// explicit 18 renumbers every code after it.
        /// </summary>
        [FriendlyName("Success")]
        Success,
        [FriendlyName("Incorrect number of parameters in request")]
        IncorrectNumberOfParameters,
        [FriendlyName("Illegal MMSI value")]
        IncorrectMMSI,
        [FriendlyName("Illegal type")]
        IncorrectType,
        [FriendlyName("Illegal dimension")]
        IncorrectDimension,
        [FriendlyName("Illegal power")]
        IncorrectPower,
        [FriendlyName("Illegal position accuracy")]
        IncorrectPositionAccuracy,
        [FriendlyName("Illegal start hour for channel A")]
        IncorrectStartHourChannelA,
        [FriendlyName("Illegal start minute for channel A")]
        IncorrectStartMinuteChannelA,
        [FriendlyName("Illegal start slot for channel A")]
        IncorrectStartSlotChannelA,
        [FriendlyName("Illegal slot interval for channel A")]
        IncorrectSlotIntervalChannelA,
        [FriendlyName("Illegal start hour for channel B")]
        IncorrectStartHourChannelB,
        [FriendlyName("Illegal start minute for channel B")]
        IncorrectStartMinuteChannelB,
        [FriendlyName("Illegal start slot for channel B")]
        IncorrectStartSlotChannelB,
        [FriendlyName("Illegal slot interval for channel B")]
        IncorrectSlotIntervalChannelB,
        [FriendlyName("Channel is inactive")]
        ChannelsInactive,
        [FriendlyName("Maximum number of buoys exceeded, or illegal id")]
        MaximumAtonsExceededOrInvalidId,
        /// <summary>
        /// The explicit 18 leaves 17 without a member, so a cast from 17 yields an unnamed value,
        /// and the members after this one become 19, 20, 21 and 22.
        /// </summary>
        [FriendlyName("Start up process not completed yet")]
        StartUpProcessNotCompletedYet = 18,
        [FriendlyName("Virtual buoy and physical radio same id")]
        VirtualAndRealAtoNAreIdentical,
        [FriendlyName("Illegal virtual aton flag")]
        Parameter21Incorrect,
        [FriendlyName("Name too long")]
        AtoNNameTooLong,
        [FriendlyName("Unknown error")]
        UnknownError
    }
}
