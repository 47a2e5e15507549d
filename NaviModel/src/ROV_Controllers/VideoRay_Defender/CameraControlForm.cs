/*
 * Draws a camera panel for tilt, zoom and focus and sends the operator's input to two objects
 * given at construction: the camera instrument handles tilt, and the camera control handles zoom
 * and focus. ExposeGui draws the tilt slider, tilt presets, zoom slider, zoom presets and focus
 * buttons in that order. Each slider starts from the object's current value, rescaled from its own
 * minimum–maximum range to -100..100, and the result is scaled back before it is sent. Each button
 * row passes the clicked index to a handler that casts it to a private enum, so each enum's order
 * must match its label array.
 */
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel.ROV_Controllers.VideoRay_Defender
{
    class CameraControlForm : Host
    {
        /// <summary>
        /// Values 0..2 match the positions of the "Down", "Center", "Up" labels.
        /// </summary>
        enum TiltPreset
        {
            Down = 0,
            Center,
            Up
        }

        enum ZoomPreset
        {
            AllIn = 0,
            Middle,
            AllOut
        }

        enum Focus
        {
            FocusMinus = 0,
            Macro,
            Auto,
            Infinite,
            FocusPlus
        }

        readonly DefenderCameraInstrument cameraInstrument;
        readonly DefenderCameraControl cameraControl;

        public CameraControlForm(DefenderCameraInstrument cameraInstrument, DefenderCameraControl cameraControl)
        {
            this.cameraInstrument = cameraInstrument;
            this.cameraControl = cameraControl;
        }

        /// <summary>
        /// The tilt slider is always drawn, but when UseSmoothTilt is set, its value is never
        /// passed to Tilt.
        /// </summary>
        private void HandleCameraTiltSlider(Handler handler)
        {
            double value = Utility.ScaleValueToNewRange(cameraInstrument.Value, cameraInstrument.GetMinValue(), cameraInstrument.GetMaxValue(), -100, 100);
            handler.Slider("Tilt", ref value, -100, 100);
            if (cameraInstrument.UseSmoothTilt)
            {
                return;
            }
            double convertedValue = Utility.ScaleValueToNewRange(value, -100, 100, cameraInstrument.GetMinValue(), cameraInstrument.GetMaxValue());
            cameraInstrument.Tilt(convertedValue);
        }

        private void HandleCameraTiltPresets(Handler handler)
        {
            handler.Buttons("Tilt %", new string[] { "Down", "Center", "Up" }, OnTiltPresetClick);
        }

        /// <summary>
        /// An index outside the enum matches no case, so nothing is sent.
        /// </summary>
        private void OnTiltPresetClick(int index)
        {
            switch ((TiltPreset) index)
            {
                case TiltPreset.Down:
                    this.cameraInstrument.Tilt(cameraInstrument.GetMinValue());
                    break;
                case TiltPreset.Center:
                    // Center uses the instrument's zero value rather than the midpoint of its
                    // minimum and maximum.
                    this.cameraInstrument.Tilt(this.cameraInstrument.GetZeroValue());
                    break;
                case TiltPreset.Up:
                    this.cameraInstrument.Tilt(cameraInstrument.GetMaxValue());
                    break;
            }
        }

        /// <summary>
        /// SetZoom is called on every draw, even when the slider has not moved, with the current
        /// zoom rescaled out to -100..100 and back.
        /// </summary>
        private void HandleCameraZoomSlider(Handler handler)
        {
            double value = Utility.ScaleValueToNewRange(cameraControl.ZoomLevel, cameraControl.ZoomMin, cameraControl.ZoomMax, -100, 100);
            handler.Slider("Zoom", ref value, -100, 100);
            double convertedValue = Utility.ScaleValueToNewRange(value, -100, 100, cameraControl.ZoomMin, cameraControl.ZoomMax);
            cameraControl.SetZoom(convertedValue);
        }

        private void HandleCameraZoomPresets(Handler handler)
        {
            handler.Buttons("Zoom %", new string[] { "All in", "Middle", "All out" }, OnZoomPresetClick);
        }

        private void OnZoomPresetClick(int index)
        {
            switch ((ZoomPreset) index)
            {
                case ZoomPreset.AllIn:
                    this.cameraControl.SetZoom(this.cameraControl.ZoomMin);
                    break;
                case ZoomPreset.Middle:
                    // Midpoint of the range, e.g. ZoomMin 0 and ZoomMax 10 give zoom 5.
                    this.cameraControl.SetZoom((this.cameraControl.ZoomMax + this.cameraControl.ZoomMin) / 2);
                    break;
                case ZoomPreset.AllOut:
                    this.cameraControl.SetZoom(this.cameraControl.ZoomMax);
                    break;
            }
        }

        private void HandleCameraFocus(Handler handler)
        {
            handler.Buttons("Focus", new string[] { "Focus-", "Macro", "Auto", "Infinity", "Focus+" }, OnFocusClick);
        }

        /// <summary>
        /// "Focus-" maps to FocusIn and "Focus+" maps to FocusOut; the other three buttons map to
        /// the options of the same name.
        /// </summary>
        private void OnFocusClick(int index)
        {
            switch ((Focus) index)
            {
                case Focus.FocusMinus:
                    this.cameraControl.SetFocus(DefenderCameraControl.FocusOption.FocusIn);
                    break;
                case Focus.Macro:
                    this.cameraControl.SetFocus(DefenderCameraControl.FocusOption.Macro);
                    break;
                case Focus.Auto:
                    this.cameraControl.SetFocus(DefenderCameraControl.FocusOption.Auto);
                    break;
                case Focus.Infinite:
                    this.cameraControl.SetFocus(DefenderCameraControl.FocusOption.Infinite);
                    break;
                case Focus.FocusPlus:
                    this.cameraControl.SetFocus(DefenderCameraControl.FocusOption.FocusOut);
                    break;
            }
        }

        public void ExposeGui(Handler handler)
        {
            HandleCameraTiltSlider(handler);
            HandleCameraTiltPresets(handler);
            HandleCameraZoomSlider(handler);
            HandleCameraZoomPresets(handler);
            HandleCameraFocus(handler);
        }
    }
}
