/*
 * Dialog that gathers candidate servers, filters them and returns the one the user picks. Search
 * runs when the form is first shown and again on Refresh. It merges AlvetroOnline search results
 * (when an instance was given) with entries parsed from the external servers file, passes each
 * through Allowed, and lists the survivors with the server object kept in each row's Tag. Accept,
 * from the Connect button, Enter or a double click, copies the selected row's Tag into
 * SelectedServer and sets DialogResult to OK, which closes the modal form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;

namespace SelroNor.Forms.AlvetroIO
{
    /// <summary>
    /// Lets the user pick a server: those answering the AlvetroOnline search and those listed in
    /// the external servers file (ExternalServers.txt in the program data folder, one server a
    /// line: "host:port;PROTOCOL;NAME[;...]", lines starting with '#' ignored; this layout is the
    /// program's own). OK returns the chosen one in SelectedServer.
    /// </summary>
    public class ServerSelectForm : Form
    {
        private readonly AlvetroOnline online;
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        /// <summary>
        /// Null means no protocol filter is applied. DDS servers are still dropped unless
        /// DDSEnabled is set.
        /// </summary>
        private AlvetroOnline.Protocols[] protocolFilter;

        /// <summary>Whether servers announcing the DDS protocol are offered.</summary>
        public bool DDSEnabled { get; set; }

        /// <summary>
        /// Stays null until Accept runs with a row selected.
        /// </summary>
        public AlvetroOnline.searchResult SelectedServer { get; private set; }

        public ServerSelectForm(AlvetroOnline online)
        {
            this.online = online;
            Text = "Connect to server";
            ClientSize = new Size(520, 320);
            StartPosition = FormStartPosition.CenterParent;
            list.Columns.Add("Name", 180);
            list.Columns.Add("Protocol", 150);
            list.Columns.Add("Address", 160);
            list.DoubleClick += (s, e) => Accept();

            // Right-to-left flow puts Cancel at the far right, then Connect, then Refresh.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "Connect" };
            var refresh = new Button { Text = "Refresh" };
            ok.Click += (s, e) => Accept();
            refresh.Click += (s, e) => Search();
            buttons.Controls.AddRange(new Control[] { cancel, ok, refresh });
            Controls.Add(list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            // Searching on Shown lets the window appear before the synchronous search fills the
            // list.
            Shown += (s, e) => Search();
        }

        /// <summary>Only servers announcing one of these protocols are offered.</summary>
        public void ApplyProtocolFilter(params AlvetroOnline.Protocols[] allowedProtocols)
        {
            // A call with no arguments stores an empty array rather than null, and then Allowed
            // rejects every server.
            protocolFilter = allowedProtocols;
        }

        public static string ServerConfigFile
        {
            get
            {
                // DirectoryName takes the parent of the path that GetProgramDataFolder returns, so
                // the file sits in a folder named after the application beside that path.
                var fi = new FileInfo(EUtil.GetProgramDataFolder());
                return Path.Combine(fi.DirectoryName, EUtil.GetApplicationName(), "ExternalServers.txt");
            }
        }

        /// <summary>Writes an external servers file holding only its explaining comment.</summary>
        public static void CreateServerConfigFile()
        {
            // CreateDirectory does nothing if the folder exists, while WriteAllText replaces any
            // existing file and its entries.
            Directory.CreateDirectory(Path.GetDirectoryName(ServerConfigFile));
            File.WriteAllText(ServerConfigFile, "# host:port;PROTOCOL;NAME - one external server a line" + Environment.NewLine);
        }

        private void Search()
        {
            // The online search, the file read and its DNS lookups all run on the UI thread, so
            // the wait cursor covers the blocking time.
            Cursor = Cursors.WaitCursor;
            var servers = new List<AlvetroOnline.searchResult>();
            if (online != null)
                servers.AddRange(online.SearchServers());
            servers.AddRange(ReadServerConfigFile());
            Cursor = Cursors.Default;

            var sources = ServerSourcesManager.SourceNames.ToList();
            Text = sources.Count == 0 ? "Connect to server" : "Connect to server (sources: " + string.Join(", ", sources) + ")";
            // Clearing first keeps a Refresh from duplicating rows.
            list.Items.Clear();
            foreach (var server in servers.Where(Allowed))
            {
                // A packet without NAME or PROTOCOL leaves the value null, and that column is
                // shown empty.
                server.pkt.keyVal.TryGetValue("NAME", out var name);
                server.pkt.keyVal.TryGetValue("PROTOCOL", out var protocol);
                list.Items.Add(new ListViewItem(new[] { name ?? "", protocol ?? "", server.Address + ":" + server.Port }) { Tag = server });
            }
        }

        private bool Allowed(AlvetroOnline.searchResult server)
        {
            // The DDS check runs before the filter, so DDS stays hidden without DDSEnabled even if
            // the filter lists it. Both compare the enum name case-insensitively.
            server.pkt.keyVal.TryGetValue("PROTOCOL", out var protocol);
            if (!DDSEnabled && string.Equals(protocol, AlvetroOnline.Protocols.DDS.ToString(), StringComparison.OrdinalIgnoreCase))
                return false;
            return protocolFilter == null || protocolFilter.Any(p => string.Equals(protocol, p.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<AlvetroOnline.searchResult> ReadServerConfigFile()
        {
            // A missing file contributes no servers.
            if (!File.Exists(ServerConfigFile))
                yield break;
            foreach (var line in File.ReadAllLines(ServerConfigFile))
            {
                // Split always yields at least one element, so cols[0] exists. For example, "
                // host1:4001 ; X ; Boat " becomes ["host1:4001", "X", "Boat"], and any fields
                // after NAME are ignored.
                var cols = line.Split(';').Select(c => c.Trim()).ToArray();
                if (cols[0].Length == 0 || cols[0].StartsWith("#") || cols.Length < 3)
                    continue;
                // A host part with more than one colon gives more than two pieces and the line is
                // skipped.
                var hostPort = cols[0].Split(':');
                if (hostPort.Length != 2 || !int.TryParse(hostPort[1], out int port))
                    continue;
                // "localhost" maps straight to loopback without DNS. Any other host takes its
                // first resolved address, and an empty result gives null.
                var address = hostPort[0] == "localhost" ? IPAddress.Loopback : Dns.GetHostAddresses(hostPort[0]).FirstOrDefault();
                if (address == null)
                    continue;
                // The server info packet carries the same PROTOCOL and NAME keys that Search and
                // Allowed read, so file entries are handled like search results.
                var pkt = new AlvetroOnline.onlinePacket(AlvetroOnline.packetType.Global_ServerInfo);
                pkt.setValue("PROTOCOL", cols[1]);
                pkt.setValue("NAME", cols[2]);
                yield return new AlvetroOnline.searchResult(new IPEndPoint(address, port), pkt);
            }
        }

        private void Accept()
        {
            // With nothing selected the form stays open.
            if (list.SelectedItems.Count == 0)
                return;
            SelectedServer = (AlvetroOnline.searchResult)list.SelectedItems[0].Tag;
            DialogResult = DialogResult.OK;
        }
    }
}
