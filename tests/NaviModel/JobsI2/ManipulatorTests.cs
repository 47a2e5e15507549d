using System;
using System.Net;
using SelroNor;
using SharpDX.DirectInput;
using Xunit;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI2
{
    // I 54: the manipulator of the BlueROV (log command `b0l0u0e0rfofv`) from the gamepad, over MAVLink to an autopilot peer
    // on 127.0.0.1 (JobsK's MavPeer, which keeps the RC overrides it receives).
    public class ManipulatorTests
    {
        [Fact]
        public void TheGamepadsGripperButtonsDriveTheManipulatorChannelOfTheVehicle()
        {
            using (var peer = new Tests.JobsK.MavPeer(14550))
            try
            {
                W.Answer();
                // As the wizard makes it (its setup stops at the live-data loggers; the BlueROV test checks that stop), at
                // 127.0.0.1 instead of its fixed address.
                var rov = Vehicle("NaviModel.ROV_Protocols.BLUEROVPROTOCOL.BlueROV").rov;
                W.Do(() => Call(rov, "InitializeComponents", false));
                var transport = Get(rov, "transport");
                Set(transport, "remoteIP", IPAddress.Loopback);
                Assert.True(W.Wait(() => (bool)Get(transport, "Connected"), 30), "not connected");

                var pad = DirectInput.Attach(new DeviceInstance { InstanceGuid = Guid.NewGuid(), ProductName = "Test pad", Type = DeviceType.Gamepad });
                try
                {
                    var handler = Program("NaviModel.ROV_Protocols.ROV").GetField("JoystickHandler").GetValue(null);
                    Assert.True(W.Wait(() => (bool)Get(handler, "Connected"), 10));
                    // The gripper (instrument 11: RC channel 11, 1450..1550 µs) rests at 1500; button 2 opens it while held,
                    // button 1 closes it, a release stops it.
                    Assert.True(W.Wait(() => peer.Override.chan11_raw == 1500, 10));
                    foreach (var (button, pwm) in new[] { (JoystickOffset.Buttons2, 1550), (JoystickOffset.Buttons1, 1450) })
                    {
                        pad.Set(button, 128);
                        Assert.True(W.Wait(() => peer.Override.chan11_raw == pwm, 10), button + " " + peer.Override.chan11_raw);
                        pad.Set(button, 0);
                        Assert.True(W.Wait(() => peer.Override.chan11_raw == 1500, 10), button + " released " + peer.Override.chan11_raw);
                    }
                }
                finally { DirectInput.Detach(pad); }
                W.Do(() => rov.m_Parent.RemoveChild(rov, ESelectable.RemoveEvents.Gui_Delete));
            }
            finally { Remove("BlueROV"); }
        }
    }
}
