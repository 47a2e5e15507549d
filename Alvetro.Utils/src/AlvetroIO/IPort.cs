namespace Alvetro.Utils.AlvetroIO
{
    /// <summary>
    /// Handles data reception from the port
    /// </summary>
    public delegate void PortDataEventHandler(long timestamp, byte[] data);

    /// <summary>
    /// Handles explicite and unexpected port exceptions such as losing connection with the port or port becomes unavailable 
    /// </summary>
    public delegate void PortExceptionEventHandler(object sender, System.Net.Sockets.SocketException e);

    /// <summary>
    /// The simplest port contract: data arrives without any sender address, and Write sends to
    /// whatever the port is already bound to.
    /// </summary>
    public interface IPort
    {
        /// <summary>
        /// Register an event to PortDataReceived to get a hold of received port data
        /// </summary>
        event PortDataEventHandler PortDataReceived;

        /// <summary>
        /// Register an event to PortException to get a hold of exceptions from the port
        /// </summary>

        event PortExceptionEventHandler PortException;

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
