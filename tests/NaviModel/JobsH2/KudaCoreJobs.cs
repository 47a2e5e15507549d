using System;
using System.Linq;
using NaviModel;
using SharpDX.DirectInput;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsH2
{
    // H52 KudaCore: the log command `kudakuda` makes the project's one KudaCore node, which publishes the gamepad's axes as
    // live data ("Gamepad data") and hands them to the vessel's on-board hub (gRPC on 127.0.0.1:4242, not here).
    public class KudaCoreJobs
    {
        // Typed twice, the command keeps one node. "Connect gamepad" takes the gamepad plugged in (the DirectInput stand-in's
        // device), which the node's tree status then shows; its X stick becomes Surge and its Y stick Yaw (each of -1000..1000),
        // the other axes stay 0.
        [Fact]
        public void KudaCorePublishesTheGamepadSticksAsLiveData()
        {
            W.Command("kudakuda");
            W.Command("kudakuda");
            var kuda = W.Until(() => DM.getSelectables<ENMSelectable>().Where(s => s.GetType().Name == "KudaCore").ToList() is var l && l.Count > 0 ? l : null);
            Assert.Single(kuda);
            var node = kuda[0];
            Func<string> status = () => W.Do(() => { var tni = new SelroNor.TreeNodeInfo(); node.GetTreeNodeInfo(tni); return string.Join("|", tni.status_bulps.status_bulps.Select(b => b.text)); });
            Assert.Equal("Gamepad disconnected", status());
            var pad = DirectInput.Attach(new DeviceInstance { InstanceGuid = Guid.NewGuid(), ProductName = "Kuda pad", Type = DeviceType.Gamepad });
            try
            {
                W.Context(node, "Connect gamepad");
                Assert.True(W.Wait(() => status() == "Gamepad connected"), status());
                pad.Set(JoystickOffset.X, 65535);
                pad.Set(JoystickOffset.Y, 0);
                Func<string, int?> live = name => W.Do(() => GlobalSingleton.LiveDataHandler.Last<int>((Alvetro.Utils.LiveData.ILiveDataProvider)node, name)?.Data);
                Assert.True(W.Wait(() => live("Surge") == 1000 && live("Yaw") == -1000), live("Surge") + " " + live("Yaw"));
                Assert.Equal(0, live("Heave"));
                Assert.Equal(0, live("Sway"));
            }
            finally
            {
                DirectInput.Detach(pad);
            }
        }
    }
}
