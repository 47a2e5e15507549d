using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Network_communication.Network_Settings;
using System;
using System.Text;

namespace NaviModel.Perio.Network_communication
{
    /// <summary>
    /// Base for transports; subclasses append raw text to inputBuffer and call
    /// HandleInternalReceived to emit one event per line.
    /// </summary>
    abstract class BasePerioPort
    {
        public PortConnectionState ConnectionState { get; protected set; } = PortConnectionState.Disconnected;

        public delegate void ConnectionEventHandler(BaseConnectionEvent connEvent);
        public event ConnectionEventHandler ConnectionEvent;

        protected string inputBuffer = "";

        /// <summary>
        /// Attempts to open the port
        /// </summary>
        /// <returns>true if succesful</returns>
        public abstract bool Open();

        /// <summary>
        /// Attempts to close the port
        /// </summary>
        /// <returns>true if succesful</returns>
        public abstract bool Close();

        /// <summary>
        /// Attempt to send a string to the host
        /// </summary>
        /// <param name="message"></param>
        /// <returns>true if succesful</returns>
        public abstract bool Send(string message);

        /// <summary>
        /// Gets the used network settings of the port
        /// </summary>
        /// <returns><see cref="INetworkSettings"/></returns>
        public abstract INetworkSettings GetNetworkSettings();

        /// <summary>
        /// Converts the input buffer to defined confinguration
        /// </summary>
        protected void HandleInternalReceived()
        {
            // Loops until no CRLF remains; any trailing partial line stays in inputBuffer for the
            // next read.
            int EOLIndex;
            do
            {
                // EOL = End of line, which messages ends with  
                EOLIndex = inputBuffer.IndexOf("\r\n");
                if (EOLIndex > -1)
                {
                    string sentence = inputBuffer.Substring(0, EOLIndex);
                    // Drops the sentence plus its two-byte CRLF, e.g. "AB\r\nC" leaves "C".
                    inputBuffer = inputBuffer.Remove(0, EOLIndex + 2);

                    // Each sentence is sent as ASCII bytes without its line ending; empty lines
                    // produce empty events.
                    RadioDataEvent rde = new RadioDataEvent
                    {
                        Data = Encoding.ASCII.GetBytes(sentence)
                    };
                    FireConnectionEvent(rde);
                }
            } while (EOLIndex > -1);
        }

        protected void FireConnectionEvent(BaseConnectionEvent eventArgs)
        {
            ConnectionEvent?.Invoke(eventArgs);
        }
    }
}
