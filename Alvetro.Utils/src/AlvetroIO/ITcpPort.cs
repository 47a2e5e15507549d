using static Alvetro.Utils.AlvetroIO.AlvetroOnline;
using System.Linq;
using System.Net;

namespace Alvetro.Utils.AlvetroIO
{
    /// <summary>
    /// Handles data reception from the port
    /// </summary>
    public delegate void TCPPortDataReceivedEventHandler(long timestamp, byte[] data, IPEndPoint remoteEndPoint);

    /// <summary>
    /// Handles explicite and unexpected port exceptions such as losing connection with the port or port becomes unavailable 
    /// </summary>
    public delegate void TCPPortExceptionEventHandler(object sender, System.Net.Sockets.SocketException e);

    /// <summary>
    /// Handles data sent
    /// </summary>
    public delegate int TCPPortSendDataEventHandler(long timestamp, byte[] data, int bytesPending);

    /// <summary>
    /// Reconnecting is its own state apart from Disconnected, so listeners can tell a retry from a
    /// final loss.
    /// </summary>
    public enum TCPConState
    {
        Connected,
        Disconnected,
        Reconnecting
    }

    /// <summary>
    /// Handles changes of the port connection state
    /// </summary>
    public delegate void TCPPortConnectionStateEventHandler(TCPConState state);

    /// <summary>
    /// Unlike IPort, received data comes with the sender endpoint, and connection state changes are
    /// reported through an event.
    /// </summary>
    internal interface ITCPPort
    {
        /// <summary>
        /// Register an event to PortDataReceived to get a hold of received port data
        /// </summary>
        event TCPPortDataReceivedEventHandler PortDataReceived;

        /// <summary>
        /// Register an event to PortException to get a hold of exceptions from the port
        /// </summary>

        event TCPPortExceptionEventHandler PortException;

        /// <summary>
        /// Fires on every move between Connected, Disconnected and Reconnecting.
        /// </summary>
        event TCPPortConnectionStateEventHandler PortStateChanged;

        /// <summary>
        /// Opens connection to the port. Returns true if connection is successful.
        /// </summary>
        bool Open();

        /// <summary>
        /// Closes the port.
        /// </summary>
        bool Close();

        /// <summary>
        /// Writes given data on the port
        /// </summary>
        /// <param name="data"></param>
        /// <returns>true if data successfully written on the port</returns>
        bool Write(byte[] data);
    }

}
