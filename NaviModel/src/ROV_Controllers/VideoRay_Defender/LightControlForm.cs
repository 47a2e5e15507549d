/*
 * Draws a light slider and three preset buttons and sends each change to the light instrument
 * given at construction. The instrument works on a 0..1 scale and the slider on 0..100, so the
 * value is multiplied by 100 for display and by 0.01 before Illuminate.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using static SelroNor.AutoControl;

namespace NaviModel.ROV_Controllers.VideoRay_Defender
{
    class LightControlForm : SelroNor.AutoForm.Host
    {
        enum LightPreset
        {
            Off = 0,
            Middle,
            Full
        }

        private readonly BaseLightInstrument lightInstrument;

        public LightControlForm(BaseLightInstrument lightInstrument)
        {
            this.lightInstrument = lightInstrument;
        }

        private void HandleLightSlider(Handler handler)
        {
            // e.g. an instrument value of 0.4 shows as 40, and a slider left at 40 sends
            // Illuminate(0.4) on every draw.
            double value = lightInstrument.Value * 100;
            handler.Slider("Light", ref value, 0, 100);
            this.lightInstrument.Illuminate(value * 0.01);
        }

        private void HandleLightPreset(Handler handler)
        {
            handler.Buttons("Light %", new string[] { "0%", "50%", "100%" }, OnLightPresetClick);
        }

        /// <summary>
        /// Index 0 calls TurnOff instead of Illuminate(0); an index outside 0..2 does nothing.
        /// </summary>
        private void OnLightPresetClick(int index)
        {
            switch ((LightPreset)index)
            {
                case LightPreset.Off:
                    this.lightInstrument.TurnOff();
                    break;
                case LightPreset.Middle:
                    this.lightInstrument.Illuminate(0.5d);
                    break;
                case LightPreset.Full:
                    this.lightInstrument.Illuminate(1);
                    break;
            }
        }

        public void ExposeGui(Handler handler)
        {
            HandleLightSlider(handler);
            HandleLightPreset(handler);
        }
    }
}
