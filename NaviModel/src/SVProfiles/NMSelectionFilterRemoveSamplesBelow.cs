/*
 * Adapter that wraps SVPSelectionFilterRemoveProfileSamplesBelow with a depth threshold, a
 * WinForms settings panel and a grid entry. The threshold is held in metres and shown to the panel
 * as a string with the depth unit. Each accepted edit is forwarded to the wrapped filter through
 * SetRemoveBelowThreshold. GetFilter returns that same wrapped instance, so later edits reach
 * whoever holds it.
 */
using SelroNor;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using System.Drawing;
using System.Windows.Forms;


namespace NaviModel.SVProfiles
{
    // Filter implemented as adapter between NaviModel and Alvetro
    public class NMSelectionFilterRemoveSamplesBelow : AbstractNMSelectionFilter
    {
        private UserControl _control;
        private SVPSelectionFilterRemoveProfileSamplesBelow _filter;

        /// <summary>
        /// Default threshold of 100 m. The field initializer runs before the constructor, so the
        /// filter and the panel binding both start from this value.
        /// </summary>
        private double _removeSamplesBelowThreshold_m = 100.0;

        public NMSelectionFilterRemoveSamplesBelow()
        {
            _filter = new SVPSelectionFilterRemoveProfileSamplesBelow(_removeSamplesBelowThreshold_m);
            _control = CreateFilterSettingsControl();
        }

        private UserControl CreateFilterSettingsControl()
        {
            var ctr_gap = 5;
            var ctr_padding = 10;
            // Running top offset. Each control is placed at y, then y advances by its height, with
            // a 15-pixel gap before the help text.
            int y = 5;

            var settingsPanel = new UserControl()
            {
                Dock = DockStyle.Fill,
            };

            {
                var minAcceptedTimeLabel = new Label();
                minAcceptedTimeLabel.Text = "Remove samples below depth:";
                minAcceptedTimeLabel.Size = TextRenderer.MeasureText(minAcceptedTimeLabel.Text, minAcceptedTimeLabel.Font);
                minAcceptedTimeLabel.Location = new Point(ctr_padding, y);
                y += minAcceptedTimeLabel.Size.Height;
                settingsPanel.Controls.Add(minAcceptedTimeLabel);

                var removeSamplesBelowTreshold = new TextBox();
                // The text box is as wide as the label text plus 10 pixels.
                removeSamplesBelowTreshold.Width = minAcceptedTimeLabel.Size.Width + 10;
                // Pushes the edited text through the private setter, which parses it. Writing the
                // formatted value back shows the normalised text on success, or restores the
                // previous value when parsing failed.
                removeSamplesBelowTreshold.Validated += (sender, e) =>
                {
                    TextBox txb = sender as TextBox;
                    RemoveSamplesBelowThreshold_m = txb?.Text;
                    if (txb != null)
                    {
                        txb.Text = RemoveSamplesBelowThreshold_m;
                    }
                };
                // Fills the box with the current formatted threshold when the binding is set up.
                removeSamplesBelowTreshold.DataBindings.Add("Text", this, nameof(RemoveSamplesBelowThreshold_m));
                removeSamplesBelowTreshold.Location = new Point(ctr_padding, y);
                y += removeSamplesBelowTreshold.Size.Height;
                settingsPanel.Controls.Add(removeSamplesBelowTreshold);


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

        public override string FilterName
        {
            get { return _filter.FilterName; }
        }

        public override string FilterHelpText
        {
            get { return "Remove profile samples below\nthe specified depth."; }
        }

        public override ISVPSelectionFilter GetFilter()
        {
            return _filter;
        }

        public override UserControl GetFilterControl()
        {
            return _control;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Sets the grid's client object before the rows are added.
            dgc.currentClientObject = this;

            dgc.addCategory("Filter settings");
            dgc.addStringReadOnly("Filter", FilterName);
            dgc.addStringReadOnly("Remove samples below depth", RemoveSamplesBelowThreshold_m);
        }

        public override object Clone()
        {
            // The constructor already builds a filter and a panel. Both are replaced below so the
            // clone carries this instance's settings.
            var clone = new NMSelectionFilterRemoveSamplesBelow();
            clone._filter = _filter.Clone() as SVPSelectionFilterRemoveProfileSamplesBelow;
            clone._removeSamplesBelowThreshold_m = this._removeSamplesBelowThreshold_m;
            // Rebuilt after the threshold is copied, so the new panel's binding starts from the
            // copied value instead of the 100 m default.
            clone._control = clone.CreateFilterSettingsControl();
            return clone;
        }

        public string RemoveSamplesBelowThreshold_m
        {
            get { return EUtil.FormatWithZUnit(_removeSamplesBelowThreshold_m, true); }
            private set
            {
                double threshold = 0;
                // On a successful parse, the parsed value is both stored and forwarded to the
                // wrapped filter.
                if (EUtil.ParseWithZUnit(value, ref threshold))
                {
                    _removeSamplesBelowThreshold_m = threshold;
                    _filter.SetRemoveBelowThreshold(_removeSamplesBelowThreshold_m);
                    return;
                }

                // On failure, the stored threshold is left unchanged, an error is shown and focus
                // returns to the settings panel.
                EMessageBox.ShowError("Invalid depth value specified.", "Invalid depth");
                _control.Focus();
            }
        }
    }
}
