/*
 * Keeps a list of every alert the alert center reports, since it registers itself as an observer
 * on construction. Each change re-renders a WinForms list: a new alert, a Show flag set, or Reset.
 * Alerts can arrive on any thread, so the list is touched only under a lock and the rows are
 * rebuilt on the UI thread through BeginInvoke. The context menu writes snooze end times per alert
 * id into snoozingAlerts.
 */
using Alvetro.Common.AlertCenter;
using SelroNor;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// The alarm view (MainForm._AlarmWindow): lists the alerts of the alert center, filtered by the
    /// Show flags per severity, and lets the user snooze an alert id for a while. AlarmObserver pops
    /// it up for alerts at or above AlertSeverityPopup (lower values are more severe) and skips ids
    /// whose snooze time has not passed.
    /// </summary>
    public class AlarmWindow : EDockForm, EAlertCenter.IAlertObserver
    {
        public static AlertAbout.AlertType AlertSeverityPopup = AlertAbout.AlertType.Error;

        /// <summary>
        /// Maps an alert id to the local time its snooze ends. Snoozing the same id again
        /// overwrites the earlier end time.
        /// </summary>
        public ConcurrentDictionary<string, DateTime> snoozingAlerts = new ConcurrentDictionary<string, DateTime>();

        bool showErrors = true, showWarnings = true, showInfo = true;
        public bool ShowErrors { get => showErrors; set { showErrors = value; updateList(); } }
        public bool ShowWarnings { get => showWarnings; set { showWarnings = value; updateList(); } }
        public bool ShowInfo { get => showInfo; set { showInfo = value; updateList(); } }

        readonly List<EAlertCenter.AlertData> alerts = new List<EAlertCenter.AlertData>();
        ListView list;

        public AlarmWindow()
        {
            Text = TabText = "Alarms";
            list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Time", 140);
            list.Columns.Add("Severity", 80);
            list.Columns.Add("Id", 160);
            list.Columns.Add("Message", 400);
            list.ContextMenuStrip = new ContextMenuStrip();
            foreach (int minutes in new[] { 5, 30, 60 })
                list.ContextMenuStrip.Items.Add("Snooze " + minutes + " min", null, (s, e) => snoozeSelected(TimeSpan.FromMinutes(minutes)));
            list.ContextMenuStrip.Items.Add("Clear", null, (s, e) => Reset());
            Controls.Add(list);
            EAlertCenter.Instance().Register(this);
        }

        public void OnNewAlertData(EAlertCenter.AlertData data)
        {
            // Every access to alerts happens under this lock, because the render in updateList
            // reads the list later on the UI thread.
            lock (alerts)
                alerts.Add(data);
            updateList();
        }

        /// <summary>Project reset: the alerts listed and the snoozes are dropped.</summary>
        public void Reset()
        {
            lock (alerts)
                alerts.Clear();
            snoozingAlerts.Clear();
            updateList();
        }

        void snoozeSelected(TimeSpan time)
        {
            // Each row's Tag holds the AlertData it was built from; see updateList.
            foreach (ListViewItem item in list.SelectedItems)
                snoozingAlerts[((EAlertCenter.AlertData)item.Tag).IdStr] = DateTime.Now + time;
        }

        bool shown(AlertAbout.AlertType t)
        {
            // Lower values are more severe, so anything at Error or below follows ShowErrors,
            // exactly Warning follows ShowWarnings, and everything else follows ShowInfo.
            if (t <= AlertAbout.AlertType.Error) return showErrors;
            if (t == AlertAbout.AlertType.Warning) return showWarnings;
            return showInfo;
        }

        void updateList()
        {
            // Without a window handle, BeginInvoke cannot run; OnHandleCreated renders once the
            // handle exists, so alerts that arrive earlier still appear.
            if (!IsHandleCreated)
                return;
            BeginInvoke((Action)(() =>
            {
                EAlertCenter.AlertData[] v;
                // The filtered list is copied under the lock and reversed, so the newest alert is
                // shown first.
                lock (alerts)
                    v = alerts.Where(a => shown(a.AlertPriority)).Reverse().ToArray();
                // BeginUpdate/EndUpdate hold back repainting while the whole list is rebuilt.
                list.BeginUpdate();
                list.Items.Clear();
                foreach (var a in v)
                    list.Items.Add(new ListViewItem(new[] { a.Time.ToString("yyyy-MM-dd HH:mm:ss"), a.AlertPriority.ToString(), a.IdStr, a.Message }) { Tag = a });
                list.EndUpdate();
            }));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            updateList();
        }
    }
}
