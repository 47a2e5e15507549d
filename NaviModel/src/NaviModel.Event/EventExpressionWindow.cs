using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Event
{
    /// <summary>
    /// Asks for the name and the expression of a user value: a dynamic value (tags such as "[KP]"
    /// and arithmetic, filled in per event) or a static value (plain text). Double-clicking a tag in
    /// the list puts it into the expression.
    /// </summary>
    public class EventExpressionWindow : Form
    {
        private readonly ComboBox m_Name = new ComboBox { Dock = DockStyle.Top };
        private readonly TextBox m_Expression = new TextBox { Dock = DockStyle.Top };
        private readonly ListBox m_Tags = new ListBox { Dock = DockStyle.Fill };
        private readonly Dictionary<string, string> m_vExisting;

        public string EventName => m_Name.Text;
        public string Expression => m_Expression.Text;

        /// <summary>For a dynamic value of the event: the tags are the dynamic types and the static keys.</summary>
        public EventExpressionWindow(string title, Event ev, List<string> vStaticKeys)
            : this(title, new Dictionary<string, string>(), DynamicEventData.GetDynamicTypesForGui().Select(t => t.ToString())
                  .Concat(vStaticKeys ?? ev?.GetStaticKeys() ?? new List<string>()))
        {
        }

        /// <summary>For a static value: the names are the existing keys, picking one shows its value.</summary>
        public EventExpressionWindow(string title, Dictionary<string, string> vData)
            : this(title, vData, Enumerable.Empty<string>())
        {
        }

        private EventExpressionWindow(string title, Dictionary<string, string> vData, IEnumerable<string> tags)
        {
            Text = title;
            m_vExisting = vData ?? new Dictionary<string, string>();
            Size = new Size(420, 360);
            StartPosition = FormStartPosition.CenterParent;

            m_Name.Items.AddRange(m_vExisting.Keys.Cast<object>().ToArray());
            m_Name.SelectedIndexChanged += (s, e) =>
            {
                if (m_vExisting.TryGetValue(m_Name.Text, out var value))
                    m_Expression.Text = value;
            };
            m_Tags.Items.AddRange(tags.Distinct().Select(t => (object)("[" + t + "]")).ToArray());
            m_Tags.DoubleClick += (s, e) =>
            {
                if (m_Tags.SelectedItem != null)
                    m_Expression.SelectedText = m_Tags.SelectedItem.ToString();
            };

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(m_Tags);
            Controls.Add(m_Expression);
            Controls.Add(new Label { Text = "Expression", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(m_Name);
            Controls.Add(new Label { Text = "Name", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(buttons);
        }
    }
}
