using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SelroNor;
using Xunit;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsK
{
    // I 53: the VideoRay Defender wizard's vehicle (log command `vrdefender`) as its code stands: its MSS links bind the
    // vehicle network's fixed local address (192.168.1.215), which this machine does not have, so they stay unconnected;
    // its sensor listener takes the vehicle's AHRS sentences on UDP 8444, here from a peer on 127.0.0.1.
    public class DefenderTests
    {
        [Fact]
        public void TheDefenderWizardArmsTheVehicleAndReadsItsAhrsSentences()
        {
            try
            {
                W.Answer();
                // As the BlueROV: the setup stops at the live-data loggers (RealtimeData); behind the check the components
                // start as the wizard (ROVController.s_onVRDefender) starts them.
                var (rov, refused) = Vehicle("NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender.VideoRayDefender");
                Assert.IsType<NullReferenceException>(refused);
                Assert.Same(rov, Nodes("VideoRayDefender").Single());
                Assert.Equal("VideoRay Defender", rov.EModel.Name);
                Assert.Contains("Licence: Your licence does not include the VideoRayDefender vehicle type.", W.Recent);
                Assert.True(W.Do(() => (bool)Call(rov, "InitializeComponents", false)));
                Assert.False((bool)Get(Get(rov, "defenderClient"), "Connected"));
                Assert.False((bool)Get(Get(rov, "cameraClient"), "Connected"));
                var control = Get(rov, "controlState");
                Assert.True((bool)Get(Get(control, "MotorState"), "Armed"));
                Assert.True((bool)Get(Get(control, "LightState"), "Enabled"));

                // Heading 30 degrees as a quaternion, yaw rate 0.05 rad/s: the status takes them, a sentence with a field
                // of the wrong precision is dropped.
                var status = Get(rov, "status");
                using (var udp = new UdpClient())
                {
                    foreach (var s in new[] {
                        "$PSONCMS,0.9659,0.0000,0.0000,0.2588,0.0100,0.0200,9.8100,0.0000,0.0000,0.0500,0.2000,0.0000,0.4000,21.5*00",
                        "$PSONCMS,0.7071,0.0000,0.0000,0.7071,0.0100,0.0200,9.8100,0.0000,0.0000,0.9,0.2000,0.0000,0.4000,21.5*00" })
                        udp.Send(Encoding.ASCII.GetBytes(s), s.Length, new IPEndPoint(IPAddress.Loopback, 8444));
                }
                Assert.True(W.Wait(() => Math.Abs(Convert.ToDouble(Get(status, "YawSpeed")) + 0.05) < 1e-9, 10));
                System.Threading.Thread.Sleep(300);
                Assert.Equal(30, Convert.ToDouble(Get(status, "HeadingRadians")) * 180 / Math.PI, 1);
                Assert.Equal(-0.05, Convert.ToDouble(Get(status, "YawSpeed")), 9);

                // Dead reckoning (I 54) from the DVL lines NaviScan sends the vehicle (UDP 2340): 31 lines 0.1 s apart on the
                // line's own clock, 0.2 m/s ahead, each after the vehicle loop took the one before (a gap of over 0.5 s
                // counts nothing): 30 steps of 0.02 m along the vehicle's heading.
                double n0 = Convert.ToDouble(Get(status, "GlobalDeadReckoningNorthing")), e0 = Convert.ToDouble(Get(status, "GlobalDeadReckoningEasting"));
                var handler = Program("NaviModel.ROV_Protocols.DeadReckoningHandler");
                using (var udp = new UdpClient())
                    for (int i = 0; i <= 30; i++)
                    {
                        double t = 5000 + i * 0.1;
                        var line = string.Format(System.Globalization.CultureInfo.InvariantCulture, "$NSDVL,{0:F1},0.0,0.2,0.0,12.5,1\r\n", t);
                        udp.Send(Encoding.ASCII.GetBytes(line), line.Length, new IPEndPoint(IPAddress.Loopback, 2340));
                        Assert.True(W.Wait(() => Math.Abs((double)Get(handler, "currentPackageTimeStamp") - t) < 1e-6 && !(bool)Get(handler, "velocityUpdated"), 10));
                    }
                Assert.Equal(12.5, Convert.ToDouble(Get(status, "DVLAltitude")));
                double dn = Convert.ToDouble(Get(status, "GlobalDeadReckoningNorthing")) - n0, de = Convert.ToDouble(Get(status, "GlobalDeadReckoningEasting")) - e0;
                double h = W.Do(() => (double)Get(Call(Program("NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling.AttitudeHandler"), "GetAttitudeSource"), "Heading")) * Math.PI / 180;
                Assert.InRange(dn * Math.Cos(h) + de * Math.Sin(h), 0.55, 0.61);
                Assert.InRange(de * Math.Cos(h) - dn * Math.Sin(h), -0.01, 0.01);

                // The vehicle leaves the project (and frees its ports for the next one).
                W.Do(() => rov.m_Parent.RemoveChild(rov, ESelectable.RemoveEvents.Gui_Delete));
                Assert.Empty(Nodes("VideoRayDefender"));
            }
            finally { Steps.Remove("VideoRayDefender"); }
        }

        [Fact]
        public void DeadReckoningGoesOnAfterTheDvlVelocityJumps()
        {
            try
            {
                W.Answer();
                var rov = Vehicle("NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender.VideoRayDefender").rov;
                Assert.True(W.Do(() => (bool)Call(rov, "InitializeComponents", false)));
                // 0.8 m/s ahead from the first DVL line on, a jump of over 0.3 m/s from the velocity before: that line is
                // refused as a fault, the 30 after it (0.1 s apart) count, 30 steps of 0.08 m.
                var status = Get(rov, "status");
                double n0 = Convert.ToDouble(Get(status, "GlobalDeadReckoningNorthing")), e0 = Convert.ToDouble(Get(status, "GlobalDeadReckoningEasting"));
                var handler = Program("NaviModel.ROV_Protocols.DeadReckoningHandler");
                using (var udp = new UdpClient())
                    for (int i = 0; i <= 30; i++)
                    {
                        double t = 4000 + i * 0.1;
                        var line = string.Format(System.Globalization.CultureInfo.InvariantCulture, "$NSDVL,{0:F1},0.0,0.8,0.0,12.5,1\r\n", t);
                        udp.Send(Encoding.ASCII.GetBytes(line), line.Length, new IPEndPoint(IPAddress.Loopback, 2340));
                        Assert.True(W.Wait(() => Math.Abs((double)Get(handler, "currentPackageTimeStamp") - t) < 1e-6 && !(bool)Get(handler, "velocityUpdated"), 10), "line " + i + " not taken");
                    }
                double dn = Convert.ToDouble(Get(status, "GlobalDeadReckoningNorthing")) - n0, de = Convert.ToDouble(Get(status, "GlobalDeadReckoningEasting")) - e0;
                Assert.InRange(Math.Sqrt(dn * dn + de * de), 2.3, 2.5);
                W.Do(() => rov.m_Parent.RemoveChild(rov, ESelectable.RemoveEvents.Gui_Delete));
            }
            finally { Steps.Remove("VideoRayDefender"); }
        }
    }
}
