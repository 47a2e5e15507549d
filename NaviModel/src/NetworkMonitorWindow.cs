using System;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Shows the AlvetroOnline packets of a network log: time, direction, remote address and text,
    /// the logged ones first, then each new one as it is added (from any thread).
    /// </summary>
    public class NetworkMonitorWindow : Form
    {
        private readonly EOnlineMonitor.Packages data;
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public NetworkMonitorWindow(EOnlineMonitor.Packages data)
        {
            this.data = data;
            Text = "Network Monitor";
            ClientSize = new Size(800, 400);
            list.Columns.Add("Time", 90);
            list.Columns.Add("Direction", 70);
            list.Columns.Add("Address", 140);
            list.Columns.Add("Packet", 480);
            Controls.Add(list);
            foreach (var p in data.GetPacks())
                Add(p);
            data.newpackageEvent += OnNewPackage;
        }

        private void OnNewPackage(EOnlineMonitor.Packages.Pack p)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(new Action(() => Add(p)));
        }

        private void Add(EOnlineMonitor.Packages.Pack p)
        {
            list.Items.Add(new ListViewItem(new[] { p.time.ToString("HH:mm:ss.fff"), p.pt.ToString(), p.adresse, p.str }));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            data.newpackageEvent -= OnNewPackage;
            base.OnFormClosed(e);
        }
    }
}
