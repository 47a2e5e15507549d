/*
 * Turns the light instruments of a payload into the single illumination value of LightRequest,
 * switching each light off first when asked. Every light found overwrites the same field, so with
 * several lights the last one in the list sets the value.
 */
using System.Collections.Generic;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender
{
    class DefenderLightManager
    {
        public MSSLightRequest LightRequest { get; private set; } = new MSSLightRequest();

        public void SetLight(BasePayload payload, bool zeroOutThrust)
        {
            // Only instruments of type DefenderLightInstrument are taken, and the parameter named
            // zeroOutThrust is passed on as the zeroOutLight flag.
            List<DefenderLightInstrument> lights = payload.InstrumentPayload.GetInstrumentsOfType<DefenderLightInstrument>();
            SetLight(lights, zeroOutThrust);
        }

        public void SetLight(List<DefenderLightInstrument> lights, bool zeroOutLight)
        {
            if (lights == null) { return; }

            foreach (DefenderLightInstrument light in lights)
            {
                if (light != null)
                {
                    SetLight(light, zeroOutLight);
                }
            }
        }

        public void SetLight(DefenderLightInstrument light, bool zeroOutLight)
        {
            if (light == null) { return; }

            if (zeroOutLight)
            {
                // TurnOff runs before light.Value is read below, so the request carries the value
                // the light has after being switched off.
                light.TurnOff();
            }

            // light.Id is cast to byte and is used here only in the debug label.
            SetLight((byte)light.Id, light.Value);
        }

        private void SetLight(byte nodeId, double illumination)
        {
            if (ROV.DebugMode)
            {
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel,
                    illumination,
                    $"Light {nodeId} Illumination",
                    "Light data");
            }

            LightRequest.Illumination = (float)illumination;
        }
    }
}
