/*
 * Opens a raw TCP port to the Inuktun2 controller only after the host answers a ping, and writes
 * packets to it while it reports connected. The endpoint comes from a dotted IP string and a port
 * given once in the constructor.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2 {
    using System;
    using System.Net;
    using System.Net.NetworkInformation;
    using Alvetro.Utils.AlvetroIO;

    internal class Inuktun2ConnectionTemp {
        private readonly Inuktun2PackageParser parser;
        private ETcpPort connection;
        private IPAddress ipAddress;

        public Inuktun2ConnectionTemp(string ip, int port, NaviModel.ROV_Protocols.ROV_Information.ROVStatus status) {
            // IPAddress.Parse throws FormatException on a malformed string, before any port is
            // created.
            this.ipAddress = IPAddress.Parse(ip);

            this.connection = new ETcpPort(new IPEndPoint(this.ipAddress, port), true, false);
            this.connection.PortDataReceived += this.Connection_PortDataReceived;

            this.parser = new Inuktun2PackageParser(status);
        }

        private bool Pingable() {
            try {
                Ping pinger = new Ping();
                // Sends one ping with a 1000 ms timeout; any exception counts as unreachable.
                PingReply reply = pinger.Send(this.ipAddress, 1000);

                if(reply.Status == IPStatus.Success) {
                    return true;
                }
            } catch(Exception ex) {
                return false;
            }

            return false;
        }

        public bool Connect() {
            if(this.Pingable() == false) {
                return false;
            }
            
            return this.connection.Open();
        }

        public void Send(NaviModel.ROV_Protocols.Manipulator.Inuktun2.PackageInformation.Inuktun2Package package) {
            // Writes are dropped without notice while the port is closed.
            if (!Connected()) { return; }
            this.connection?.Write(package.ToByteArray());
        }

        public void Send(byte[] data) {
            if (!Connected()) { return; }
            this.connection?.Write(data);
        }

        public bool Connected() {
            return (this.connection?.Connected ?? false);
        }

        private void Connection_PortDataReceived(long timestamp, byte[] data, IPEndPoint remoteEndPoint) {
        }

        public void CleanUp() {
            // Returns early once the port has been released, so a second call does nothing.
            if(this.connection == null) { return; }

            this.connection.PortDataReceived -= this.Connection_PortDataReceived;
            this.connection?.Close();
            this.connection = null;
        }
    }
}
