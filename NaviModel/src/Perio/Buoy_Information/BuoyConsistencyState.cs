/*
 * Buoy consistency result with display names. The default value 0 is Consistent, not NotChecked.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Perio.Buoy_Information
{
    public enum BuoyConsistencyState
    {
        [FriendlyName("Consistent")]
        Consistent,

        [FriendlyName("Inconsistent")]
        Inconsistent,

        [FriendlyName("Not checked")]
        NotChecked
    }
}
