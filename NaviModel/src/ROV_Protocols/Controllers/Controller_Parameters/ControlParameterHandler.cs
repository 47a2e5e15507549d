/*
 * Keeps each controller's "t200tuning" setting in step with the ROV frame's actuator set. The
 * constructor stores the frame and hooks the frame's changing and changed events and the manager's
 * complex-controller-added event. After each actuator frame change, the handlers are re-attached
 * and the first actuator's type name sets useT200tunings. The argument array {"t200tuning", flag}
 * then goes to every listed controller. The flag persists between events, so a complex controller
 * added later receives the last value, which is false until the first frame change.
 */
using System;
using System.Linq;

using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.ROV_Frame_Information;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters {
    internal class ControlParameterHandler {
        
        IControllerManager controllerManager;
        BaseROVFrame rovFrame;

        /// <summary>
        /// Last result of the T200 check; read again by UpdateComplexControllerParameters whenever
        /// a complex controller is added.
        /// </summary>
        private bool useT200tunings;

        public ControlParameterHandler(BaseROVFrame rovFrame, IControllerManager controllerManager) {
            this.controllerManager = controllerManager;

            // Must run before SubscribeROVFrameEvents, which is passed the field this call
            // assigns.
            UpdateROVFrame(rovFrame);

            SubscribeROVFrameEvents(this.rovFrame);
            SubscribeControllerManagerEvents(this.controllerManager);
        }

        void RovFrame_OnChanged(object sender, EventArgs e) {
            // Only the first actuator decides, and the list must be non-empty, since First throws
            // InvalidOperationException on an empty sequence.
            if (rovFrame.ActuatorFrame.Actuators.First().GetTypeName() == "T200") {
                useT200tunings = true;
            }
            else {
                useT200tunings = false;
            }

            UpdateAllControllerParameters(useT200tunings);

            UpdateComplexControllerParameters(sender, e);
        }

        /// <summary>
        /// Sends the same argument array to nine basic controller types plus the joystick and trim
        /// controllers; the complex controller is updated separately. Callers outside the frame
        /// events get false unless they pass true.
        /// </summary>
        public void UpdateAllControllerParameters(bool usingT200 = false) {
            controllerManager.UpdateBasicController(BasicControllerType.Yaw, new object[] { "t200tuning", usingT200 });
            controllerManager.UpdateBasicController(BasicControllerType.Roll, new object[] { "t200tuning", usingT200 });
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, new object[] { "t200tuning", usingT200 });

            controllerManager.UpdateBasicController(BasicControllerType.Depth, new object[] { "t200tuning", usingT200 });
            controllerManager.UpdateBasicController(BasicControllerType.Altitude, new object[] { "t200tuning", usingT200 });

            controllerManager.UpdateBasicController(BasicControllerType.HeadingCorrection, new object[] { "t200tuning", usingT200 });
            controllerManager.UpdateBasicController(BasicControllerType.KeepDistance, new object[] { "t200tuning", usingT200 });

            controllerManager.UpdateBasicController(BasicControllerType.Displace, new object[] { "t200tuning", usingT200 });
            controllerManager.UpdateBasicController(BasicControllerType.DisplaceBodyFrame, new object[] { "t200tuning", usingT200 });

            controllerManager.UpdateJoystickController(new object[] { "t200tuning", usingT200 });
            controllerManager.UpdateTrimController(new object[] { "t200tuning", usingT200 });
        }

        /// <summary>
        /// Also the OnAddingComplexController handler; sender and e are never read, only the stored
        /// flag.
        /// </summary>
        private void UpdateComplexControllerParameters(object sender, EventArgs e) {
            if (useT200tunings) {
                controllerManager.UpdateComplexController(new object[] { "t200tuning", true });
            }
            else {
                controllerManager.UpdateComplexController(new object[] { "t200tuning", false });
            }

        }


        private void UpdateROVFrame(BaseROVFrame rovFrame) {
            var thrustersAmount = rovFrame.ActuatorFrame.Actuators.Count;

            this.rovFrame = rovFrame;
        }

        private void SubscribeROVFrameEvents(BaseROVFrame thrusterFrame) {
            if (thrusterFrame == null) return;

            thrusterFrame.OnChangingActuatorFrame += RovFrame_OnChangingThrusterFrame;
            thrusterFrame.OnActuatorFrameChanged += RovFrame_OnThrusterFrameChanged;
        }

        private void SubscribeControllerManagerEvents(IControllerManager controllerManager) {
            controllerManager.OnAddingComplexController += UpdateComplexControllerParameters;
        }

        /// <summary>
        /// Detaches itself, so it runs at most once until RovFrame_OnThrusterFrameChanged attaches
        /// it again.
        /// </summary>
        private void RovFrame_OnChangingThrusterFrame(object sender, EventArgs e) {
            rovFrame.OnChangingActuatorFrame -= RovFrame_OnChangingThrusterFrame;
        }

        private void RovFrame_OnThrusterFrameChanged(object sender, EventArgs e) {
            // Detaching before attaching keeps each handler registered once; with += alone a
            // second OnActuatorFrameChanged handler would stack up on every change and this method
            // would run repeatedly.
            UnsubscribeROVFrameEvents(rovFrame);
            SubscribeROVFrameEvents(rovFrame);
            // Null sender and args are acceptable because nothing downstream reads them.
            RovFrame_OnChanged(null, null);
        }

        private void UnsubscribeROVFrameEvents(BaseROVFrame rovFrame) {
            if (rovFrame == null) return;
            // Removes the handlers that SubscribeROVFrameEvents attaches.
            rovFrame.OnChangingActuatorFrame -= RovFrame_OnChangingThrusterFrame;
            rovFrame.OnActuatorFrameChanged -= RovFrame_OnThrusterFrameChanged;
        }
    }
}
