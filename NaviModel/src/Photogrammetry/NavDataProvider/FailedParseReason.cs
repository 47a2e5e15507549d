/*
 * Why a navigation value failed to parse, with one member for each of X, Y and Z and one for each
 * of yaw, pitch and roll. None is 0, so default(FailedParseReason) reads as None.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Photogrammetry.NavDataProvider
{
    public enum FailedParseReason
    {
        [FriendlyName("None")]
        None,
        [FriendlyName("Invalid X")]
        InvalidX,
        [FriendlyName("Invalid Y")]
        InvalidY,
        [FriendlyName("Invalid Z")]
        InvalidZ,
        [FriendlyName("Invalid Yaw")]
        InvalidYaw,
        [FriendlyName("Invalid Pitch")]
        InvalidPitch,
        [FriendlyName("Invalid Roll")]
        InvalidRoll
    }
}
