using System;
using System.Linq;
using System.Net;
using SelroNor;
using Xunit;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsK
{
    // I 53: the BlueROV wizard's vehicle (DataModel.onBlueROVWizard, log command `b0l0u0e0rfofv`) over MAVLink,
    // against an autopilot peer on 127.0.0.1 that answers from what it receives.
    public class BlueRovTests
    {
        [Fact]
        public void TheBlueRovWizardSetsUpTheVehicleOverMavlinkAndRestoresItOnRemoval()
        {
            using (var peer = new MavPeer(14550))
            try
            {
                W.Answer();
                // The wizard's vehicle (ROVController.s_onB0l0u0e0RfOfV, log command `b0l0u0e0rfofv`): its setup stops at the
                // live-data loggers, which the licence's feature table refuses (RealtimeData; the check stays).
                var (rov, refused) = Vehicle("NaviModel.ROV_Protocols.BLUEROVPROTOCOL.BlueROV");
                Assert.IsType<NullReferenceException>(refused);
                Assert.Equal("Blue ROV", rov.EModel.Name);
                Assert.Contains(W.Recent, m => m.Contains("RealtimeData"));
                // The transport listens on UDP 14550 and looks for the vehicle's heartbeat at its fixed address
                // (192.168.2.2) for five seconds: the peer is not there, so no vehicle is found (its own error path).
                Assert.False(W.Do(() => (bool)Call(rov, "InitializeComponents", false)));
                Assert.Contains("Failed to initialize BlueROV, as no ROV could be found.", W.Log());

                // The vehicle stands at 127.0.0.1: the transport's heartbeat loop rediscovers it there.
                var transport = Get(rov, "transport");
                Set(transport, "remoteIP", IPAddress.Loopback);
                Assert.True(W.Wait(() => (bool)Get(transport, "Connected"), 30), "not connected");
                Assert.True(W.Wait(() => peer.Params.ContainsKey("SERVO13_FUNCTION") && peer.Params.ContainsKey("BTN14_FUNCTION"), 15));
                Assert.True(W.Wait(() => peer.HeartbeatsHeard > 0, 5));

                // On connection: ArduSub set up for the program (servo outputs 1..16 as RC inputs 51..66, joystick gain,
                // camera tilt stabilisation off), the data streams requested, and the motors disarmed.
                for (int i = 1; i <= 16; i++)
                    Assert.Equal(50 + i, peer.Params["SERVO" + i + "_FUNCTION"]);
                Assert.Equal(1f, peer.Params["JS_GAIN_DEFAULT"]);
                Assert.Equal(0f, peer.Params["MNT_STAB_TILT"]);
                Assert.Equal(new byte[] { 1, 2, 3, 6, 8, 10, 11, 12 }, peer.Streams.Keys.OrderBy(k => k).ToArray());
                Assert.Equal(50, peer.Streams[10]);
                Assert.False(peer.Armed);

                // The vehicle's answers: the parameter cache holds what it echoed, the status its attitude and battery.
                var parameters = Program("NaviModel.ROV_Protocols.BLUEROVPROTOCOL.BlueROVParameters");
                Assert.True(W.Wait(() => (bool)Call(parameters, "Contains", "SERVO13_FUNCTION"), 10));
                var status = Get(rov, "status");
                Assert.True(W.Wait(() => Math.Abs(Convert.ToDouble(Get(status, "ROVHeading")) - 1.2 * 180 / Math.PI) < 1e-3, 10));
                Assert.True(W.Wait(() => Math.Abs(Convert.ToDouble(Get(status, "SysStatusVoltageBattery")) - 15.6) < 1e-3, 10));
                // The board answers BRD_PWM_COUNT 8: the Navigator payload is set up.
                Assert.True(W.Wait(() => (bool)Get(Get(rov, "receiver"), "IsSensorIdentificationSet"), 15));

                // Arming reaches the autopilot; the RC override with the thrusters' pulse widths goes out on every pass of
                // the vehicle loop (neutral 1500 before arming).
                Assert.Equal(1500, peer.Override.chan1_raw);
                W.Do(() => Call(rov, "ArmDisarmMotors", true));
                Assert.True(W.Wait(() => peer.Armed, 10));
                Assert.True(W.Wait(() => peer.Override.target_system == 1 && Enumerable.Range(0, 8).All(i => Math.Abs(Convert.ToInt32(typeof(MAVLink.mavlink_rc_channels_override_t).GetField("chan" + (i + 1) + "_raw").GetValue(peer.Override)) - 1500) <= 400), 10));
                // With no command the armed thrusters stay at their trim, the neutral 1500 (not at the range's end).
                System.Threading.Thread.Sleep(1000);
                Assert.All(Enumerable.Range(1, 8), i => Assert.InRange(Convert.ToInt32(typeof(MAVLink.mavlink_rc_channels_override_t).GetField("chan" + i + "_raw").GetValue(peer.Override)), 1450, 1550));

                // Removing the vehicle disarms it and writes the autopilot's own servo functions back.
                W.Do(() => rov.m_Parent.RemoveChild(rov, ESelectable.RemoveEvents.Gui_Delete));
                Assert.True(W.Wait(() => !peer.Armed && peer.Params["SERVO1_FUNCTION"] == 33 && peer.Params["SERVO8_FUNCTION"] == 40 && peer.Params["SERVO11_FUNCTION"] == 0, 10));
                Assert.Empty(Nodes("BlueROV"));
            }
            finally { Steps.Remove("BlueROV"); }
        }

        // On connection the program asks ArduSub for its manual mode: DO_SET_MODE with the custom-mode flag (1) in param1
        // and the custom mode, MANUAL (19), in param2.
        [Fact]
        public void TheBlueRovAsksTheAutopilotForManualModeOnConnection()
        {
            using (var peer = new MavPeer(14550))
            try
            {
                W.Answer();
                var (rov, _) = Vehicle("NaviModel.ROV_Protocols.BLUEROVPROTOCOL.BlueROV");
                W.Do(() => Call(rov, "InitializeComponents", false));
                Set(Get(rov, "transport"), "remoteIP", IPAddress.Loopback);
                Assert.True(W.Wait(() => peer.SetMode != null, 30), "no DO_SET_MODE");
                Assert.Equal(new[] { 1f, 19f }, peer.SetMode);
            }
            finally { Steps.Remove("BlueROV"); }
        }
    }
}
