/*
 * Exercises AutoForm rows built from chained parts: toggles, numeric fields, buttons and status
 * labels. Each host's ExposeGui describes its rows on every pass. Edits in the controls write
 * through the ref fields into the host, and the controls pick up values the host changes. Rows are
 * read through AutoFormTests.Rows, and the nested controls through the recursive All helper.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class PartsRowTests
    {
        /// <summary>A filter limit as 019's object filters show it: on/off, a value, a step button, a status line.</summary>
        private class Limit : AutoForm.Host
        {
            public bool enabled;
            public double min = 0.5;
            public string pressed;

            public void ExposeGui(AutoControl.Handler v)
            {
                // The toggle's value also enables the numeric field after it, and the button
                // handler is handed the button's text.
                v.JekRow("Diameter|D").toggle(ref enabled).DoubleXY(ref min, enabled).button("+", s => { min += 1; pressed = s; });
                v.LabelColor("state", "Calibrated", 1.5, Color.Transparent, Color.Green);
                // The label callback runs on each pass, so its text and status follow min: above 2
                // it reads "Too big" with a bad status.
                v.KRow("status").label((s, i) =>
                {
                    s.text = min > 2 ? "Too big" : "OK";
                    s.status = min > 2 ? AutoControl.LabelSettings.eStatus.Bad : AutoControl.LabelSettings.eStatus.Good;
                });
            }
        }

        /// <summary>
        /// Returns every descendant in pre-order, each parent before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        private class Slope : AutoForm.Host
        {
            public double slope = 2;

            public void ExposeGui(AutoControl.Handler v)
            {
                // The buttons change slope directly, and the field shows the new value after the
                // click.
                v.Double("Slope", ref slope, "deg").button("-", s => slope -= 1).button("+", s => slope += 1);
            }
        }

        /// <summary>A light panel as 019's ROV views build it: one row per light, rebuilt when the count changes.</summary>
        private class Lights : AutoForm.Host
        {
            public bool[] on = new bool[1];
            /// <summary>
            /// Starting at -1 forces the first pass to rebuild before any row is drawn.
            /// </summary>
            private int shown = -1;

            public void ExposeGui(AutoControl.Handler v)
            {
                // When the array length changes, the pass asks for a rebuild and returns at once;
                // the rebuilt pass finds the counts equal and draws one check box per light.
                if (shown != on.Length)
                {
                    shown = on.Length;
                    // Events are turned back on so the rebuilt rows can still write into the host.
                    v.f.ignoreEvents = false;
                    v.f.renewGui();
                    return;
                }
                for (int i = 0; i < on.Length; i++)
                    v.Check("Light " + i, ref on[i]);
            }
        }

        [Fact]
        public void RenewRebuildsAfterThePassAndIgnoredEventsStayAway()
        {
            var h = new Lights();
            using (var f = new AutoForm(h, "Lights"))
            {
                f.Show();
                Assert.Equal(new[] { "Light 0" }, AutoFormTests.Rows(f).Select(r => r.label));

                h.on = new bool[2];
                ((CheckBox)AutoFormTests.Rows(f)[0].editor).Checked = true;
                // Checking a box runs a new pass, which sees the array now holds two lights and
                // rebuilds with two rows.
                Assert.Equal(new[] { "Light 0", "Light 1" }, AutoFormTests.Rows(f).Select(r => r.label));

                var control = All(f).OfType<AutoControl>().Single();
                control.ignoreEvents = true;
                ((CheckBox)AutoFormTests.Rows(f)[1].editor).Checked = true;
                // While ignoreEvents is set, checking the box leaves the host value untouched.
                Assert.False(h.on[1]);
            }
        }

        [Fact]
        public void PartsAfterARowsEditorShareItsCell()
        {
            var h = new Slope();
            using (var f = new AutoForm(h, "Slope"))
            {
                f.Show();
                var cell = AutoFormTests.Rows(f)[0].editor;
                Control[] controls = All(cell).ToArray();
                TextBox tb = controls.OfType<TextBox>().Single();
                Button plus = controls.OfType<Button>().Single(b => b.Text == "+");
                plus.PerformClick();
                // The click adds 1 to 2, and the text box in the same cell follows with "3".
                Assert.Equal(3, h.slope);
                Assert.Equal("3", tb.Text);
                tb.Text = "5";
                // Typing into the field writes the parsed number back into the host.
                Assert.Equal(5, h.slope);
            }
        }

        [Fact]
        public void PartsEditTheHostAndFollowItsValues()
        {
            var h = new Limit();
            using (var f = new AutoForm(h, "Filter"))
            {
                f.Show();
                var rows = AutoFormTests.Rows(f);
                Assert.Equal("Diameter", rows[0].label);
                // The three rows are the Diameter row, the coloured state label and the status
                // row.
                Assert.Equal(3, rows.Count);
                Control[] parts = rows[0].editor.Controls.Cast<Control>().ToArray();
                // The parts in order are the toggle with no text, the value, the "m" unit shown by
                // DoubleXY, and the button.
                Assert.Equal(new[] { "", "0.5", "m", "+" }, parts.Select(c => c.Text));
                // The field starts disabled because enabled starts false.
                Assert.False(parts[1].Enabled);

                ((CheckBox)parts[0]).Checked = true;
                Assert.True(h.enabled);
                Assert.True(parts[1].Enabled);

                parts[1].Text = "1.5";
                Assert.Equal(1.5, h.min);
                parts[1].Text = "x";
                // Text that does not parse leaves the last good value in place and turns the
                // field's back colour to MistyRose.
                Assert.Equal(1.5, h.min);
                Assert.Equal(Color.MistyRose, parts[1].BackColor);
                // Good text is put back, so the click below starts from 1.5.
                parts[1].Text = "1.5";

                ((Button)parts[3]).PerformClick();
                Assert.Equal("+", h.pressed);
                // The click takes min from 1.5 to 2.5; this is above 2, so the status label reads
                // "Too big" in red.
                Assert.Equal("2.5", parts[1].Text);
                Label status = All(f).OfType<Label>().Single(l => l.Text == "Too big");
                Assert.Equal(Color.Red, status.ForeColor);
                Label state = All(f).OfType<Label>().Single(l => l.Text == "Calibrated");
                Assert.Equal(Color.Green, state.ForeColor);
                // The 1.5 passed to LabelColor scales the form's font size.
                Assert.Equal(f.Font.Size * 1.5, state.Font.Size, 3);
            }
        }
    }
}
