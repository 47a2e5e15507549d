/*
 * Routes diagnostic answers from an MSS client onto the vehicle model. The constructor subscribes
 * to the client's message event, and each incoming package is dispatched by its payload type into
 * the matching actuator or instrument. Dispose removes the handler; until it is called, the client
 * keeps invoking this receiver.
 */
using System;
using System.Linq;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    /// <summary>
    /// Takes the answers coming in on an MSS client to the vehicle: a thruster answer goes to the
    /// Defender thruster with the answering node id, an LED answer to the light instrument.
    /// </summary>
    internal class MSSReceiver : IDisposable
    {
        private readonly IMSSClient client;
        private readonly BaseActuatorFrame actuatorFrame;
        private readonly BasePayload payload;

        public MSSReceiver(IMSSClient client, BaseActuatorFrame actuatorFrame, BasePayload payload)
        {
            this.client = client;
            this.actuatorFrame = actuatorFrame;
            this.payload = payload;
            // Fields are assigned before subscribing, so the handler never sees them unset.
            this.client.OnMessageReceived += Client_OnMessageReceived;
        }

        private void Client_OnMessageReceived(IMSSPackage package)
        {
            if (package.Payload is MSSResponseThrusterStandard thrusterResponse)
            {
                byte nodeId = package.Header.GetNetworkId();
                // The header's network id must equal a DefenderThruster's Id; if no thruster
                // matches, the null-conditional call below drops the answer.
                DefenderThruster thruster = actuatorFrame.Actuators.OfType<DefenderThruster>().FirstOrDefault(t => t.Id == nodeId);
                thruster?.SetDiagnostics(thrusterResponse.RPM, thrusterResponse.BusVoltage, thrusterResponse.BusCurrent, thrusterResponse.Temperature);
            }
            else if (package.Payload is MSSResponseLEDStandard ledResponse)
            {
                DefenderLightInstrument light = payload.InstrumentPayload.GetInstrumentOfType<DefenderLightInstrument>();
                // LED answers have no RPM, so 0 fills the slot thrusters use for it. Payloads of
                // any other type are ignored.
                light?.SetDiagnostics(0, ledResponse.BusVoltage, ledResponse.BusCurrent, ledResponse.Temperature);
            }
        }

        public void Dispose()
        {
            client.OnMessageReceived -= Client_OnMessageReceived;
        }
    }
}
