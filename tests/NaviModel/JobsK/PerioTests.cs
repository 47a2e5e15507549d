using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroNor;
using Xunit;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsK
{
    // K 62: Perio (log command `perio`): groups, slot settings, AIS devices (the simulator's, `psim`), buoys and the CSV
    // import. The group form's buoy count and every buoy added are checked against the Perio licence (no dongle here:
    // the licence reads "Error"); the tests go on behind the form's check as OnAddGroup does after it.
    public class PerioTests
    {
        static object Perio()
        {
            if (!(bool)Get(Program("NaviModel.Perio.UI_Objects.UIPerio"), "InSimulationMode"))
                W.Command("psim");
            // Perio runs without a saved configuration and saves one on the first change: start from none.
            File.Delete(Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "Config", "PerioConfig.xml"));
            if (Nodes("UIPerio").Length == 0)
                W.Command("perio");
            return W.Until(() => Get(Nodes("UIPerio").Single(), "perioManager"), 20);
        }

        static object Group(object manager, string name)
        {
            var settings = Call(Program("NaviModel.Perio.Group_Information.GroupSettings"), "GetDefaultSettings");
            Set(settings, "Name", name);
            W.Do(() => Call(manager, "AddGroup", settings));
            return ((IEnumerable)Call(manager, "GetGroups")).Cast<object>().Single(g => (string)Get(Get(g, "Settings"), "Name") == name);
        }

        [Fact]
        public void GroupsTakeTheirSlotSettingsAndSimulatedAisDevices()
        {
            var manager = Perio();
            // The form proposes the default group, whose buoy count the licence refuses (it allows -1 buoys).
            var form = Activator.CreateInstance(Program("NaviModel.Perio.Forms.AddGroupForm"), Call(manager, "GetGroups"));
            var proposed = Get(form, "groupSettings");
            Assert.Equal("Group 1", Get(proposed, "Name"));
            Assert.Equal("Entered value [25] cannot be more than what is allowed by your license [-1]", Call(Get(proposed, "SlotSettings"), "IsValidNumberOfBuoys", "25"));

            var north = Group(manager, "NORTH");
            var south = Group(manager, "SOUTH");
            var nodes = Nodes("UIGroup");
            Assert.Equal(new[] { "NORTH", "SOUTH" }, nodes.Select(n => n.EModel.Name).OrderBy(n => n));
            Assert.Equal(new[] { "AIS Devices", "Virtual Buoys", "Synthetic Buoys" }, W.Do(() => nodes[0].m_Children.Cast<NaviModel.ENMSelectable>().Select(c => c.EModel.Name).ToArray()));

            // New slot settings go through the group's action queue.
            var slots = Activator.CreateInstance(Program("NaviModel.Perio.Channel_Information.SlotSettings"), "10", "300");
            W.Do(() => Call(manager, "UpdateGroupSlotSettings", Get(south, "Id"), slots));
            Assert.True(W.Wait(() => (int)Get(Get(Get(south, "Settings"), "SlotSettings"), "NumberOfBuoys") == 10 && (int)Get(Get(Get(south, "Settings"), "SlotSettings"), "SlotsBetweenBuoys") == 300, 10));
            Assert.Equal(25, (int)Get(Get(Get(north, "Settings"), "SlotSettings"), "NumberOfBuoys"));

            // Two simulated AIS devices on NORTH, as the "Add Device" form gives them.
            foreach (var (name, type) in new[] { ("TX1", NaviModel.Perio.Radio_Information.RadioType.Transceiver), ("RX1", NaviModel.Perio.Radio_Information.RadioType.Receiver) })
            {
                var radio = Activator.CreateInstance(Program("NaviModel.Perio.Radio_Information.RadioSettings"), manager);
                Set(radio, "Name", name);
                Set(radio, "ProtocolType", NaviModel.Perio.Radio_Information.RadioProtocolType.Simulator);
                Set(radio, "RadioType", type);
                Set(radio, "NetworkSettings", Call(Program("NaviModel.Perio.Network_communication.Network_Settings.Simulator.SimulatorNetworkSettings"), "GetDefaultSettings"));
                W.Do(() => Call(manager, "AddRadio", Get(north, "Id"), radio));
            }
            Assert.True(W.Wait(() => Nodes("UIRadio").Length == 2, 15));
            Assert.Equal(new[] { "RX1", "TX1" }, Nodes("UIRadio").Select(n => n.EModel.Name).OrderBy(n => n));
            Assert.All(Nodes("UIRadio"), r => Assert.Equal("AIS Devices", W.Do(() => r.m_Parent.EModel.Name)));
            Assert.Equal(2, ((IList)Call(north, "GetRadios")).Count);
            Assert.Equal(0, ((IList)Call(south, "GetRadios")).Count);
        }

        static List<object> imported;
        static void Imported<T>(Guid group, List<T> buoys) => imported = buoys.Cast<object>().ToList();

        [Fact]
        public void BuoysAreImportedFromCsvAndEachNewBuoyIsCheckedAgainstTheLicence()
        {
            var manager = Perio();
            var east = Group(manager, "EAST");
            var id = (Guid)Get(east, "Id");
            var dir = Tests.NaviModelProgram.MainWindow.Dir();
            // Only .csv files are taken.
            W.Answer();
            File.WriteAllText(Path.Combine(dir, "buoys.txt"), "992571001,WEST_1");
            W.Do(() => Call(manager, "ImportBuoys", id, Path.Combine(dir, "buoys.txt"), NaviModel.Perio.Buoy_Information.BuoyType.Virtual));
            Assert.Contains("Import file wrong format: Selected file is wrong format. Only .csv files can be imported.", W.Recent);

            // ImportBuoys hands a .csv to the importer on the program's job queue, whose result BuoysImported first
            // holds against the licence's buoy limit (with no Perio licence that throws "Unhandled license"): behind
            // it, the importer's result as BuoysImported gets it.
            File.WriteAllLines(Path.Combine(dir, "buoys.csv"), new[] {
                "# MMSI,Name,Longitude,Latitude,Type,A,B,C,D,Power,Accuracy",
                "992571001,WEST_1,2 30.5,51 59 24,1,1,2,3,4,1W,<10m",
                "992571002,EAST_2,3.25,52.5,2,5,6,7,8,12.5w,>10m" });
            var buoySettings = Program("NaviModel.Perio.Buoy_Information.BuoySettings");
            var take = Delegate.CreateDelegate(typeof(Action<,>).MakeGenericType(typeof(Guid), typeof(List<>).MakeGenericType(buoySettings)),
                typeof(PerioTests).GetMethod("Imported", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(buoySettings));
            imported = null;
            var importer = Activator.CreateInstance(Program("NaviModel.Perio.Importer_Information.PerioCSVImporter"), NaviModel.Perio.Group_Information.GroupMode.Automatic);
            W.Do(() => Call(importer, "ProcessAsync", id, Path.Combine(dir, "buoys.csv"), NaviModel.Perio.Buoy_Information.BuoyType.Virtual, take));
            Assert.True(W.Wait(() => imported != null, 20));
            Assert.Equal(new[] { "WEST_1", "EAST_2" }, imported.Select(b => (string)Get(b, "BuoyName")));
            Assert.Equal(new[] { "992571001", "992571002" }, imported.Select(b => (string)Get(b, "MMSI")));
            Assert.Equal(2 + 30.5 / 60, (double)Get(imported[0], "Longitude"), 9);
            Assert.Equal(51 + 59 / 60.0 + 24 / 3600.0, (double)Get(imported[0], "Latitude"), 9);
            Assert.Equal(new[] { 1, 0 }, imported.Select(b => (int)Get(b, "PowerIndex")));
            Assert.Equal(new[] { 1, 0 }, imported.Select(b => (int)Get(b, "PositionAccuracyIndex")));
            Assert.Equal(new[] { 1, 2 }, imported.Select(b => (int)Get(b, "TypeIndex")));

            // Each buoy goes to the group's action queue, whose handler asks the licence for the buoy limit first:
            // with no Perio licence no buoy is added (the check stays).
            foreach (var b in imported)
                W.Do(() => Call(manager, "AddBuoy", id, b));
            System.Threading.Thread.Sleep(2000);
            Assert.Empty((IList)Call(east, "GetBuoys"));
            Assert.Empty(Nodes("UIBuoy"));
        }

        // Western and southern positions keep their sign through the minutes and seconds ("-0 30" is half a degree
        // west), and a column past the eleventh is left out rather than failing the import.
        [Fact]
        public void NegativePositionsKeepTheirSignAndExtraColumnsAreIgnored()
        {
            string csv = Path.Combine(Tests.NaviModelProgram.MainWindow.Dir(), "west.csv");
            File.WriteAllLines(csv, new[] { "992571003,WEST_3,-0 30,-51 59 24,1,1,2,3,4,1W,<10m,spare" });
            var buoySettings = Program("NaviModel.Perio.Buoy_Information.BuoySettings");
            var take = Delegate.CreateDelegate(typeof(Action<,>).MakeGenericType(typeof(Guid), typeof(List<>).MakeGenericType(buoySettings)),
                typeof(PerioTests).GetMethod("Imported", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(buoySettings));
            imported = null;
            var importer = Activator.CreateInstance(Program("NaviModel.Perio.Importer_Information.PerioCSVImporter"), NaviModel.Perio.Group_Information.GroupMode.Automatic);
            W.Do(() => Call(importer, "ProcessAsync", Guid.NewGuid(), csv, NaviModel.Perio.Buoy_Information.BuoyType.Virtual, take));
            Assert.True(W.Wait(() => imported != null, 20), string.Join("; ", W.Recent));
            Assert.Equal(-0.5, (double)Get(imported.Single(), "Longitude"), 9);
            Assert.Equal(-(51 + 59 / 60.0 + 24 / 3600.0), (double)Get(imported[0], "Latitude"), 9);
        }
    }
}
