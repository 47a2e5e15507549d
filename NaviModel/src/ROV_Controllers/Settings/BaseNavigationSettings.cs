/*
 * Builds the shared settings panel for a navigation mode that runs one complex controller of type
 * T through IControllerManager. Each ExposeGui pass draws the status radio, the mode-specific
 * target picker from the derived class, the face/adjust toggles, the velocity slider, the start
 * and pause buttons and an optional tuning section. After drawing, it sends every changed value to
 * the controller through dirty checks. Derived classes report whether their controller is on,
 * choose and send the target, and draw their own tuning widgets. modeState carries the velocity
 * reference and the per-mode on/off flags.
 */
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using System.Collections.Generic;

namespace NaviModel.ROV_Controllers.Settings
{
    abstract class BaseNavigationSettings<T> : global::SelroNor.AutoForm.Host
        where T : IComplexController
    {
        private enum UIButton
        {
            Start = 0,
            PauseContinue = 1
        }

        private enum OnGoingTaskAnswer
        {
            Yes = 0,
            No = 1,
            Cancel = 2
        }
        protected readonly IControllerManager controllerManager;
        protected readonly ROVModeState modeState;

        /// <summary>
        /// Reseeded from modeState.VelocityReference on every pass, so a velocity changed in the
        /// mode state elsewhere shows up here before the dirty check compares it.
        /// </summary>
        protected double averageVelocity;

        private readonly List<string> adjustTargetOptions = new List<string>() { "OFF", "ON" };
        private readonly List<string> faceTargetOptions = new List<string>() { "OFF", "ON" };
        private readonly List<string> statusOptions = new List<string>() { "OFF", "ON" };

        /// <summary>
        /// Radio indices follow the option lists, so 1 means ON and 0 means OFF. Face target starts
        /// ON and adjust target starts OFF.
        /// </summary>
        private int faceTargetIndex = 1;
        private int adjustTargetIndex = 0;
        protected double alpha_nav = 1.0;

        private bool isPaused = false;

        private bool tuneControllers = false;

        private int statusIndex = 0;


        public BaseNavigationSettings(ROVModeState modeState, IControllerManager controllerManager)
        {
            this.modeState = modeState;
            this.controllerManager = controllerManager;
            averageVelocity = modeState.VelocityReference;
        }
        // Interface to implement by derived classes
        protected abstract bool GetControllerState();
        protected abstract void ExposeReference(Handler handler);

        protected abstract bool ReferenceIsNull();

        protected abstract void UpdateReference();

        protected abstract void NavigationTuning(Handler handler);

        /// <summary>
        /// The index is reset from GetControllerState each pass, so the radio differs from the real
        /// state only in the pass where the user clicks. That difference is what adds or removes
        /// the controller.
        /// </summary>
        void ExposeStatus(Handler handler)
        {
            statusIndex = GetControllerState() ? 1 : 0;

            handler.Radio("Status", ref statusIndex, statusOptions, true, true);

            if (statusIndex == 0)
            {
                if (GetControllerState())
                    controllerManager.RemoveComplexController();
            }
            else
            {
                if (!GetControllerState())
                {
                   controllerManager.AddComplexController<T>();
                    alpha_nav = (double)controllerManager.UpdateComplexController("alpha"); // start with default alpha value
                } 
            }
                
        }

        void ExposeAdjusting(Handler handler)
        {
            handler.Radio("Face target", ref faceTargetIndex, faceTargetOptions, true, true);
            handler.Radio("Adjust target", ref adjustTargetIndex, adjustTargetOptions, true, true);
        }

        void ExposeVelocity(Handler handler)
        {
            averageVelocity = modeState.VelocityReference;
            handler.SliderWithSpeedUnit("Average velocity", ref averageVelocity, 0.05, 1.0, 1.0, false, 5);
            modeState.VelocityReference = averageVelocity;
        }

        void ExposeButtons(Handler handler)
        {
            handler.Button("Start", OnStart);
            handler.Button(isPaused ? "⏵ Continue" : "⏸ Pause", OnTogglePause);
        }

        /// <summary>
        /// The controller answers "isnavigating" with null, true or false. Null and false start at
        /// once, while true asks the user first and starts only when the dialog result equals Yes
        /// (0).
        /// </summary>
        private void OnStart()
        {
            var response = controllerManager.UpdateComplexController("isnavigating");

            if (response == null)
            {
                StartNavigating();
            }
            else if ((bool)response==true)
            {
                var dialogResult = Utility.ShowIsNavigatingMessageBox();
                if ((int)dialogResult == (int)OnGoingTaskAnswer.Yes)
                    StartNavigating();
                
            }
            else
                StartNavigating();

        }

        /// <summary>
        /// Returns before adding any controller when the derived class has no target, so Start
        /// without a selection changes nothing. Otherwise the two toggles are sent before
        /// UpdateReference hands over the target and velocity, and isPaused is cleared so the
        /// button reads Pause again.
        /// </summary>
        private void StartNavigating()
        {
            if(ReferenceIsNull())
                return;

            if (!GetControllerState())
                controllerManager.AddComplexController<T>();

            isPaused = false;
            controllerManager.UpdateComplexController("facetarget", faceTargetIndex == 1);
            controllerManager.UpdateComplexController("correcttrajectory", adjustTargetIndex == 1);
            UpdateReference();
        }

        private void OnTogglePause()
        {
            isPaused = !isPaused;
            controllerManager.UpdateComplexController("pauseunpause", isPaused);
        }

        private void DirtyChecks()
        {
            AdjustingDirtyChecks();
            VelocityDirtyChecks();
            TuningDirtyChecks();
        }

        /// <summary>
        /// Each DirtyCheck key tracks one value for this instance, and a call is sent only when the
        /// check reports that value as changed.
        /// </summary>
        private void AdjustingDirtyChecks()
        {
            if (DirtyCheck.begin(this, "face target").add(faceTargetIndex).isDirty())
                controllerManager.UpdateComplexController("facetarget", faceTargetIndex == 1);

            if (DirtyCheck.begin(this, "adjust target").add(adjustTargetIndex).isDirty())
                controllerManager.UpdateComplexController("correcttrajectory", adjustTargetIndex == 1);
        }

        private void VelocityDirtyChecks()
        {
            if (DirtyCheck.begin(this, "average velocity").add(averageVelocity).isDirty())
                controllerManager.UpdateComplexController("newvelocity", averageVelocity);
        }

        private void TuningDirtyChecks()
        { 
            if(DirtyCheck.begin(this, "DC_navigation").add(alpha_nav).isDirty())
                controllerManager.UpdateComplexController('T', alpha_nav);

        }

        /// <summary>
        /// Status runs first so the controller can exist before the target and buttons act on it.
        /// The dirty checks run last so they see every value edited in this pass.
        /// </summary>
        public void ExposeGui(Handler handler)
        {
            ExposeStatus(handler);
            ExposeReference(handler);
            ExposeAdjusting(handler);
            ExposeVelocity(handler);
            ExposeButtons(handler);
            SetupTuningSection(handler);
            DirtyChecks();
        }
        private void SetupTuningSection(Handler handler)
        {
            handler.Check2("Controllers tunning", ref tuneControllers, true, true);

            if (tuneControllers)
            {
                NavigationTuning(handler); // each settings implements its own tuning
            }
        }

        /// <summary>
        /// Only the local gain is reset here; a later TuningDirtyChecks sees the change and sends
        /// 1.0 to the controller.
        /// </summary>
        protected void OnReset()
        {
            alpha_nav = 1.0;
        }
    }
}
