/*
 * Navigation settings for reaching a 3D waypoint with a Waypoint3dController. The target is stored
 * in modeState.Waypoint3dPositionReference, which the picker edits by reference, and Start sends
 * it together with the average velocity.
 */
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;

namespace NaviModel.ROV_Controllers.Settings
{
    class GoToWaypoint3dSettings : BaseNavigationSettings<Waypoint3dController>
    { 
        public GoToWaypoint3dSettings(ROVModeState modeState, IControllerManager controllerManager):base( modeState, controllerManager)
        {
        }

        override protected bool GetControllerState()
        {
            return modeState.Waypoint3dControlOn;
        }

        override protected void ExposeReference(global::SelroNor.AutoControl.Handler handler)
        {
            // A read-only field with a single "..." button. Its label comes from the current
            // reference, and the button opens the selector while ignoring the button index. The
            // last two delegates turn the reference into a save key and restore the reference from
            // one.
            handler.StringButtonsReadOnly("Target waypoint          ",
                                         new string[] { "..." },
                                         () => ObjectSelector.getLabel(modeState.Waypoint3dPositionReference),
                                         i =>
                                         {
                                                ObjectSelector.select(ref modeState.Waypoint3dPositionReference);
                                         },
                                         () => ObjectSelector.getSaveKey(modeState.Waypoint3dPositionReference),
                                         v => ObjectSelector.set(v, ref modeState.Waypoint3dPositionReference));
        }

        override protected bool ReferenceIsNull() => modeState.Waypoint3dPositionReference == null;

        override protected void UpdateReference()
        {
            if (modeState.Waypoint3dPositionReference == null)
                return;

            // The waypoint reference and velocity go out together in one call; the guard above
            // means nothing is sent while no 3D waypoint is chosen.
            controllerManager.UpdateComplexController(modeState.Waypoint3dPositionReference, averageVelocity);
        }
        override protected void NavigationTuning(global::SelroNor.AutoControl.Handler handler)
        {
            handler.LabelHeader("←   Conservative  ｜  Aggressive   → ");
            handler.Label("  ");

            // The slider and reset button show only while the 3D waypoint controller is on.
            if (modeState.Waypoint3dControlOn)// to show alpha value
            {
                handler.Slider("Navigation responsiveness: ", ref alpha_nav, 0.5, 1.5, false, true);
                handler.Button("Reset parameters", OnReset);
            }
        }
    }
}
