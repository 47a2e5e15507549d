/*
 * Adapter for SVPSelectionFilterAcceptAll, which has no settings. Its panel shows only a note and
 * the help text, and the grid shows the filter name read-only. Unlike the other filter adapters
 * shown, GetFilter hands out a new clone of the wrapped filter on every call, so callers never
 * share the held instance.
 */
using SelroNor;
using Alvetro.SVProfiles;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.SVProfiles
{
    // Filter implemented as adapter between NaviModel and Alvetro
    public class NMSelectionFilterSelectAll : AbstractNMSelectionFilter
    {
        private UserControl _control;
        private SVPSelectionFilterAcceptAll _filter;

        public NMSelectionFilterSelectAll()
        {
            _filter = new SVPSelectionFilterAcceptAll();
            _control = CreateFilterSettingsControl();
        }

        private UserControl CreateFilterSettingsControl()
        {
            var ctr_gap = 5;
            var ctr_padding = 10;
            // Running top offset. The note is placed first, then a 15-pixel gap, then the help
            // text.
            int y = 5;

            var settingsPanel = new UserControl()
            {
                Dock = DockStyle.Fill,
            };

            {
                var NoSettingsLabel = new Label();
                NoSettingsLabel.Text = "No filter settings available.";
                NoSettingsLabel.Size = TextRenderer.MeasureText(NoSettingsLabel.Text, NoSettingsLabel.Font);
                NoSettingsLabel.Location = new Point(ctr_padding, y);
                y += NoSettingsLabel.Size.Height;
                settingsPanel.Controls.Add(NoSettingsLabel);

                y += 3 * ctr_gap;

                var filterDescriptionLabel = new Label();
                filterDescriptionLabel.Text = FilterHelpText;
                filterDescriptionLabel.Size = TextRenderer.MeasureText(filterDescriptionLabel.Text, filterDescriptionLabel.Font);
                filterDescriptionLabel.Location = new Point(ctr_padding, y);
                y += filterDescriptionLabel.Size.Height;
                settingsPanel.Controls.Add(filterDescriptionLabel);
            }

            return settingsPanel;
        }

        public override string FilterName
        {
            get { return _filter.FilterName; }
        }

        public override string FilterHelpText
        {
            get { return "Filter selecting everything."; }
        }

        public override ISVPSelectionFilter GetFilter()
        {
            // Because each call returns a clone, changes a caller makes to its filter do not reach
            // this adapter or other callers.
            return _filter.Clone() as ISVPSelectionFilter;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.currentClientObject = this;

            dgc.addCategory("Filter settings");
            // The row is bound by the property name FilterName, uses the help text as its
            // description, and is made read-only.
            dgc.addString("Filter", nameof(FilterName), FilterHelpText).setReadOnly();
        }

        public override object Clone()
        {
            // The constructor already creates a filter and a panel; the filter is then replaced
            // with a clone of this one.
            var clone = new NMSelectionFilterSelectAll();
            clone._filter = _filter.Clone() as SVPSelectionFilterAcceptAll;
            // The panel holds no per-instance values, so building it from this instance yields the
            // same control as building it from the clone.
            clone._control = CreateFilterSettingsControl();
            return clone;
        }

        public override UserControl GetFilterControl()
        {
            return _control;
        }
    }
}
