/*
 * Wraps a TCP port object aimed at the endpoint built from TCPNetworkSettings and adapts it to the
 * BasePerioPort contract. Outgoing strings are ASCII-encoded and written as bytes. Incoming byte
 * chunks are appended to the inherited inputBuffer, and the base class splits them into
 * CRLF-terminated sentences that are raised as RadioDataEvent. State notifications from the inner
 * port become ConnectionState values and connection events, and reconnectingSince records when the
 * current run of reconnect attempts began.
 */
using Alvetro.Utils.AlvetroIO;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Network_communication.Network_Settings;
using System;
using System.Net;
using System.Text;

namespace NaviModel.Perio.Network_communication
{
    internal class PerioTCPPort : BasePerioPort, IDisposable
    {
        private readonly ETcpPort port;

        private readonly TCPNetworkSettings settings;
        private readonly IPEndPoint remoteEndPoint;

        /// <summary>
        /// The accessors attach handlers directly to the inner port, so the inner port raises these
        /// exceptions itself without passing through this class.
        /// </summary>
        public event TCPPortExceptionEventHandler PortException
        {
            add { port.PortException += value; }
            remove { port.PortException -= value; }
        }

        protected DateTime reconnectingSince = DateTime.MinValue;

        public PerioTCPPort(TCPNetworkSettings settings)
        {
            this.settings = settings;
            remoteEndPoint = new IPEndPoint(IPAddress.Parse(settings.IP), int.Parse(settings.Port));
            port = new ETcpPort(remoteEndPoint, 30000);

            port.PortDataReceived += new TCPPortDataReceivedEventHandler(InternalDataReceivedEvent);
            // Subscribers to PortException are attached directly to the port by the event accessors.
            port.PortStateChanged += new TCPPortConnectionStateEventHandler(InternalPortStateChanged);
        }

        public override bool Open()
        {
            // Opening is done by pointing the inner port at the configured endpoint; the result of
            // ChangeRemote is returned unchanged.
            return port != null && port.ChangeRemote(remoteEndPoint);
        }

        public override bool Close()
        {
            return port != null && port.Close();
        }

        /// <summary>
        /// Attempt to send a sentence to the host with raw bytes
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Send(byte[] data)
        {
            return port != null && port.Write(data);
        }

        /// <summary>
        /// Attempt to send a sentence to the host
        /// </summary>
        /// <param name="sentence"></param>
        /// <returns></returns>
        public override bool Send(string sentence)
        {
            // Encoding.ASCII replaces any character above 127 with '?', so non-ASCII text is not
            // sent as typed.
            return Send(Encoding.ASCII.GetBytes(sentence));
        }

        protected void InternalPortStateChanged(TCPConState state)
        {
            switch (state)
            {
                case TCPConState.Connected:
                    // Clearing the start time means the next Reconnecting notification begins a
                    // new timestamp.
                    reconnectingSince = DateTime.MinValue;
                    ConnectionState = PortConnectionState.Connected;
                    FireConnectionEvent(new ConnectionStatusEvent()
                    {
                        Event = ConnectionStatusEvent.EventType.Connected
                    });
                    break;

                case TCPConState.Disconnected:
                    reconnectingSince = DateTime.MinValue;
                    ConnectionState = PortConnectionState.Disconnected;
                    FireConnectionEvent(new ConnectionStatusEvent()
                    {
                        Event = ConnectionStatusEvent.EventType.Disconnected
                    });
                    break;

                case TCPConState.Reconnecting:
                    // Only the first Reconnecting notification in a run stores the time; if the
                    // first arrives at T and more follow, every event still reports T until
                    // Connected or Disconnected resets it.
                    if (reconnectingSince == DateTime.MinValue)
                        reconnectingSince = DateTime.Now;
                    ConnectionState = PortConnectionState.Reconnecting;
                    FireConnectionEvent(new ReconnectionStatusEvent()
                    {
                        Event = ConnectionStatusEvent.EventType.Reconnecting,
                        ReconnectingSince = reconnectingSince
                    });
                    break;
            }
        }

        protected void InternalDataReceivedEvent(long timestamp, byte[] data, IPEndPoint remoteEndPoint)
        {
            // Appending keeps a partial sentence from the previous chunk: "ABC" followed by
            // "D\r\nE" becomes "ABCD\r\nE", which yields the sentence "ABCD" and leaves "E"
            // buffered.
            inputBuffer = String.Join("", inputBuffer, Encoding.ASCII.GetString(data));
            HandleInternalReceived();
        }

        public override INetworkSettings GetNetworkSettings()
        {
            return settings;
        }

        public void Dispose()
        {
            port.Dispose();
        }
    }
}
