using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils.AIS;
using Xunit;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;
using static Tests.JobsK2.Steps;

namespace Tests.JobsK2
{
    // K 62: Perio's AIS devices over TCP (Network_communication/PerioTCPPort, the NavSim protocol): devices added with
    // "Add Device" connect to a NavSim radio on 127.0.0.1, which the program flushes, then gives the group's buoys with
    // the slots and channels of the group's slot settings; the radio's status and the AIS it hears come back into the
    // model. Buoys themselves are refused by the Perio licence (BuoyLimitReached, checked in JobsK): the tests put them
    // into the group as the add-buoy handler does behind that check, and the group's own upkeep places them.
    public class PerioRadioTests
    {
        static object Radio(object group, string name) =>
            W.Until(() => ((IEnumerable)Call(group, "GetRadios")).Cast<object>().FirstOrDefault(r => (string)Get(Get(r, "Settings"), "Name") == name), 20);

        /// <summary>The buoy into the group as AddBuoyHandler stores it once the licence allows it (active in the group, on the tree).</summary>
        static void Store(object group, object buoy)
        {
            var id = (Guid)Get(group, "Id");
            buoy.GetType().GetProperty("ActiveGroupId").SetValue(buoy, id);
            W.Do(() => Call(Get(group, "buoys"), "TryAdd", Get(buoy, "Id"), buoy));
            W.Do(() => Call(Nodes("UIPerio").Single(), "AddBuoy", id, buoy));
        }

        /// <summary>The channels the radio holds per slot: "A h,m,slot,interval B h,m,slot,interval".</summary>
        static string[] Channels(NavSimRadio radio) =>
            radio.Slots.OrderBy(s => s.Key).Select(s => $"A {string.Join(",", s.Value, 12, 4)} B {string.Join(",", s.Value, 16, 4)}").ToArray();

        [Fact]
        public void TcpDevicesTakeTheGroupsBuoysOnTheirSlotsAndChannelsAndBringBackWhatTheRadioHears()
        {
            var manager = Perio();
            using (var radio = new NavSimRadio())
            {
                radio.Vessels.Add((257123450, 4.75, 61.5));
                // 10 buoys 300 slots apart: every buoy sends every 10*300*2 = 6000 slots; buoy i on A at slot 300i and on B
                // at slot 300(i+10) (2250 slots a minute).
                var group = Group(manager, "WEST", "10", "300");
                AddDevice("WEST", "TX", 0, radio.TxPort);
                AddDevice("WEST", "RX", 1, radio.RxPort);
                var tx = Radio(group, "TX");
                var rx = Radio(group, "RX");
                Assert.Equal(new[] { "RX", "TX" }, Nodes("UIRadio").Where(n => W.Do(() => n.m_Parent.m_Parent.EModel.Name) == "WEST").Select(n => n.EModel.Name).OrderBy(n => n));

                // Connected, the transceiver reports its GNSS fix; the program clears every slot of the radio first.
                Assert.True(W.Wait(() => radio.Heard.Count >= 250, 60), "no flush: " + radio.Heard.Count);
                Assert.Equal(Enumerable.Range(1, 250).Select(i => "$VATONREM," + i), radio.Heard.Take(250).Select(l => l.Split('*')[0]));
                Assert.Equal("Connected", Get(tx, "ConnectionState").ToString());
                Assert.Equal("Connected", Get(rx, "ConnectionState").ToString());
                Assert.True(W.Wait(() => Get(tx, "PositionFixState").ToString() == "Received" && !(bool)Get(tx, "FlushRequired"), 20));

                var west = Buoy(manager, (Guid)Get(group, "Id"), "992570101", "WEST_1", 5.25, 60.125);
                var east = Buoy(manager, (Guid)Get(group, "Id"), "992570102", "EAST_2", -3.5, 58.5);
                Store(group, west);
                Store(group, east);
                Assert.True(W.Wait(() => radio.Slots.Count == 2, 30), "buoys not on the radio");
                // Slots 1 and 2, each buoy's MMSI, position (1/10000 minute), type, dimension, power, accuracy, name.
                Assert.Equal(new[] { "992570101,3150000,36075000,30,1,1,1,1,3,1,WEST_1", "992570102,-2100000,35100000,30,1,1,1,1,3,1,EAST_2" },
                    radio.Slots.Values.Select(f => string.Join(",", f.Skip(2).Take(10)) + "," + f[20]).OrderBy(s => s));
                Assert.Equal(new[] { 1, 2 }, radio.Slots.Keys.OrderBy(k => k));
                Assert.Equal(new[] { "A 0,0,0,6000 B 0,1,750,6000", "A 0,0,300,6000 B 0,1,1050,6000" }, Channels(radio));
                Assert.Equal(new[] { Get(west, "Id"), Get(east, "Id") }.OrderBy(g => g), ((IEnumerable<Guid>)Call(tx, "GetBuoyIds")).Cast<object>().OrderBy(g => g));

                // What the radio tells: its buoy count in the status; what it hears: the buoys' AtoN reports (their last
                // sighting) and the vessel's position report (kept by the AIS manager).
                Assert.True(W.Wait(() => (int)Get(tx, "ExternalBuoyCount") == 2, 10));
                Assert.True(W.Wait(() => (DateTime)Get(west, "LastSeen") > DateTime.MinValue && (DateTime)Get(east, "LastSeen") > DateTime.MinValue, 20), "buoys not seen");
                var reports = (IDictionary)Get(Get(manager, "aisManager"), "reports");
                var vessel = W.Until(() => (AISReport)reports[257123450], 10);
                Assert.Equal(61.5, (double)vessel.Parameters[AISParameter.Latitude], 4);
                Assert.Equal(4.75, (double)vessel.Parameters[AISParameter.Longitude], 4);
                Assert.False(reports.Contains(992570101));

                // New slot settings (5 buoys 500 apart: 5000 slots; A at 500i, B at 500(i+5)) go to the radio for each buoy.
                W.Do(() => Call(manager, "UpdateGroupSlotSettings", Get(group, "Id"), Activator.CreateInstance(Program("NaviModel.Perio.Channel_Information.SlotSettings"), "5", "500")));
                Assert.True(W.Wait(() => Channels(radio).All(c => c.EndsWith(",5000")), 30), string.Join(" / ", Channels(radio)));
                Assert.Equal(new[] { "A 0,0,0,5000 B 0,1,250,5000", "A 0,0,500,5000 B 0,1,750,5000" }, Channels(radio).OrderBy(c => c));
                Assert.Equal(new[] { 1, 2 }, radio.Slots.Keys.OrderBy(k => k));
                // Slot settings for fewer buoys than the group holds are refused (the handler's own check).
                W.Answer();
                W.Do(() => Call(manager, "UpdateGroupSlotSettings", Get(group, "Id"), Activator.CreateInstance(Program("NaviModel.Perio.Channel_Information.SlotSettings"), "1", "500")));
                Assert.StartsWith("Unable to update slot settings: Unable to update slot settings, as there exists more buoys on the group", W.Message("Unable to update slot settings"));
                Assert.Equal(5, (int)Get(Get(Get(group, "Settings"), "SlotSettings"), "NumberOfBuoys"));

                // The buoy node's "Delete" takes the buoy off its slot on the radio and out of the group and tree.
                int slot = radio.Slots.Single(x => x.Value[2] == "992570102").Key;
                W.Context(Nodes("UIBuoy").Single(n => n.EModel.Name.StartsWith("EAST_2")), "Delete");
                Assert.True(W.Wait(() => radio.Slots.Count == 1 && ((IList)Call(group, "GetBuoys")).Count == 1, 20), "not deleted");
                Assert.Equal("992570101", radio.Slots.Values.Single()[2]);
                Assert.Contains(radio.Heard.Skip(250), l => l.StartsWith("$VATONREM," + slot + "*"));
                Assert.True(W.Wait(() => !Nodes("UIBuoy").Any(n => n.EModel.Name.StartsWith("EAST_2")), 10));

                // The radio restarts: the port reconnects (every 30 s), the program flushes the radio again and puts the
                // group's buoy back on it.
                int heard = radio.Heard.Count;
                radio.Restart();
                Assert.True(W.Wait(() => Get(tx, "ConnectionState").ToString() == "Disconnected", 10));
                // The port's state changes first; its Disconnected event then takes the buoys off the device.
                Assert.True(W.Wait(() => !(bool)Get(tx, "CanTakeBuoys"), 10));
                Assert.True(W.Wait(() => radio.Slots.Count == 1, 60), "buoy not back: " + string.Join(" / ", radio.Heard.Skip(heard).Take(3)));
                Assert.Equal(new[] { "$VATONREM,1", "$VATONREM,250" }, new[] { radio.Heard.ElementAt(heard), radio.Heard.ElementAt(heard + 249) }.Select(l => l.Split('*')[0]));
                Assert.Equal("992570101", radio.Slots[1][2]);
                // The group's upkeep goes on (it would end on the buoy's stale mapping from before the flush).
                System.Threading.Thread.Sleep(1000);
                Assert.Equal("Running", Get(Get(group, "worker"), "Status").ToString());

                // New slot settings that the radio refuses for the buoy (its MMSI now five digits): the buoy's new
                // channels are released again.
                Set(Get(west, "Settings"), "MMSI", "99257");
                W.Do(() => Call(manager, "UpdateGroupSlotSettings", Get(group, "Id"), Activator.CreateInstance(Program("NaviModel.Perio.Channel_Information.SlotSettings"), "4", "500")));
                Assert.True(W.Wait(() => radio.Heard.Any(l => l.StartsWith("$VATONADD,") && l.Contains(",99257,")), 20), "no edit sent");
                var occupied = (IDictionary)Get(Get(group, "channelManager"), "occupiedChannels");
                Assert.True(W.Wait(() => !occupied.Contains(Get(west, "Id")), 10), "channels kept");
            }
        }

        [Fact] // The address typed for a new device stays after a look at the Serial protocol and back to TCP in the dialog.
        public void AddDeviceKeepsTheTypedAddressAfterSwitchingProtocolAndBack()
        {
            var manager = Perio();
            using (var radio = new NavSimRadio())
            {
                var group = Group(manager, "SOUTH", "10", "300");
                W.Context(Nodes("UIRadioManager").Single(n => W.Do(() => n.m_Parent.EModel.Name) == "SOUTH"), "Add Device");
                var form = W.Settings("Add AIS Device");
                W.Do(() => { Steps.Row(form, "Name").Text = "TX3"; Steps.Row(form, "Port").Text = radio.TxPort.ToString(); });
                foreach (var protocol in new[] { 1, 0 })
                    W.Do(() => ((ComboBox)Steps.Row(form, "Protocol")).SelectedIndex = protocol);
                W.Do(() => Click(form, "OK"));
                Assert.Equal(radio.TxPort.ToString(), Get(Get(Get(Radio(group, "TX3"), "Settings"), "NetworkSettings"), "Port"));
                Assert.True(W.Wait(() => radio.Heard.Count > 0, 60), "the radio is not reached");
            }
        }

        [Fact]
        public void ManualChannelsReachTheRadioARefusedBuoyIsAlertedAndADeletedDeviceIsEmptiedFirst()
        {
            var manager = Perio();
            using (var radio = new NavSimRadio())
            {
                var group = Group(manager, "NORTH", "10", "300", manual: true);
                AddDevice("NORTH", "TX2", 0, radio.TxPort);
                var tx = Radio(group, "TX2");
                Assert.True(W.Wait(() => (bool)Call(tx, "IsOperational"), 60), "not operational");
                // A manual group hands out no channels: the buoy keeps those entered for it (its form's channel rows).
                var good = Buoy(manager, (Guid)Get(group, "Id"), "992570301", "NORTH_1", 2.5, 56.0, manual: true);
                var channels = Get(Get(good, "Settings"), "ChannelSettings");
                foreach (var (name, values) in new[] { ("ChannelA", new[] { 1, 2, 30, 4500 }), ("ChannelB", new[] { 1, 3, 60, 4500 }) })
                    foreach (var (field, value) in new[] { "StartingHour", "StartingMinute", "StartingSlot", "BroadcastingInterval" }.Zip(values, (f, v) => (f, v)))
                        Set(Get(channels, name), field, value);
                // An MMSI of five digits: the radio answers 2 (Illegal MMSI value).
                var bad = Buoy(manager, (Guid)Get(group, "Id"), "99257", "SHORT", 5.0, 60.0, manual: true);
                Store(group, good);
                Store(group, bad);
                Assert.True(W.Wait(() => radio.Slots.Count == 1, 30), "buoy not on the radio");
                Assert.Equal("992570301,1500000,33600000,30,1,1,1,1,3,1,1,2,30,4500,1,3,60,4500,NORTH_1", string.Join(",", radio.Slots[1].Skip(2)));

                var alerts = (IList)Get(W.Form._AlarmWindow, "alerts");
                var alert = W.Until(() => { lock (alerts) return alerts.Cast<object>().FirstOrDefault(a => (string)Get(a, "IdStr") == "TX2: Response" && (string)Get(a, "Message") != "The command: Add buoy was successful"); }, 30);
                Assert.Equal("The command: Add buoy was rejected and not executed as it caused an error: Illegal MMSI value. Remove or edit the buoy and correct the issue", Get(alert, "Message"));
                Assert.Contains(radio.Heard, l => l.StartsWith("$VATONADD,") && l.Contains(",99257,3000000,36000000,"));
                Assert.Equal(new[] { Get(good, "Id") }, ((IEnumerable<Guid>)Call(tx, "GetBuoyIds")).Cast<object>());
                W.Do(() => Call(Get(group, "buoys"), "TryRemove", Get(bad, "Id"), null));

                // The device's "Delete" (its node's action, which the feature table hides: General is not granted; behind it)
                // first takes its buoy off the radio, then closes and drops the device.
                int heard = radio.Heard.Count;
                W.Do(() => Call(Nodes("UIRadio").Single(n => n.EModel.Name == "TX2"), "OnDeleteRadioFromRightClick"));
                Assert.True(W.Wait(() => ((IList)Call(group, "GetRadios")).Count == 0, 60), "device not deleted");
                Assert.Equal("$VATONREM,1", radio.Heard.Skip(heard).Single(l => l.StartsWith("$VATONREM")).Split('*')[0]);
                Assert.Empty(radio.Slots);
                Assert.Equal("Disconnected", Get(tx, "ConnectionState").ToString());
                Assert.DoesNotContain(Nodes("UIRadio"), n => n.EModel.Name == "TX2");
            }
        }
    }
}
