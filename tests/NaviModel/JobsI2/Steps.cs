using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI2
{
    /// <summary>Steps of the I2 job tests beside JobsK's (nodes and members by name, the ROV Simulator): NaviScan's lines.</summary>
    static class Steps
    {
        /// <summary>Lines as NaviScan sends them to the vehicle (UDP 2340 on this machine).</summary>
        public static void NaviScan(params string[] lines)
        {
            using (var udp = new UdpClient())
                foreach (var l in lines)
                    udp.Send(Encoding.ASCII.GetBytes(l + "\r\n"), l.Length + 2, new IPEndPoint(IPAddress.Loopback, 2340));
        }

        public static double D(object o, string name) => W.Do(() => Convert.ToDouble(Get(o, name)));
    }
}
