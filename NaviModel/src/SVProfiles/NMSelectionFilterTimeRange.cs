/*
 * Adapter that wraps SVPSelectionFilterTimeRange with editable UTC start and end times, two
 * date-time pickers and a grid entry. The constructor sets the range to the 24 hours ending at the
 * current UTC time. Picker changes pass through DateTimePickerToUtc into the StartTime_utc and
 * EndTime_utc setters. Those setters reject any range whose start is not strictly before its end,
 * and otherwise push both times to the wrapped filter. GetFilter returns the wrapped instance
 * itself, so accepted edits reach whoever holds it.
 */
using SelroNor;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.SVProfiles
{
    // Filter implemented as adapter between NaviModel and Alvetro
    public class NMSelectionFilterTimeRange : AbstractNMSelectionFilter
    {
        private UserControl _control;
        private SVPSelectionFilterTimeRange _filter;

        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// Shared by both pickers and the grid rows, so they display times in the same pattern.
        /// </summary>
        private readonly string DateTimeFormatString = "yyyy/MM/dd HH:mm:ss";

        public NMSelectionFilterTimeRange()
        {
            var now = DateTime.UtcNow;
            _startTime = now.AddDays(-1);
            _endTime = now;
            // The wrapped filter starts with the same one-day range stored in the fields.
            _filter = new SVPSelectionFilterTimeRange(_startTime, _endTime);
            _control = CreateFilterSettingsControl();
        }

        private UserControl CreateFilterSettingsControl()
        {
            var ctr_gap = 5;
            var ctr_padding = 10;
            // Running top offset. Each label and picker is placed at y and y advances by its
            // height, with 5-pixel gaps between pairs and 15 pixels before the help text.
            int y = 5;

            var settingsPanel = new UserControl()
            {
                Dock = DockStyle.Fill,
            };

            {
                var minAcceptedTimeLabel = new Label();
                minAcceptedTimeLabel.Text = "Start time (UTC)";
                minAcceptedTimeLabel.Size = TextRenderer.MeasureText(minAcceptedTimeLabel.Text, minAcceptedTimeLabel.Font);
                minAcceptedTimeLabel.Location = new Point(ctr_padding, y);
                y += minAcceptedTimeLabel.Size.Height;
                settingsPanel.Controls.Add(minAcceptedTimeLabel);

                var minAcceptedTimePicker = new DateTimePicker();
                // Each picker change is converted to UTC and sent through the setter, which may
                // reject it against the other end of the range.
                minAcceptedTimePicker.ValueChanged += (s, e) => 
                {
                    var time = (s as DateTimePicker).Value;
                    StartTime_utc = DateTimePickerToUtc(time);
                };
                minAcceptedTimePicker.Format = DateTimePickerFormat.Custom;
                minAcceptedTimePicker.CustomFormat = DateTimeFormatString;
                // Binds the picker's Value to StartTime_utc, so the picker opens showing the
                // current start time.
                minAcceptedTimePicker.DataBindings.Add("Value", this, nameof(StartTime_utc));
                minAcceptedTimePicker.Location = new Point(ctr_padding, y);
                y += minAcceptedTimePicker.Size.Height;
                settingsPanel.Controls.Add(minAcceptedTimePicker);

                y += ctr_gap;

                var maxAcceptedTimeLabel = new Label();
                maxAcceptedTimeLabel.Text = "End time (UTC)";
                maxAcceptedTimeLabel.Size = TextRenderer.MeasureText(maxAcceptedTimeLabel.Text, maxAcceptedTimeLabel.Font);
                maxAcceptedTimeLabel.Location = new Point(ctr_padding, y);
                y += maxAcceptedTimeLabel.Size.Height;
                settingsPanel.Controls.Add(maxAcceptedTimeLabel);

                var maxAcceptedTimePicker = new DateTimePicker();
                maxAcceptedTimePicker.ValueChanged += (s, e) =>
                {
                    var time = (s as DateTimePicker).Value;
                    EndTime_utc = DateTimePickerToUtc(time);
                };
                maxAcceptedTimePicker.Format = DateTimePickerFormat.Custom;
                maxAcceptedTimePicker.CustomFormat = DateTimeFormatString;
                // Binds the end picker to EndTime_utc in the same way.
                maxAcceptedTimePicker.DataBindings.Add("Value", this, nameof(EndTime_utc));
                maxAcceptedTimePicker.Location = new Point(ctr_padding, y);
                y += minAcceptedTimePicker.Size.Height;
                settingsPanel.Controls.Add(maxAcceptedTimePicker);

                y += 3 * ctr_gap;

                var filterDescriptionLabel = new Label();
                filterDescriptionLabel.Text = FilterHelpText;
                filterDescriptionLabel.Size = TextRenderer.MeasureText(filterDescriptionLabel.Text, filterDescriptionLabel.Font);
                filterDescriptionLabel.Location = new Point(ctr_padding, y);
                y += filterDescriptionLabel.Height;
                settingsPanel.Controls.Add(filterDescriptionLabel);
            }

            return settingsPanel;
        }

        /// <summary>
        /// Local or unspecified values are relabelled as UTC with the same clock fields, with no
        /// time-zone shift, and milliseconds are dropped. For example, 14:30:05 local becomes
        /// 14:30:05 UTC. A value already in UTC is returned unchanged, milliseconds included.
        /// </summary>
        private static DateTime DateTimePickerToUtc(DateTime t) {
            if (t.Kind == DateTimeKind.Utc)
            {
                return t;
            }

            return new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second, DateTimeKind.Utc);
        }

        public override string FilterName
        {
            get { return _filter.FilterName; }
        }

        public override string FilterHelpText
        {
            get { return "Filter selecting S.V. Profiles\nwithin a specified UTC time range."; }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Sets the grid's client object before adding rows, so the FilterName row resolves
            // against this instance.
            dgc.currentClientObject = this;

            dgc.addCategory("Filter settings");
            dgc.addString("Filter", nameof(FilterName), FilterHelpText).setReadOnly();
            // Start and end are shown as read-only formatted text, not as editable dates.
            dgc.addStringReadOnly("Start time (UTC)", StartTime_utc.ToString(DateTimeFormatString));
            dgc.addStringReadOnly("End time (UTC)", EndTime_utc.ToString(DateTimeFormatString));
        }

        public override object Clone()
        {
            // The constructor already sets now-based defaults and builds a filter and a panel. The
            // wrapped filter is replaced with a clone, and the times are then copied over the
            // defaults.
            var clone = new NMSelectionFilterTimeRange();
            clone._filter = _filter.Clone() as SVPSelectionFilterTimeRange;
            clone._startTime = _startTime;
            clone._endTime = _endTime;
            // Rebuilt after the times are copied, so the new pickers bind to the copied range
            // instead of the last-24-hours default.
            clone._control = clone.CreateFilterSettingsControl();
            return clone;
        }

        public override UserControl GetFilterControl()
        {
            return _control;
        }

        public override ISVPSelectionFilter GetFilter()
        {
            return _filter;
        }

        public DateTime StartTime_utc
        {
            get { return _startTime; }
            private set 
            {
                // Equal times are rejected as well. With the end at 12:00, a start of 12:00 or
                // later shows the error and leaves the range unchanged.
                if (_endTime <= value)
                {
                    EMessageBox.ShowError("Filter start time cannot precede filter end time.", "Invalid filter range");
                    return;
                }

                _startTime = value;
                // The filter always receives both ends together, keeping its interval matched to
                // the two fields.
                _filter.SetTimeInterval(_startTime, _endTime);
            }
        }

        public DateTime EndTime_utc
        {
            get { return _endTime; }
            private set
            {
                // Mirrors the start check. With the start at 08:00, an end of 08:00 or earlier is
                // rejected and nothing changes.
                if (_startTime >= value)
                {
                    EMessageBox.ShowError("Filter end time cannot precede filter start time.", "Invalid filter range");
                    return;
                }

                _endTime = value;
                _filter.SetTimeInterval(_startTime, _endTime);
            }
        }
    }
}
