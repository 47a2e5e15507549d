/*
 * A small tool window defines a KP axis strip from two existing strips and a set rule. The
 * constructor builds all controls and their handlers, and nothing is sent until Create is clicked.
 * Create calls m_OnNewRangeCreated with the choices. The window then stays open so several strips
 * can be made in turn, until Close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Makes a custom KP axis strip from two strips and a set rule (intersection, union, ...): the strips are
    /// chosen among the names given, the new strip gets a name and a colour; Create hands them to
    /// m_OnNewRangeCreated (the form stays open for more).
    /// </summary>
    public class KpAxisCustomRangeForm : Form
    {
        /// <summary>
        /// Called with the first strip, the second strip, the rule, the new name, a pen of the
        /// chosen colour two units wide, and a list that this form always passes as null.
        /// </summary>
        public Action<string, string, KpAxisStripsPanel.setRules, string, Pen, List<string>> m_OnNewRangeCreated;

        public KpAxisCustomRangeForm(List<string> strips)
        {
            Text = "Custom KP axis strip";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            var range1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            var range2 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            var rule = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            var name = new TextBox { Text = "Custom", Dock = DockStyle.Fill };
            var colour = new Button { Text = "...", BackColor = Color.Orange, Dock = DockStyle.Fill };
            // Both lists hold the same names, so the same strip may be chosen for both.
            range1.Items.AddRange(strips.Cast<object>().ToArray());
            range2.Items.AddRange(strips.Cast<object>().ToArray());
            rule.Items.AddRange(Enum.GetNames(typeof(KpAxisStripsPanel.setRules)));
            // With no strips nothing is selected, and Create then does nothing.
            if (strips.Count > 0)
                range1.SelectedIndex = range2.SelectedIndex = 0;
            // This relies on setRules having at least one member.
            rule.SelectedIndex = 0;
            colour.Click += (s, e) =>
            {
                using (var d = new ColorDialog { Color = colour.BackColor })
                    if (d.ShowDialog(this) == DialogResult.OK)
                        colour.BackColor = d.Color;
            };
            var table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(6) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            string[] captions = { "First strip", "Second strip", "Rule", "Name", "Colour" };
            Control[] editors = { range1, range2, rule, name, colour };
            for (int i = 0; i < captions.Length; i++)
            {
                table.Controls.Add(new Label { Text = captions[i], AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
                table.Controls.Add(editors[i], 1, i);
            }
            var create = new Button { Text = "Create" };
            var close = new Button { Text = "Close" };
            create.Click += (s, e) =>
            {
                // A missing strip or a blank name makes the click do nothing, with no message.
                if (range1.SelectedItem == null || range2.SelectedItem == null || string.IsNullOrWhiteSpace(name.Text))
                    return;
                // The rule list holds the enum names, so parsing the selected name gives back the
                // member.
                var r = (KpAxisStripsPanel.setRules)Enum.Parse(typeof(KpAxisStripsPanel.setRules), (string)rule.SelectedItem);
                // A new Pen is created on every click, and the form keeps no reference to it.
                m_OnNewRangeCreated?.Invoke((string)range1.SelectedItem, (string)range2.SelectedItem, r, name.Text, new Pen(colour.BackColor, 2), null);
            };
            close.Click += (s, e) => Close();
            // With right-to-left flow, Close, added first, sits rightmost and Create sits to its
            // left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(close);
            buttons.Controls.Add(create);
            // The fill-docked table is added before the bottom panel, so it takes the space left
            // above the buttons.
            Controls.Add(table);
            Controls.Add(buttons);
            ClientSize = new Size(320, 190);
        }
    }
}
