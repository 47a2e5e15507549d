/*
 * Sends simulated poses as UDP datagrams to a port on the loopback address. Initialize must run
 * before SendPose, because Initialize creates the UdpClient and sets the destination. When
 * ROV.DebugMode is set, each pose is also appended as a text line to a debug file before it is
 * sent.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    internal class MobulaUdpSimulatorTalker : ITalker, IDisposable
    {
        IPEndPoint remoteEndPoint;
        UdpClient client = null;

        /// <summary>
        /// Each value uses the "#.##" format, so 3.14159 prints as 3.14 and 0.5 as .5, and every
        /// line ends with CRLF.
        /// </summary>
        void WritePoseToFile(SimulatedPhysicsPose pose)
        {
            System.IO.File.AppendAllText("C:/temp/sim_debug.txt", "[" + DateTime.Now.ToLongTimeString() + "] (POS: " + pose.Northing.ToString("#.##") + ", " + pose.Easting.ToString("#.##") + ", " + pose.Down.ToString("#.##") +
                ") (ATT: " + pose.Roll_deg.ToString("#.##") + ", " + pose.Pitch_deg.ToString("#.##") + ", " + pose.Heading_deg.ToString("#.##") + ") (ROT: " + pose.RateOfTurnX.ToString("#.##") + ", " + pose.RateOfTurnY.ToString("#.##") + ", " + pose.RateOfTurnZ.ToString("#.##") +
                ") (VEL: " + pose.XVelocity.ToString("#.##") + ", " + pose.YVelocity.ToString("#.##") + ", " + pose.ZVelocity.ToString("#.##") + ")\r\n");
        }


        public void Initialize(int port)
        {
            // A repeated Initialize keeps the existing client and only replaces the destination
            // port.
            if (client == null)
            {
                client = new UdpClient();
            }

            remoteEndPoint = new IPEndPoint(IPAddress.Loopback, port);
        }

        public void SendPose(SimulatedPhysicsPose pose)
        {
            if(ROV.DebugMode)
                WritePoseToFile(pose);

            byte[] data = pose.ToByteArray();
            // The datagram is the whole 96-byte buffer from ToByteArray, sent in one call.
            client.Send(data, data.Length, remoteEndPoint);
        }

        public void Dispose()
        {
            
        }
    }
}
