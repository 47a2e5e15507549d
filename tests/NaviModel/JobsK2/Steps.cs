using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelroNor;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsK2
{
    /// <summary>Shared steps of the K2 Perio tests (members by name come from Tests.JobsK.Steps).</summary>
    static class Steps
    {
        /// <summary>The Perio node's manager (log command `perio`), started without a saved configuration.</summary>
        public static object Perio()
        {
            System.IO.File.Delete(System.IO.Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "Config", "PerioConfig.xml"));
            if (Nodes("UIPerio").Length == 0)
                W.Command("perio");
            return W.Until(() => Get(Nodes("UIPerio").Single(), "perioManager"), 20);
        }

        /// <summary>An automatic group with these slot settings, as the group form hands it to the manager.</summary>
        public static object Group(object manager, string name, string buoys, string slotsBetween, bool manual = false)
        {
            var settings = Call(Program("NaviModel.Perio.Group_Information.GroupSettings"), "GetDefaultSettings");
            Set(settings, "Name", name);
            Set(settings, "Mode", manual ? NaviModel.Perio.Group_Information.GroupMode.Manual : NaviModel.Perio.Group_Information.GroupMode.Automatic);
            Set(settings, "SlotSettings", Activator.CreateInstance(Program("NaviModel.Perio.Channel_Information.SlotSettings"), buoys, slotsBetween));
            W.Do(() => Call(manager, "AddGroup", settings));
            return ((System.Collections.IEnumerable)Call(manager, "GetGroups")).Cast<object>().Single(g => (string)Get(Get(g, "Settings"), "Name") == name);
        }

        /// <summary>"Add Device" on the group's device node: the dialog's rows filled as a user types them, then OK.</summary>
        public static void AddDevice(string group, string name, int type, int port)
        {
            var devices = Nodes("UIRadioManager").Single(n => W.Do(() => n.m_Parent.EModel.Name) == group);
            W.Context(devices, "Add Device");
            var form = W.Until(() => Application.OpenForms.OfType<AutoForm>().FirstOrDefault(f => f.Visible && f.Text == "Add AIS Device"));
            W.Do(() =>
            {
                Row(form, "Name").Text = name;
                ((ComboBox)Row(form, "Type")).SelectedIndex = type;
                Row(form, "IP address").Text = "127.0.0.1";
                Row(form, "Port").Text = port.ToString();
                Tests.NaviModelProgram.MainWindow.All(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            W.Wait(() => !form.Visible, 5);
        }

        public static Control Row(Control form, string label)
        {
            var table = Tests.NaviModelProgram.MainWindow.All(form).OfType<TableLayoutPanel>().First();
            for (int r = 0; r < table.RowCount; r++)
                if (table.GetControlFromPosition(0, r)?.Text == label)
                    return table.GetControlFromPosition(1, r);
            throw new KeyNotFoundException(label);
        }

        /// <summary>What the buoy's settings hold, the way the add-buoy handler builds the buoy after its licence check.</summary>
        public static object Buoy(object manager, Guid group, string mmsi, string name, double lon, double lat, bool manual = false)
        {
            var settings = Call(Program("NaviModel.Perio.Buoy_Information.BuoySettings"), "GetDefaultSettings", NaviModel.Perio.Buoy_Information.BuoyType.Virtual,
                manual ? NaviModel.Perio.Group_Information.GroupMode.Manual : NaviModel.Perio.Group_Information.GroupMode.Automatic);
            Set(settings, "MMSI", mmsi);
            Set(settings, "BuoyName", name);
            Set(settings, "Longitude", lon);
            Set(settings, "Latitude", lat);
            return Call(Program("NaviModel.Perio.PerioFactory+BuoyFactory"), "Produce", group, settings, manager);
        }
    }

    /// <summary>
    /// A NavSim AIS AtoN radio on 127.0.0.1 as the program's NavSim protocol describes it. Its transceiver port takes
    /// $VATONADD/$VATONREM (checked: checksum, field count, 9-digit MMSI, slot 1..250), keeps the buoys by slot and
    /// answers each with $VATONRETVAL and its code; it reports $VATONSELFDIAG (serial, GNSS fix, uptime, the number
    /// of buoys it holds) every half second. Its receiver port sends what the air carries: a type 21 AtoN report for
    /// each buoy it holds (from the added sentence's MMSI, name and position) and a type 1 report of each vessel.
    /// </summary>
    sealed class NavSimRadio : IDisposable
    {
        public readonly ConcurrentDictionary<int, string[]> Slots = new ConcurrentDictionary<int, string[]>();
        public readonly ConcurrentQueue<string> Heard = new ConcurrentQueue<string>();
        public readonly List<(int mmsi, double lon, double lat)> Vessels = new List<(int, double, double)>();
        readonly TcpListener tx = new TcpListener(IPAddress.Loopback, 0), rx = new TcpListener(IPAddress.Loopback, 0);
        readonly List<TcpClient> clients = new List<TcpClient>(), txClients = new List<TcpClient>();
        volatile bool running = true;

        public int TxPort => ((IPEndPoint)tx.LocalEndpoint).Port;
        public int RxPort => ((IPEndPoint)rx.LocalEndpoint).Port;

        public NavSimRadio()
        {
            tx.Start();
            rx.Start();
            new Thread(() => Serve(tx, Transceive)) { IsBackground = true }.Start();
            new Thread(() => Serve(rx, Broadcast)) { IsBackground = true }.Start();
        }

        void Serve(TcpListener l, Action<NetworkStream> talk)
        {
            try
            {
                while (running)
                {
                    var c = l.AcceptTcpClient();
                    lock (clients) { clients.Add(c); if (l == tx) txClients.Add(c); }
                    new Thread(() => { try { talk(c.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        internal static string Nmea(string body) => body + "*" + body.Substring(1).Aggregate(0, (x, ch) => x ^ ch).ToString("X2") + "\r\n";

        static void Write(NetworkStream s, string text)
        {
            var b = Encoding.ASCII.GetBytes(text);
            lock (s) s.Write(b, 0, b.Length);
        }

        void Transceive(NetworkStream s)
        {
            var start = DateTime.Now;
            new Thread(() =>
            {
                try
                {
                    for (; running; Thread.Sleep(500))
                        Write(s, Nmea($"$VATONSELFDIAG,NS,0042,07,1,{(int)(DateTime.Now - start).TotalSeconds},{Slots.Count}"));
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            var reader = new System.IO.StreamReader(s, Encoding.ASCII);
            for (string line; running && (line = reader.ReadLine()) != null;)
            {
                Heard.Enqueue(line);
                Write(s, Nmea("$VATONRETVAL," + Answer(line)));
            }
        }

        /// <summary>The radio's return code for a request (ResponseType's numbers).</summary>
        int Answer(string line)
        {
            int star = line.LastIndexOf('*');
            if (star < 0 || Nmea(line.Substring(0, star)) != line + "\r\n") return 22;
            var f = line.Substring(0, star).Split(',');
            if (!int.TryParse(f[1], out int slot) || slot < 1 || slot > 250) return 16;
            switch (f[0])
            {
                case "$VATONREM":
                    if (f.Length != 2) return 1;
                    Slots.TryRemove(slot, out _);
                    return 0;
                case "$VATONADD":
                    if (f.Length != 21) return 1;
                    if (f[2].Length != 9 || !f[2].All(char.IsDigit)) return 2;
                    Slots[slot] = f;
                    return 0;
            }
            return 22;
        }

        void Broadcast(NetworkStream s)
        {
            for (; running; Thread.Sleep(500))
            {
                foreach (var f in Slots.Values)
                    Write(s, Aivdm(21, int.Parse(f[2]), long.Parse(f[3]), long.Parse(f[4]), f[20]));
                foreach (var v in Vessels)
                    Write(s, Aivdm(1, v.mmsi, (long)Math.Round(v.lon * 600000), (long)Math.Round(v.lat * 600000), null));
            }
        }

        /// <summary>A type 21 (AtoN: type 1, name, position) or type 1 (position) report, 6-bit armoured, as !AIVDM.</summary>
        static string Aivdm(int type, int mmsi, long lon, long lat, string name)
        {
            var fields = new List<(long, int)> { (type, 6), (0, 2), (mmsi, 30) };
            if (type == 21)
            {
                fields.Add((1, 5));
                foreach (var ch in name.PadRight(20, '@').Substring(0, 20))
                    fields.Add((ch & 63, 6));
                fields.AddRange(new[] { (1L, 1), (lon, 28), (lat, 27), (0L, 30), (1L, 4), (60L, 6), (0L, 1), (0L, 8), (0L, 1), (1L, 1), (0L, 2) });
            }
            else
                fields.AddRange(new[] { (0L, 4), (128L, 8), (0L, 10), (1L, 1), (lon, 28), (lat, 27), (0L, 52) });
            var bits = string.Concat(fields.Select(x => Convert.ToString(x.Item1 & ((1L << x.Item2) - 1), 2).PadLeft(x.Item2, '0')));
            int fill = (6 - bits.Length % 6) % 6;
            bits += new string('0', fill);
            var payload = new StringBuilder();
            for (int i = 0; i < bits.Length; i += 6)
            {
                int v = Convert.ToInt32(bits.Substring(i, 6), 2);
                payload.Append((char)(v < 40 ? v + 48 : v + 56));
            }
            return Nmea("!AIVDM,1,1,,A," + payload + "," + fill);
        }

        /// <summary>The radio restarts: its link is reset and it has forgotten its buoys.</summary>
        public void Restart()
        {
            lock (clients) { txClients.ForEach(c => { c.Client.LingerState = new LingerOption(true, 0); c.Close(); }); txClients.Clear(); }
            Slots.Clear();
        }

        public void Dispose()
        {
            running = false;
            tx.Stop();
            rx.Stop();
            lock (clients) clients.ForEach(c => c.Close());
        }
    }
}
