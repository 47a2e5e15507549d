using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI2
{
    /// <summary>Steps of the I2 job tests beside JobsK's (nodes and members by name): the ROV Simulator and NaviScan's lines.</summary>
    static class Steps
    {
        /// <summary>
        /// The ROV Simulator as the log command `rovsim` makes it. The simulator first ends its visualiser processes,
        /// reading every process's name: one that ends meanwhile throws there, and the command is typed again.
        /// </summary>
        public static object Simulator()
        {
            for (int i = 0; Nodes("Simulator").Length == 0; i++)
                try { W.Command("rovsim"); } catch (Exception e) when (i < 3 && e.GetBaseException() is InvalidOperationException) { }
            var sim = Nodes("Simulator").Single();
            var status = Get(sim, "status");
            W.Wait(() => !double.IsNaN(Convert.ToDouble(Get(status, "PressureDepth"))), 10);
            return sim;
        }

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
