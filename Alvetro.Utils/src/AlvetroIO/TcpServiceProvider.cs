/*
 * Base for TCP connection handlers. Derived classes handle accept, receive and drop for a
 * ConnectionState, and they must override Clone or it throws.
 */
using System;

namespace Alvetro.Utils.AlvetroIO
{
    public abstract class TcpServiceProvider : ICloneable
    {
        public abstract void OnAcceptConnection(ConnectionState state);
        public abstract void OnReceiveData(ConnectionState state, byte[] data);
        public abstract void OnDropConnection(ConnectionState state);
        public virtual Object Clone()
        {
            throw new Exception("Derived clases must override Clone method.");
        }
    }
}
