/*
 * Board mounting orientations as combined yaw, roll and pitch turns, numbered by position from
 * None (0) to Roll90Pitch315 (40).
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters
{
    public enum AhrsOrientation
    {
        None,
        Yaw45,
        Yaw90,
        Yaw135,
        Yaw180,
        Yaw225,
        Yaw270,
        Yaw315,
        Roll180,
        Roll180Yaw45,
        Roll180Yaw90,
        Roll180Yaw135,
        /// <summary>
        /// Pitch180 sits among the Roll180 members and takes the value 12, so Roll180Yaw225 is 13.
        /// </summary>
        Pitch180,
        Roll180Yaw225,
        Roll180Yaw270,
        Roll180Yaw315,
        Roll90,
        Roll90Yaw45,
        Roll90Yaw90,
        Roll90Yaw135,
        Roll270,
        Roll270Yaw45,
        Roll270Yaw90,
        Roll270Yaw135,
        Pitch90,
        Pitch270,
        Pitch180Yaw90,
        Pitch180Yaw270,
        Roll90Pitch90,
        Roll180Pitch90,
        Roll270Pitch90,
        Roll90Pitch180,
        Roll270Pitch180,
        Roll90Pitch270,
        Roll180Pitch270,
        Roll270Pitch270,
        Roll90Pitch180Yaw90,
        Roll90Yaw270,
        Yaw293Pitch68Roll180,
        Pitch315,
        Roll90Pitch315,
        /// <summary>
        /// Custom is fixed at 100 and does not move, but inserting a member anywhere earlier shifts
        /// every implicit value after it.
        /// </summary>
        Custom = 100
    }
}
