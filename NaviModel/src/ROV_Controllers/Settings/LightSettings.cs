/*
 * Draws controls for two lights, each with an in-use check box, a percentage slider and preset
 * buttons, and drives them through a PWMChannelHandler. Each pass converts the light's stored
 * value into a 0–100 percentage for the slider and converts the slider position back into the
 * light's own range. It then illuminates the light and sets its PWM, so the output is refreshed on
 * every pass whether or not anything changed. Presets take the same illuminate-and-PWM path from a
 * button callback.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.ROV_Controllers.Settings;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Simulator;
using System;

namespace NaviModel.ROV_Controllers.Settings
{
    internal class LightSettings : Host
    {
        private enum LightPreset
        {
            Zero,
            Thirty,
            Fifty,
            Hundred
        }

        private const int Hundred = 100;
        private const int Zero = 0;
        private readonly PWMChannelHandler channelHandler;
        private readonly BlueROVLightInstrument light1;
        private readonly BlueROVLightInstrument light2;

        public LightSettings(PWMChannelHandler channelHandler, BlueROVLightInstrument light1, BlueROVLightInstrument light2)
        {
            this.channelHandler = channelHandler;
            this.light1 = light1;
            this.light2 = light2;
        }

        private void OnApplyLight1Preset(int buttonIndex)
        {
            // The button index maps straight onto LightPreset: 0, 1, 2 and 3 give Zero, Thirty,
            // Fifty and Hundred, matching the labels "0%", "30%", "50%" and "100%". The next pass
            // reads the new value back into the slider.
            var preset = (LightPreset)buttonIndex;
            double percent = GetPresetValue(preset);
            double normalizedProtocol = Normalizer.Normalize(percent, 0, 100, light1.GetMinValue(), light1.GetMaxValue());

            light1.Illuminate(normalizedProtocol);
            channelHandler.SetLightPWM(light1);
        }

        private void OnApplyLight2Preset(int buttonIndex)
        {
            var preset = (LightPreset)buttonIndex;
            double percent = GetPresetValue(preset);
            double normalizedProtocol = Normalizer.Normalize(percent, 0, 100, light2.GetMinValue(), light2.GetMaxValue());

            light2.Illuminate(normalizedProtocol);
            channelHandler.SetLightPWM(light2);
        }

        private double GetPresetValue(LightPreset preset)
        {
            switch (preset)
            {
                case LightPreset.Zero: return 0;
                case LightPreset.Thirty: return 30;
                case LightPreset.Fifty: return 50;
                case LightPreset.Hundred: return 100;
                // An index outside the four presets falls back to 0 percent.
                default: return 0;
            }
        }

        public void ExposeGui(Handler handler)
        {
            SetupLight(handler);
        }

        private void SetupLight(Handler handler)
        {
            handler.setNameSize(16);
            handler.LabelHeader("Light Control");

            SetupLight(handler, light1);
            SetupLight(handler, light2);
        }
        private string GetSpaces(int count)
        {
            string spaces = string.Empty;
            for (int i = 0; i < count; i++)
            {
                spaces += " ";
            }
            return spaces;
        }

        private void SetupLight(Handler handler, BlueROVLightInstrument light)
        {

            handler.LabelHeader(string.Format("Light {0}", light.LightNumber));

            // Light 1 gets one trailing space and light 2 gets two, so the "In use" and "Presets"
            // labels differ between the two lights.
            string spaces = GetSpaces(light.LightNumber);


            handler.Check("In use" + spaces, ref light.InUse, false, true, true);

            // The percentage is recomputed from light.Value on every pass, so a value set by a
            // preset callback appears on the slider here.
            double percent = Normalizer.Normalize(light.Value, light.GetMinValue(), light.GetMaxValue(), 0, 100);
           
            handler.Slider(light.Name, ref percent, 0, 100, false, true);

            double normalizedProtocol = Normalizer.Normalize(percent, 0, 100, light.GetMinValue(), light.GetMaxValue());

            

            light.Illuminate(normalizedProtocol);
            channelHandler.SetLightPWM(light);

            // A reference comparison picks the preset callback: light2 gets OnApplyLight2Preset,
            // and any other light, including light1, gets the light 1 callback.
            Action<int> onPreset = light == light2 ? (Action<int>)OnApplyLight2Preset : OnApplyLight1Preset;
            handler.Buttons("Presets" + spaces, new[] { "0%", "30%", "50%", "100%" }, onPreset);


        }
    }
}
