/*
 * Kinds of mission action. FriendlyName attributes give display text with spaces; Orbit, Loiter
 * and Anchor carry no such attribute.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.MissionPlan.MissionItems
{
    public enum ActionTypes
    {
        [FriendlyName("Go To Waypoint")]
        Go_To_Waypoint,

        [FriendlyName("Follow Line")]              
        Follow_Line,

        [FriendlyName("Heading Hold")]             
        Heading_Hold,

        Orbit,

        Loiter,

        Anchor,

        [FriendlyName("Station Keep")]
        Station_Keep,
        
        [FriendlyName("Station Keep Pose")]
        Station_Keep_Pose,
    }
}
