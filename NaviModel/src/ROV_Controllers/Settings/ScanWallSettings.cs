/*
 * Drives a vertical wall-scan controller from a panel that is redrawn on every GUI pass. ExposeGui
 * draws the controls and reconciles the Status radio with modeState.ScanWallControlOn. Switching
 * on adds VerticalScanWall and reads its three responsiveness values back into the tuning sliders;
 * switching off removes the controller and clears heading correction. Dirty checks then send
 * changed heading correction and responsiveness values. Start adds the controller if needed and
 * calls the owner's ResetLocalPosition callback. It then sends distance, max horizontal, min
 * altitude, start direction, spacing and velocity in one call, followed by the heading-correction
 * flag. Pause toggles only while the scan is on.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;

namespace NaviModel.ROV_Controllers.Settings
{
    internal class ScanWallSettings : Host
    {
        private readonly IControllerManager controllerManager;
        private readonly ROVModeState modeState;
        /// <summary>
        /// Supplied by the owner and invoked on every Start, before the references are sent, so
        /// each scan begins from a freshly reset local position.
        /// </summary>
        private readonly Action ResetLocalPosition;
        private bool isPaused;
        private int statusIndex;
        private bool tuneControllers;
        /// <summary>
        /// Geometry references edited in XY units: max horizontal 5, min altitude 1, wall distance
        /// 1 and line spacing 0.25 by default.
        /// </summary>
        private double maxHorizontalReference = 5d;
        private double MinAltitudeReference = 1d;
        private double distanceReference = 1d;
        private readonly List<string> startDirectionOptions = new List<string> { "LEFT", "RIGHT" };
        private readonly List<string> statusOptions = new List<string> { "OFF", "ON" };
        private readonly List<string> correctHeadingOptions = new List<string> { "OFF", "ON" };
        private double spacingReference = 0.25;
        private double averageVelocity = 0.2;
        /// <summary>
        /// Index 1 is "RIGHT"; Start sends startDirectionIndex == 1, so true means the scan starts
        /// to the right.
        /// </summary>
        private int startDirectionIndex = 1;
        /// <summary>
        /// Responsiveness values for distance, heading and navigation, each reset to 1 by OnReset
        /// and overwritten from the controller when the scan is switched on here.
        /// </summary>
        private double alpha_distance = 1;
        private double alpha_heading = 1;
        private double alpha_nav = 1;
        private int correctHeadingIndex;

        public ScanWallSettings(ROVModeState modeState, Action ResetLocalPosition, IControllerManager controllerManager)
        {
            this.modeState = modeState;
            this.ResetLocalPosition = ResetLocalPosition;
            this.controllerManager = controllerManager;
        }

        private void ExposeStatus(Handler handler)
        {
            // Resynced from modeState on every pass so the radio matches the real state; the
            // switch acts only when the user's pick differs.
            statusIndex = modeState.ScanWallControlOn ? 1 : 0;
            handler.Radio("Status", ref statusIndex, statusOptions);
            switch (statusIndex)
            {
                case 0 when modeState.ScanWallControlOn:
                    controllerManager.RemoveComplexController();
                    // Turning off also sets heading correction to OFF; the "face target" dirty
                    // check then sends false on the same pass.
                    correctHeadingIndex = 0;
                    break;

                case 1 when !modeState.ScanWallControlOn:
                    controllerManager.AddComplexController<VerticalScanWall>();
                    // Each returned value is cast to double, and the sliders then start from what
                    // the new controller holds.
                    alpha_distance = (double)controllerManager.UpdateComplexController("alphadistance");
                    alpha_nav = (double)controllerManager.UpdateComplexController("alphanav");
                    alpha_heading = (double)controllerManager.UpdateComplexController("alphaheading");
                    break;
            }
        }

        private void ExposeReference(Handler handler)
        {
            handler.DoubleWithXYUnit("Distance", ref distanceReference);
            handler.DoubleWithXYUnit("Max horizontal", ref maxHorizontalReference);
            handler.DoubleWithXYUnit("Min altitude", ref MinAltitudeReference);
        }

        private void ExposeOverlap(Handler handler)
        {
            handler.DoubleWithXYUnit("Spacing", ref spacingReference);
        }

        private void ExposeStartDirection(Handler handler)
        {
            handler.Radio("Start direction", ref startDirectionIndex, startDirectionOptions);
        }

        private void ExposeVelocity(Handler handler)
        {
            handler.SliderWithSpeedUnit("Velocity", ref averageVelocity, 0.05d, 1d, 1);
        }

        private void ExposeButtons(Handler handler)
        {
            handler.Button("Start", OnStart);
            handler.Button(isPaused ? "⏵ Continue" : "⏸ Pause", OnTogglePause);
        }

        private void ExposeAdjusting(Handler handler)
        {
            handler.Radio("Heading correction: ", ref correctHeadingIndex, correctHeadingOptions);
        }

        private void OnStart()
        {
            if (!modeState.ScanWallControlOn)
            {
                controllerManager.AddComplexController<VerticalScanWall>();
            }
            ResetLocalPosition.Invoke();

            // The arguments are positional, mixing doubles and a bool, and must stay in this
            // order: distance, max horizontal, min altitude, start-right, spacing, velocity.
            controllerManager.UpdateComplexController(distanceReference,
                                                      maxHorizontalReference,
                                                      MinAltitudeReference,
                                                      startDirectionIndex == 1,
                                                      spacingReference,
                                                      averageVelocity);
            controllerManager.UpdateComplexController("correctheading", correctHeadingIndex == 1);
        }

        private void OnTogglePause()
        {
            // Pausing is ignored while no scan controller is active.
            if (!modeState.ScanWallControlOn) return;

            isPaused = !isPaused;

            controllerManager.UpdateComplexController("pauseunpause", isPaused);
        }

        private void SetupTuningSection(Handler handler)
        {
            handler.Check2("Controllers tunning", ref tuneControllers);
            if (!tuneControllers) return;

            handler.LabelHeader("←   Conservative  ｜  Aggressive   → ");
            handler.Label("  ");
            if (modeState.ScanWallControlOn)
            {
                handler.Slider("Distance keeping responsiveness: ", ref alpha_distance, 0.5d, 2d);
                handler.Slider("Navigation responsiveness: ", ref alpha_nav, 0.5d, 1.5d);
                // The heading slider is shown only while heading correction is ON, since
                // alpha_heading matters only then.
                if (correctHeadingIndex == 1)
                {
                    handler.Slider("Heading responsiveness: ", ref alpha_heading, 0.5d, 2d);
                }
                handler.Button("Reset parameters", OnReset);
            }
        }

        private void OnReset()
        {
            // Only the fields are reset; the dirty checks send all three values on the same pass.
            alpha_distance = 1;
            alpha_nav = 1;
            alpha_heading = 1;
        }

        private void DirtyChecks()
        {
            // Heading correction is checked before the responsiveness values.
            AdjustingDirtyChecks();

            if (DirtyCheck.begin(this, "Alpha distance_exp").add(alpha_distance).isDirty())
                {
                    // Distance responsiveness goes under 'T', navigation under 'N', and heading
                    // under 'A' with a leading 0d argument.
                    controllerManager.UpdateComplexController('T', alpha_distance);
                }

            if (DirtyCheck.begin(this, "DC_navigation").add(alpha_nav).isDirty())
            {
                controllerManager.UpdateComplexController('N', alpha_nav);
            }
            if (DirtyCheck.begin(this, "Alpha Heading_exp").add(alpha_heading).isDirty())
            {
                controllerManager.UpdateComplexController('A', 0d, alpha_heading);
            }
        }

        private void AdjustingDirtyChecks()
        {
            // Despite the key name, this tracks the heading-correction radio.
            if (DirtyCheck.begin(this, "face target").add(correctHeadingIndex).isDirty())
            {
                controllerManager.UpdateComplexController("correctheading", correctHeadingIndex == 1);
            }
        }

        public void ExposeGui(Handler handler)
        {
            // Status comes first so a controller added on this pass exists before DirtyChecks
            // sends changes at the end.
            ExposeStatus(handler);

            ExposeReference(handler);
            ExposeOverlap(handler);
            ExposeStartDirection(handler);
            ExposeVelocity(handler);
            ExposeButtons(handler);
            ExposeAdjusting(handler);

            SetupTuningSection(handler);

            DirtyChecks();
        }
    }
}
