using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Event
{
    /// <summary>
    /// Asks which of the events' static or dynamic properties their position is recalculated from,
    /// and whether its value is read as a time, a KP or a location (EventRelocation.PropertyType).
    /// </summary>
    public class RecalculateBasedOnPropertyForm : Form
    {
        private readonly ComboBox _names = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly ComboBox _types = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };

        /// <summary>The chosen property.</summary>
        public string PropertyName => _names.SelectedItem as string;

        /// <summary>How the chosen property's value is read.</summary>
        public EventRelocation.PropertyType PropertyType => (EventRelocation.PropertyType)_types.SelectedIndex;

        /// <summary>
        /// keys: the properties offered; kind: "Static" or "Dynamic" (shown in the caption);
        /// initialType: the index of the property type selected at first (0 = Time).
        /// </summary>
        public RecalculateBasedOnPropertyForm(IEnumerable<string> keys, string kind, int initialType = 0)
        {
            Text = "Recalculate based on " + kind + " property";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(300, 150);

            _names.Items.AddRange(keys.Distinct().Cast<object>().ToArray());
            if (_names.Items.Count > 0)
                _names.SelectedIndex = 0;
            _types.Items.AddRange(Enum.GetNames(typeof(EventRelocation.PropertyType)));
            _types.SelectedIndex = Math.Max(0, Math.Min(initialType, _types.Items.Count - 1));

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 110), Enabled = _names.Items.Count > 0 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(210, 110) };
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(new Label { Text = "Property", Location = new Point(20, 10), AutoSize = true });
            _names.Location = new Point(20, 28);
            Controls.Add(_names);
            Controls.Add(new Label { Text = "Read as", Location = new Point(20, 58), AutoSize = true });
            _types.Location = new Point(20, 76);
            Controls.Add(_types);
            Controls.Add(ok);
            Controls.Add(cancel);
        }
    }
}
