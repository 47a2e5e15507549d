using System;
using System.Linq;
using System.Net;

namespace Alvetro.Utils.AlvetroIO
{
    /// <summary>
    /// Handles data reception from the port
    /// </summary>

    public delegate void UDPPortDataReceivedEventHandler(long timestamp, byte[] data, EndPoint remoteEndPoint);

    /// <summary>
    /// Handles explicite and unexpected port exceptions such as losing connection with the port or port becomes unavailable 
    /// </summary>
    public delegate void UDPPortExceptionEventHandler(object sender, System.Exception e);

    /// <summary>
    /// These two delegates take no arguments, so handlers learn only that the socket was created or
    /// destroyed.
    /// </summary>
    public delegate void UDPPortCreatedEventHandler();
    public delegate void UDPPortDestroyedEventHandler();

    /// <summary>
    /// Interface for the UDP port, should be implemented/extended to handle streaming behaviour or other purposes
    /// </summary>
    public interface IUDPPort
    {
        /// <summary>
        /// Register an event to PortDataReceived to get a hold of received port data
        /// </summary>
        event UDPPortDataReceivedEventHandler PortDataReceived;

        /// <summary>
        /// Register an event to PortException to get a hold of exceptions from the port
        /// </summary>

        event UDPPortExceptionEventHandler PortException;

        /// <summary>
        /// Lets subscribers tell when the underlying socket exists, apart from the Open result.
        /// </summary>
        event UDPPortCreatedEventHandler PortCreated;

        event UDPPortDestroyedEventHandler PortDestroyed;

        /// <summary>
        /// Opens connection to the port. Returns true if connection is successful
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
        /// <param name="remoteEndPoint">the endpoint to send the data to</param>
        /// <returns>true if data successfully written on the port</returns>
        bool Write(byte[] data, System.Net.EndPoint remoteEndPoint);
    }
}
