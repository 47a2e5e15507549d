/*
 * Shows a modal form for choosing a serial port and a device address, then opens a light protocol
 * on that port. ExposeGui binds the port combo, the address field and the Cancel/Add buttons to
 * private fields. The button handler records whether Add was pressed and closes the form.
 * ShowDialog reads those fields once the modal call returns, so the dialog result depends entirely
 * on that state.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;

namespace NaviModel.ROV_Protocols
{
    internal class FlappyAddLightView : SelroNor.AutoForm.Host
    {
        private readonly SelroNor.AutoForm form;
        private readonly string[] availablePorts;

        public FlappyAddLightView()
        {
            // Port names are read once here, and the combo's selected index points into this
            // array.
            availablePorts =  SerialPort.GetPortNames();
            form = new SelroNor.AutoForm(this, "Add light");
        }

        public ROV_Protocols.Lights.BowTechLightSetting ShowDialog()
        {
            form.ShowDialogNoOkCancel(GlobalSingleton.MF);
            // Returns null on Cancel, when the form is closed any other way, or when the index
            // lies past the list; for example, with no ports found the Length is 0, so every index
            // fails.
            if (!addClicked || portIndex >= availablePorts.Length)
                return null;

            var protocol = new Alvetro.Teledyne_Bowtech_LED_K_3200.Protocol.BowtechProtocol(availablePorts[portIndex]);
            try
            {
               protocol.Connect();
            }
            catch (Exception)
            {
                Alvetro.Utils.ECrashLog.writeLogLine($"[Flappy] Failed to connect to BowtechProtocol on port {protocol.Port}.");
                return null;
            }

            return new ROV_Protocols.Lights.BowTechLightSetting(protocol, address);
        }

        private bool addClicked;
        private int portIndex;
        private int address;

        /// <summary>
        /// The index is the button's position in the label array: 0 is Cancel and 1 is Add. Any
        /// other index is ignored.
        /// </summary>
        private void OnButtonClicked(int index)
        {
            switch (index)
            {
                case 0:
                    form.Close();
                    break;
                case 1:
                    addClicked = true;
                    form.Close();
                    break;
            }
        }

        public void ExposeGui(SelroNor.AutoControl.Handler handler)
        {
            handler.Combo("Port", ref portIndex, availablePorts);
            handler.Int("Address", ref address);
            handler.Buttons("   ", new[] {"Cancel", "Add"}, OnButtonClicked);
        }
    }
}
