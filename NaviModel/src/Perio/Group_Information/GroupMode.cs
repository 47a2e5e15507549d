/*
 * Group mode, automatic or manual, with display names.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Perio.Group_Information
{
    public enum GroupMode
    {
        [FriendlyName("Automatic")]
        Automatic,

        [FriendlyName("Manual")]
        Manual
    }
}
