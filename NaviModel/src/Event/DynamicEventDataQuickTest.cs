/*
 * Self-checks for DynamicEventData.GetClockPosition, each returning true only if every expected
 * string matches. Each method starts a flag at true and ANDs in one comparison per case, so every
 * case still runs after a mismatch, but any mismatch makes the result false. The two methods share
 * no state and can be called in any order.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;
namespace NaviModel.Event
{
    public class DynamicEventDataQuickTest
    {
        /// <summary>
        /// With the side-of-pipe type, only the sign of x matters in these cases: negative gives
        /// "L", positive gives "R".
        /// </summary>
        public static bool GetClockPosition_SideOfPipe()
        {
            bool b = true;
            b &= DynamicEventData.GetClockPosition(-1, 0, DynamicEventData.ClockType.SideOfPipe, DynamicEventData.PipeSide.None) == "L";
            b &= DynamicEventData.GetClockPosition(1, 0, DynamicEventData.ClockType.SideOfPipe, DynamicEventData.PipeSide.None) == "R";
            // A point exactly at the origin is expected to give an empty string, not a side.
            b &= DynamicEventData.GetClockPosition(0, 0, DynamicEventData.ClockType.SideOfPipe, DynamicEventData.PipeSide.None) == "";

            return b;

        }
        /// <summary>
        /// Eight points, 45 degrees apart, are checked around the circle.
        /// </summary>
        public static bool GetClockPosition_ClockPosition()
        {
            bool b = true;
            b &= DynamicEventData.GetClockPosition(0, -1, DynamicEventData.ClockType.ClockPosition, DynamicEventData.PipeSide.None) == "12:00";
            // From these expectations, positive x points to 3 o'clock and negative y to 12
            // o'clock, so (1, -1) falls halfway between them, at "01:30".
            b &= DynamicEventData.GetClockPosition(1, -1, DynamicEventData.ClockType.ClockPosition, DynamicEventData.PipeSide.None) == "01:30";
            b &= DynamicEventData.GetClockPosition(1, 0, DynamicEventData.ClockType.ClockPosition, DynamicEventData.PipeSide.None) == "03:00";
            b &= DynamicEventData.GetClockPosition(1, 1, DynamicEventData.ClockType.ClockPosition, DynamicEventData.PipeSide.None) == "04:30";
            b &= DynamicEventData.GetClockPosition(0, 1, DynamicEventData.ClockType.ClockPosition, DynamicEventData.PipeSide.None) == "06:00";
            b &= DynamicEventData.GetClockPosition(-1, 1, DynamicEventData.ClockType.ClockPosition, DynamicEventData.PipeSide.None) == "07:30";
            b &= DynamicEventData.GetClockPosition(-1, 0, DynamicEventData.ClockType.ClockPosition, DynamicEventData.PipeSide.None) == "09:00";
            b &= DynamicEventData.GetClockPosition(-1, -1, DynamicEventData.ClockType.ClockPosition, DynamicEventData.PipeSide.None) == "10:30";

            return b;

        }

    }
    
}
