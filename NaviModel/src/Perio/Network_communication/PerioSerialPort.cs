/*
 * Adapts a System.IO.Ports serial line to the BasePerioPort contract. The constructor builds the
 * port from the serial settings and subscribes to incoming data. Open and Close set the connection
 * state and fire a matching status event. Received text is added to the shared input buffer before
 * the base handler runs. Send writes text straight to the line.
 */
using System;
using System.IO.Ports;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Network_communication.Network_Settings;

namespace NaviModel.Perio.Network_communication
{
    internal class PerioSerialPort : BasePerioPort, IDisposable
    {
        private readonly SerialNetworkSettings settings;
        private readonly SerialPort serialPort;

        public PerioSerialPort(SerialNetworkSettings settings){
            this.settings = settings;
            this.serialPort = new SerialPort(settings.Port, settings.BaudRate, settings.Parity, settings.DataBits, settings.StopBits);
            // Subscribed at construction, before Open, so data arriving right after the port opens
            // is not missed.
            this.serialPort.DataReceived += SerialPort_DataReceived;
        }
        ~PerioSerialPort()
        {
            this.Dispose();
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Appends to any unprocessed text, so a sentence split across events stays whole;
            // SerialPort raises this on its own thread.
            this.inputBuffer += string.Join("", this.serialPort.ReadExisting());
            this.HandleInternalReceived();
        }


        public override bool Open()
        {
            try
            {
                // Any failure here, such as a missing or busy port, becomes a false result and a
                // Disconnected event rather than an exception.
                this.serialPort.Open();
                this.ConnectionState = PortConnectionState.Connected;
                this.FireConnectionEvent(new ConnectionStatusEvent()
                {
                    Event = ConnectionStatusEvent.EventType.Connected
                });
                return true;
            }
            catch (Exception) {
                this.ConnectionState = PortConnectionState.Disconnected;
                this.FireConnectionEvent(new ConnectionStatusEvent()
                    {
                        Event = ConnectionStatusEvent.EventType.Disconnected
                    });
                return false;
            };

        }

        /// <summary>
        /// Always returns true and always reports Disconnected, even when closing throws or the
        /// port was never opened.
        /// </summary>
        public override bool Close()
        {
            try
            {
                this.serialPort.Close();
                return true;
            }
            catch (Exception) { return true; }
            finally
            {
                this.ConnectionState = PortConnectionState.Disconnected;
                this.FireConnectionEvent(new ConnectionStatusEvent()
                {
                    Event = ConnectionStatusEvent.EventType.Disconnected
                });
            };
        }

        /// <summary>
        /// Returns false on any write failure, including a write before Open succeeds; no
        /// connection event is fired.
        /// </summary>
        public override bool Send(string message)
        {
            try
            {
                this.serialPort.Write(message);
                return true;
            }
            catch (Exception){ return false; };
        }

        public override INetworkSettings GetNetworkSettings()
        {
            return settings;
        }

        /// <summary>
        /// Dispose, which the finalizer also calls, only closes the port, so it fires a
        /// Disconnected event as well.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
