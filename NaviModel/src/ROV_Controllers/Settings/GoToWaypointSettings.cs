/*
 * Navigation settings for reaching a waypoint with a WaypointController. The target is kept in
 * modeState.WaypointPositionReference, and whether the controller is on is read from
 * modeState.WaypointControlOn.
 */
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;

namespace NaviModel.ROV_Controllers.Settings
{
    class GoToWaypointSettings : BaseNavigationSettings<WaypointController>
    { 
        public GoToWaypointSettings(ROVModeState modeState, IControllerManager controllerManager):base( modeState, controllerManager)
        {
        }

        override protected bool GetControllerState()
        {
            return modeState.WaypointControlOn;
        }

        override protected void ExposeReference(global::SelroNor.AutoControl.Handler handler)
        {
            // The "..." button opens the selector and writes the choice straight into the mode
            // state by reference. The label and the save-key delegates read the same field, and
            // the setter delegate restores it.
            handler.StringButtonsReadOnly("Target waypoint          ",
                                         new string[] { "..." },
                                         () => ObjectSelector.getLabel(modeState.WaypointPositionReference),
                                         i =>
                                         {
                                                ObjectSelector.select(ref modeState.WaypointPositionReference);
                                         },
                                         () => ObjectSelector.getSaveKey(modeState.WaypointPositionReference),
                                         v => ObjectSelector.set(v, ref modeState.WaypointPositionReference));
        }

        override protected bool ReferenceIsNull() => modeState.WaypointPositionReference == null;

        override protected void UpdateReference()
        {
            if (modeState.WaypointPositionReference == null)
                return;

            // Start reaches this call only after ReferenceIsNull passed. The guard still keeps a
            // direct call from sending a missing waypoint, and the average velocity travels with
            // the target.
            controllerManager.UpdateComplexController(modeState.WaypointPositionReference, averageVelocity);
        }
        override protected void NavigationTuning(global::SelroNor.AutoControl.Handler handler)
        {
            handler.LabelHeader("←   Conservative  ｜  Aggressive   → ");
            handler.Label("  ");

            // The tuning widgets stay hidden while the waypoint controller is off.
            if (modeState.WaypointControlOn)// to show alpha value
            {
                handler.Slider("Navigation responsiveness: ", ref alpha_nav, 0.5, 1.5, false, true);
                handler.Button("Reset parameters", OnReset);
            }
        }
    }
}
