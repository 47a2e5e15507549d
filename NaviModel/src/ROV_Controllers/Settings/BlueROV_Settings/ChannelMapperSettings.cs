/*
 * Builds a modal form that assigns each thruster of an actuator frame and each instrument of a
 * payload to one of 18 numbered channels. The constructor fills the shared option list once.
 * ExposeGui then draws one combo per thruster followed by one per instrument, and each combo is
 * bound by ref to that object's ZeroBasedIndex. A choice therefore goes straight into the thruster
 * or instrument, with no apply step. ShowDialog opens the form owned by the main window.
 */
using System.Collections.Generic;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;

namespace NaviModel.ROV_Controllers.Settings.BlueROV_Settings
{
    internal class ChannelMapperSettings : Host
    {
        private readonly BaseActuatorFrame thrusterFrame;
        private readonly BasePayload payload;
        private readonly List<string> channelOptions = new List<string>();

        public ChannelMapperSettings(BaseActuatorFrame thrusterFrame, BasePayload payload)
        {
            this.thrusterFrame = thrusterFrame;
            this.payload = payload;
            InitializeChannelOptions();
        }

        private void InitializeChannelOptions()
        {
            // The labels are one-based while the stored index is zero-based, so picking "5" writes
            // 4 into ZeroBasedIndex.
            for (var i = 0; i < 18; i++)
            {
                channelOptions.Add($"{i + 1}");
            }
        }

        public void ExposeGui(Handler handler)
        {
            handler.setNameSize(15);
            handler.JekRow("Instrument").label("                     Channel");

            foreach (BaseThruster thruster in thrusterFrame.Actuators)
            {
                // The ref binding changes the thruster object itself; this form holds no copy to
                // commit or roll back.
                handler.Combo(thruster.Name, ref thruster.ZeroBasedIndex, channelOptions);
            }
            foreach (BaseInstrument instrument in payload.InstrumentPayload.Instruments)
            {
                handler.Combo(instrument.Name, ref instrument.ZeroBasedIndex, channelOptions);
            }
        }

        public void ShowDialog()
        {
            // The form is 2 * 150 = 300 wide and is shown modally over GlobalSingleton.MF.
            new SelroNor.AutoForm(this, "Channel Mapper", 2 * 150, false, null).ShowDialog(GlobalSingleton.MF);
        }
    }
}
