/*
 * Drives an orbit controller from a settings panel that is redrawn on every GUI pass. ExposeGui
 * draws the controls in a fixed order. It first reconciles the Status radio with
 * modeState.OrbitControlOn, adding or removing AngleBasedOrbitController when the user's choice
 * differs. It then runs dirty checks that send changed direction, mode, responsiveness and
 * velocity to the controller manager. Radius, direction and velocity are sent together, along with
 * face target and mode, only when Start is pressed, and Start adds the controller first if it is
 * not running. Individual settings travel to the manager under string keys or single-character
 * tags.
 */
using System.Collections.Generic;
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;

namespace NaviModel.ROV_Controllers.Settings
{
    internal class OrbitSettings : Host
    {
        private readonly IControllerManager controllerManager;
        private readonly ROVModeState modeState;

        private bool isPaused;

        private readonly List<string> directionOptions = new List<string> { "Clockwise", "Counterclockwise" };
        private readonly List<string> modeOptions = new List<string> { "Manual", "Automatic" };
        private readonly List<string> statusOptions = new List<string> { "OFF", "ON" };
        private readonly List<string> faceTargetOptions = new List<string> { "OFF", "ON" };

        /// <summary>
        /// The average velocity slider limits this value to 0.05 to 1.
        /// </summary>
        private double averageVelocity = 0.2;
        private double radiusReference = 1d;

        private bool clockwise = true;

        /// <summary>
        /// Index 1 is "Automatic", so orbiting defaults to automatic mode.
        /// </summary>
        private int modeIndex = 1;
        private int statusIndex;
        private bool tuneControllers;

        /// <summary>
        /// Orbit responsiveness, limited to 0.5 to 1.5 by the tuning slider; it is overwritten with
        /// the controller's "alpha" value whenever the controller is switched on here.
        /// </summary>
        private double alpha_nav = 1;

        /// <summary>
        /// Index 1 is "ON", so facing the target is enabled by default.
        /// </summary>
        private int faceTargetIndex = 1;
        private int directionIndex;

        public OrbitSettings(ROVModeState modeState, IControllerManager controllerManager)
        {
            this.modeState = modeState;
            this.controllerManager = controllerManager;
        }

        private void ExposeStatus(Handler handler)
        {
            // Resynced from modeState on every pass, so the radio shows the real state even if
            // orbit control changed elsewhere; the switch below acts only when the user's pick
            // differs from that state.
            statusIndex = modeState.OrbitControlOn ? 1 : 0;

            handler.Radio("Status", ref statusIndex, statusOptions);

            switch (statusIndex)
            {
                case 0 when modeState.OrbitControlOn:
                    controllerManager.RemoveComplexController();
                    break;

                // Switching on also reads "alpha" back from the new controller, so the tuning
                // slider starts from the controller's value. The result is cast to double.
                case 1 when !modeState.OrbitControlOn:
                    controllerManager.AddComplexController<AngleBasedOrbitController>();
                    alpha_nav = (double)controllerManager.UpdateComplexController("alpha");
                    break;
            }
        }

        private void ExposeReference(Handler handler)
        {
            handler.DoubleWithXYUnit("Radius", ref radiusReference);
        }

        private void ExposeDirection(Handler handler)
        {
            handler.Radio("Direction of rotation", ref directionIndex, directionOptions, new[] { "TurnCW", "TurnCCW" }, true);

            // Derived on every pass: index 0 ("Clockwise") gives true, and this value is what the
            // direction dirty check sends.
            clockwise = directionIndex == 0;
        }

        private void ExposeMode(Handler handler)
        {
            handler.Radio("Mode", ref modeIndex, modeOptions);
        }

        private void ExposeVelocity(Handler handler)
        {
            handler.SliderWithSpeedUnit("Average velocity", ref averageVelocity, 0.05d, 1d, 1);
        }

        private void ExposeButtons(Handler handler)
        {
            handler.Button("Start", OnStart);
            // The caption follows isPaused, which changes only through OnTogglePause.
            handler.Button(isPaused ? "⏵ Continue" : "⏸ Pause", OnTogglePause);
        }

        private void ExposeAdjusting(Handler handler)
        {
            handler.Radio("Face target", ref faceTargetIndex, faceTargetOptions);
        }

        private void SetupTuningSection(Handler handler)
        {
            handler.Check2("Controllers tunning", ref tuneControllers);
            // Tuning stays hidden until the checkbox is ticked, and the slider appears only while
            // orbit control is on.
            if (!tuneControllers) return;

            handler.LabelHeader("←   Conservative  ｜  Aggressive   → ");
            handler.Label("  ");
            if (modeState.OrbitControlOn)
            {
                handler.Slider("Orbiting responsiveness: ", ref alpha_nav, 0.5d, 1.5d);
                handler.Button("Reset parameters", OnReset);
            }
        }

        private void OnReset()
        {
            // Only the field is reset; the DC_navigation dirty check sends the new value to the
            // controller on the same pass.
            alpha_nav = 1;
        }

        private void OnStart()
        {
            if (!modeState.OrbitControlOn)
            {
                controllerManager.AddComplexController<AngleBasedOrbitController>();
            }

            // Sends radius, clockwise (index 0) and average velocity together as the orbit
            // references.
            controllerManager.UpdateComplexController((radiusReference),
                                                       (directionIndex == 0),
                                                      (averageVelocity));
            controllerManager.UpdateComplexController("facetarget", faceTargetIndex == 1);
            // Index 0 of modeOptions is "Manual", so this flag is true only for manual mode.
            controllerManager.UpdateComplexController("manualorbit", modeOptions[modeIndex] == "Manual");
        }

        private void OnTogglePause()
        {
            // Pausing is ignored while no orbit controller is active, so isPaused cannot flip
            // without a controller to receive it.
            if (!modeState.OrbitControlOn) return;

            isPaused = !isPaused;
            
            controllerManager.UpdateComplexController("pauseunpause", isPaused);
        }

        private void DirtyChecks()
        {
            if (DirtyCheck.begin(this, "direction").add(directionIndex).isDirty())
            {
                controllerManager.UpdateComplexController("direction", clockwise);
            }

            if (DirtyCheck.begin(this, "modechanged").add(modeIndex).isDirty())
            {
                controllerManager.UpdateComplexController("manualorbit", modeOptions[modeIndex] == "Manual");
            }

            if (DirtyCheck.begin(this, "DC_navigation").add(alpha_nav).isDirty())
            {
                // The responsiveness value is sent under the 'T' tag rather than a string key.
                controllerManager.UpdateComplexController('T', alpha_nav);
            }
            if (DirtyCheck.begin(this, "velocity").add(averageVelocity).isDirty())
            {
                controllerManager.UpdateComplexController("velocity", averageVelocity);
            }
            
        }

        public void ExposeGui(Handler handler)
        {
            // Status is handled first so that a controller added on this pass already exists when
            // DirtyChecks sends changes at the end.
            ExposeStatus(handler);

            ExposeReference(handler);
            ExposeDirection(handler);
            ExposeMode(handler);
            ExposeVelocity(handler);
            ExposeAdjusting(handler);
            ExposeButtons(handler);

            SetupTuningSection(handler);

            DirtyChecks();
        }
    }
}
