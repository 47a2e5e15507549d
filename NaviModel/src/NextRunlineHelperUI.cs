/*
 * Flags the handler dirty when the selected vessel changes, then hands the GUI handler to that
 * vessel's next-runline helper.
 */
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel
{
    public class NextRunlineHelperUI : AutoForm.Host
    {
        public void ExposeGui(Handler v)
        {
            Vessel vessel = GlobalSingleton.MF._VehicleControlWindow.selectedObjectFromVehicleControlWindow;
            // The key is ObjectNo, or -1 when no vessel is selected, so clearing the selection
            // also counts as a change.
            if (DirtyCheck.begin(this, "A").add(vessel?.ObjectNo ?? (short)-1).isDirty())
                v.dirty = true;

            vessel?.NextRunlineHelper.ExposeGui(v);

            v.dirty = false;
        }
    }
}
