/*
 * Wraps a TCPCommunication link to the Inuktun2 controller and forwards every received chunk to a
 * package parser bound to the shared ROV status. Sends go straight to the link as bytes. CleanUp
 * detaches the handlers before releasing the link; after that, every method except Serialize does
 * nothing or returns false.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2
{
    using global::System.Net;
    using Inuktun2;
    using Communication_Protocols;
    using System;
    using static NaviModel.ROV_Protocols.Communication_Protocols.TCPCommunication;

    internal class Inuktun2Connection
    {
        private readonly Inuktun2PackageParser parser;
        private TCPCommunication connection;

        public Inuktun2Connection(int localPort, IPAddress remoteIP, int remotePort, ROV_Information.ROVStatus status)
        {
            connection = new TCPCommunication(localPort, remoteIP, remotePort, "Inuktun2");
            parser = new Inuktun2PackageParser(status);
            SubscribeConnectionEvents();
        }

        /// <summary>
        /// No parser is made and no handlers are subscribed, so data received on this link is never
        /// parsed.
        /// </summary>
        public Inuktun2Connection()
        {
            connection = new TCPCommunication();
        }

        //connection success state
        public bool Connect()
        {
            return connection?.PingConnect() ?? false;
        }

        public void Send(PackageInformation.Inuktun2Package package)
        {
            Send(package.ToByteArray());
        }

        public void Send(byte[] data)
        {
            connection?.Send(data);
        }

        private void SubscribeConnectionEvents()
        {
            if(connection == null)
            { return; }

            connection.OnPortDataReceived += Connection_OnPortDataReceived;
            connection.OnConnectionStateChanged += Connection_OnConnectionStateChanged;
        }

        private void UnsubscribeConnectionEvents()
        {
            if (connection == null)
            { return; }

            connection.OnPortDataReceived -= Connection_OnPortDataReceived;
            connection.OnConnectionStateChanged -= Connection_OnConnectionStateChanged;
        }

        public bool Connected()
        {
            return connection?.Connected ?? false;
        }

        /// <summary>
        /// Handlers are removed before the link is cleaned up and set to null, which turns later
        /// calls into no-ops.
        /// </summary>
        public void CleanUp()
        {
            UnsubscribeConnectionEvents();
            connection?.CleanUp();
            connection = null;
        }

        private void Connection_OnPortDataReceived(long time, byte[] data)
        {
            // Parser exceptions are written to the console instead of escaping into the link's
            // event.
            try
            { parser.Parse(data); }
            catch (Exception e)
            { Console.WriteLine(e.ToString()); }
        }

        private void Connection_OnConnectionStateChanged(CONNETION_STATE connectionState)
        {
            
        }

        public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            // Uses the link without a null check, so this must not follow CleanUp; after loading,
            // the restored settings are used to connect.
            connection.Serialize(ser);
            if (ser.IsLoading())
            {
                this.Connect();
            }
        }
    }
}
