using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Utils.Calculator;

namespace NaviModel.Event
{
    /// <summary>
    /// Asks for the title and the filter expression of an event table tab. The expression is a
    /// condition on the table's columns, each written as its key in brackets ("[DynamicKP] &gt; 2");
    /// an event is in the tab when it comes out true (non-zero). The window shows how many of the
    /// given events the expression keeps.
    /// </summary>
    public class EventTableFormularWindow : Form
    {
        private readonly TextBox m_Title = new TextBox { Dock = DockStyle.Top, Text = "New Tab" };
        private readonly TextBox m_Expression = new TextBox { Dock = DockStyle.Top };
        private readonly Label m_Matches = new Label { Dock = DockStyle.Top, Height = 18 };
        private readonly ListBox m_Tags = new ListBox { Dock = DockStyle.Fill };
        private readonly List<EventItem> m_vItems;

        public string Title => m_Title.Text;
        public string sExpression => m_Expression.Text;

        /// <summary>How a column key is written in an expression.</summary>
        public static string GetKeyName(string key)
        {
            return "[" + key + "]";
        }

        /// <summary>The help text of the expression windows, listing the names that can be used.</summary>
        public static string SHelp(List<string> names)
        {
            return "Write a condition on the columns, e.g. [DynamicKP] > 2 or [Easting] >= 1000 & [Easting] <= 2000 " +
                   "(comparisons < > <= >= == !=, & and, | or, ! not, arithmetic + - * /). A row matches when the condition is true.\n\nNames:\n" +
                   string.Join("\n", names);
        }

        /// <summary>True when the expression, with every column key replaced by the row's value, is true (non-zero); an empty one is always true.</summary>
        public static bool Evaluate(string expression, EventItem item)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return true;
            string filled = expression;
            foreach (var key in item.m_vProperties.Keys.OrderByDescending(k => k.Length))
            {
                string name = GetKeyName(key);
                if (filled.Contains(name))
                    filled = filled.Replace(name, item[key]?.ToString() ?? "");
            }
            return new Calculator().calc(filled, out double result, null) && result != 0 && !double.IsNaN(result);
        }

        /// <summary>True when the event's row satisfies the expression (see <see cref="Evaluate"/>).</summary>
        public static bool IncludeEvent(Event ev, string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return true;
            return Evaluate(expression, new EventItem(ref ev, true, true, true, true, new TableSetup()));
        }

        public EventTableFormularWindow(IList<EventItem> items, string expression)
        {
            Text = "Tab Expression";
            Size = new Size(420, 380);
            StartPosition = FormStartPosition.CenterParent;
            m_vItems = items.ToList();
            m_Expression.Text = expression ?? "";
            m_Expression.TextChanged += (s, e) => ShowMatches();

            var keys = items.SelectMany(o => o.m_vProperties.Keys).Distinct();
            m_Tags.Items.AddRange(keys.Select(k => (object)GetKeyName(k)).ToArray());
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
            Controls.Add(m_Matches);
            Controls.Add(m_Expression);
            Controls.Add(new Label { Text = "Expression", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(m_Title);
            Controls.Add(new Label { Text = "Title", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(buttons);
            ShowMatches();
        }

        private void ShowMatches()
        {
            m_Matches.Text = $"{m_vItems.Count(o => Evaluate(sExpression, o))} of {m_vItems.Count} events";
        }
    }
}
