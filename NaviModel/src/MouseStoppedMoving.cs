/*
 * Detects that the mouse has come to rest. Each mouse event resets a tick counter, and
 * IsMouseStoppedMoving, called once per tick, returns true only on the fifth call after a reset,
 * false both before and after.
 */
namespace NaviModel
{
    public class MouseStoppedMoving
    {
        public static readonly int mouseStopInterval_ticks = 5;
        int mouseMovementCounter_ticks;
        public System.Windows.Forms.MouseEventArgs LatestEventArgs { get; set; }

        public void ResetMouseMovementCounterAndSetLatestEventArgs(System.Windows.Forms.MouseEventArgs e)
        {
            this.mouseMovementCounter_ticks = 0;
            this.LatestEventArgs = e;
        }

        public bool IsMouseStoppedMoving()
        {
            mouseMovementCounter_ticks++;
            if (mouseMovementCounter_ticks == mouseStopInterval_ticks) {
                return true;
            }
            return false;
        }
    }
}
