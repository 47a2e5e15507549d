using System.Net;

namespace Alvetro.Utils.AlvetroIO
{
    public partial class ETcpPort
    {
        /// <summary>A connection that is not re-opened when lost.</summary>
        public ETcpPort(string ipAdr, int port) : this(ipAdr, port, false) { }

        /// <summary>A connection re-opened every reconnectInterval_ms while lost.</summary>
        public ETcpPort(IPEndPoint remoteEndPoint, uint reconnectInterval_ms) : this(remoteEndPoint, reconnectInterval_ms, true) { }
    }
}
