/*
 * Navigation settings for route following: the user picks a single line as the route, and Start
 * hands that route together with the average velocity to a FollowRouteController. Whether the
 * controller is on is read from modeState.FollowRouteOn.
 */
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;

namespace NaviModel.ROV_Controllers.Settings
{
    class FollowRouteSettings : BaseNavigationSettings<FollowRouteController>
    {
        private readonly NMReference<ENMSelectable> line = new NMReference<ENMSelectable>();

        public FollowRouteSettings( ROVModeState modeState, IControllerManager controllerManager):base( modeState, controllerManager)
        {
        }

        override protected bool GetControllerState()
        {
            return modeState.FollowRouteOn;
        }

        override protected void ExposeReference(global::SelroNor.AutoControl.Handler handler)
        {
            AutoFormObjectSelecter.SingleLine(handler, "Select route", line);
        }

        /// <summary>
        /// This checks the selected target of the holder, so Start is blocked when no route is
        /// selected.
        /// </summary>
        override protected bool ReferenceIsNull() => line == null || line.Target == null;

        override protected void UpdateReference()
        { 
            if (line == null)
                return;
            if (line.Target == null)
                return;

            // One call carries the route's model name, its polyline and the current average
            // velocity. The null checks above match ReferenceIsNull, so nothing is sent without a
            // selected route.
            controllerManager.UpdateComplexController(line.Target.EModel.Name, // Update the route of the controller
                                                              line.Target.getPolylineCollectionLine(),
                                                              averageVelocity);
        }
        override protected void NavigationTuning(global::SelroNor.AutoControl.Handler handler)
        {
            handler.LabelHeader("←   Conservative  ｜  Aggressive   → ");
            handler.Label("  ");

            // The responsiveness slider and its reset button appear only while route following is
            // on, so the gain is edited only while that controller exists.
            if (modeState.FollowRouteOn)// to show alpha value
            {
                handler.Slider("Navigation responsiveness: ", ref alpha_nav, 0.5, 1.5, false, true);
                handler.Button("Reset parameters", OnReset);

            }
        }
    }
}
