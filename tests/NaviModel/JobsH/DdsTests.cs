using System;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using EMWCore.Enums;
using IDL.ALVETRO.Geometry;
using NaviModel;
using NaviModel.DDS;
using NaviModel.DDS.Subscribers;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsH
{
    // H51: log command "fastddsnode" puts the DDS connection in the project; its "Connect" lists the publishers
    // on the bus (here a peer's writer of the program's PoseRPY type, on the in-process DDS stand-in) and subscribes to the
    // one picked: the poses published arrive as the CRP subscriber's live data.
    public class DdsTests
    {
        [Fact]
        public void ConnectSubscribesToThePickedPublisherAndItsPosesArrive()
        {
            var w = MainWindow.Instance;
            var qos = EMW.DDS.DataWriterQosDefault();
            qos.Durability.Kind = EDurabilityKind.TransientLocal;
            // The peer: a participant of its own on the program's domain (discovery reports other participants' writers).
            using (var peer = EMW.DDS.CreateNode(0, "rov7"))
            using (var publisher = peer.CreatePublisher<PoseRPY>("rov7/pose", qos))
            {
                w.Do(() => GlobalSingleton.DataModel.OnLogWindowUserCommand("fastddsnode"));
                var dds = w.Do(() => GlobalSingleton.DataModel.getSelectable<DDSConnection>());
                Assert.NotNull(dds);
                w.Context(dds, "Connect");
                var list = w.Dialog<ListSelectWindow>();
                Assert.NotNull(list);
                var rows = w.Do(() => string.Join("; ", list.getListSelectControl().listView1.Items.Cast<ListViewItem>().Select(i => string.Join(",", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text)))));
                Assert.True(rows.Contains("rov7/pose"), rows);
                w.Do(() =>
                {
                    list.getListSelectControl().listView1.Items.Cast<ListViewItem>().First(i => i.Text == "rov7/pose").Selected = true;
                    list.DialogResult = DialogResult.OK;
                });
                DDSCrpSub crp = null;
                Assert.True(w.Wait(() => (crp = dds.getSelectables<DDSCrpSub>().FirstOrDefault()) != null), string.Join("; ", w.Messages));
                Assert.Equal("rov7", w.Do(() => ((DDSEntity)crp.m_Parent).Name));

                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                for (int i = 0; i < 2; i++)
                {
                    var pose = new PoseRPY();
                    pose.header().timestamp().sec(now + i);
                    var pos = new Point3D_t();
                    pos.x(431000.0 + i * 10);
                    pos.y(6530000.0 + i * 20);
                    pos.z(55.0 + i);
                    pose.position(pos);
                    publisher.Publish(pose);
                }
                Assert.True(w.Wait(() => GlobalSingleton.LiveDataHandler.GetHistory<double>(crp, "Northing").Count == 2));
                Assert.Equal(new[] { 431000.0, 431010.0 }, GlobalSingleton.LiveDataHandler.GetHistory<double>(crp, "Easting").Select(r => r.Data));
                Assert.Equal(new[] { 6530000.0, 6530020.0 }, GlobalSingleton.LiveDataHandler.GetHistory<double>(crp, "Northing").Select(r => r.Data));

                // A topic type the program has no subscriber for: its code refuses it with a message.
                Assert.Null(w.Do(() => dds.SubscribeTo("rov7/depth", "ALVETRO::Sensor::Depth")));
                Assert.Contains(w.Messages, m => m.StartsWith("Unsupported type"));
                w.Do(crp.Dispose); // its listening thread waits in native code, which would keep the process from ending
            }
        }
    }
}
