using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel
{
    /// <summary>
    /// The vehicle control window's next runline panel for one vessel: the parallel step and its
    /// side, and the commands that move the vessel to the next parallel line or the next segment
    /// of its runline.
    /// </summary>
    public class NextRunlineHelper : AutoForm.Host
    {
        private readonly Vessel vessel;

        public NextRunlineHelper(Vessel vessel)
        {
            this.vessel = vessel;
        }

        public void ExposeGui(Handler v)
        {
            v.Label("Runline", vessel.Runline?.EModel.Name ?? "none");
            v.DoubleWithXYUnit("Parallel step", () => vessel.ParallelStep_m, value => vessel.ParallelStep_m = value);
            v.Label("Step direction", vessel.ParallelStepDirection.ToString());
            v.Button("Reverse step direction", vessel.OnReverseStepCommand);
            v.Button("Next parallel", vessel.OnNextParallel, false, vessel.Runline != null);
            v.Button("Next segment", vessel.OnNextSegmentCommand, false, vessel.Runline != null);
        }
    }
}
