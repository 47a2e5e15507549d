/*
 * Covers more AutoControl.Handler row kinds and more dynamicGridContent list rows. The Tool host
 * records the handler's action on each ExposeGui call, so a test can see when the form reads from
 * the host and when it writes to it. Editing a value row is expected to run store, then
 * configtoview, then the change handler, which refreshes a derived label. The Int row refuses text
 * that isn't an integer, and the host's own error text reaches FirstError. The last test checks
 * list rows and the two meanings of add.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class HandlerRowsTests
    {
        private enum Mode { Add, Remove }

        /// <summary>Settings in the form 019's tools have: a mode, a count, a line chosen by index and a derived value.</summary>
        private class Tool : AutoForm.Host
        {
            public Mode mode;
            public int count = 3;
            public int line;
            public double kp = 1.0, dcc;
            public int recalculated;
            /// <summary>
            /// Each ExposeGui call appends v.action, so the list shows the order of store and
            /// configtoview passes.
            /// </summary>
            public System.Collections.Generic.List<AutoControl.exposeaction> actions = new System.Collections.Generic.List<AutoControl.exposeaction>();

            public void ExposeGui(AutoControl.Handler v)
            {
                actions.Add(v.action);
                v.Label("Pick a line and the number of passes");
                // One radio button is created per Mode name, in declaration order: "Add",
                // "Remove".
                v.RadioEnum("Mode", ref mode, true);
                // The error is worked out from the current count each time ExposeGui runs, so it
                // appears once the count reaches 0.
                v.Int("Passes", ref count, "", 1, count > 0 ? null : "Must be > 0");
                // The combo binds the selected index, not the text.
                v.Combo("Line", ref line, new[] { "Line 1", "Line 2" });
                v.Double("KP", ref kp);
                // The handler doubles KP into dcc and counts its runs. For example, KP 2.5 gives a
                // DCC of 5.
                v.setChangeHandler(() => { dcc = kp * 2; recalculated++; });
                v.Label("DCC", dcc.ToString());
            }
        }

        [Fact]
        public void NewRowKindsReachTheHostAndRunItsChangeHandler()
        {
            var t = new Tool();
            using (var f = new AutoForm(t, "Tool"))
            {
                f.Show();
                Assert.Equal(new[] { "Pick a line and the number of passes", "Mode", "Passes", "Line", "KP", "DCC" }, AutoFormTests.Rows(f).Select(r => r.label));
                // Building the form runs a single configtoview pass.
                Assert.Equal(new[] { AutoControl.exposeaction.configtoview }, t.actions.ToArray());

                var radios = AutoFormTests.Rows(f)[1].editor.Controls.Cast<RadioButton>().ToList();
                Assert.Equal(new[] { "Add", "Remove" }, radios.Select(r => r.Text));
                radios[1].Checked = true;
                Assert.Equal(Mode.Remove, t.mode);
                // The test expects a radio change to update mode without running the change
                // handler.
                Assert.Equal(0, t.recalculated);

                ((ComboBox)AutoFormTests.Rows(f)[3].editor).SelectedIndex = 1;
                Assert.Equal(1, t.line);

                t.actions.Clear();
                AutoFormTests.Rows(f)[4].editor.Text = "2.5";
                // An edit to KP runs a store pass and then a configtoview pass. The handler runs
                // once and the DCC label shows "5".
                Assert.Equal(new[] { AutoControl.exposeaction.store, AutoControl.exposeaction.configtoview }, t.actions.ToArray());
                Assert.Equal(1, t.recalculated);
                Assert.Equal(5.0, t.dcc);
                Assert.Equal("5", AutoFormTests.Rows(f)[5].editor.Text);
            }
        }

        [Fact]
        public void IntRowsRefuseTextAndTheHostsOwnError()
        {
            var t = new Tool();
            using (var f = new AutoForm(t, "Tool"))
            {
                f.Show();
                var passes = AutoFormTests.Rows(f)[2].editor;
                // "2.5" isn't an integer, so the Int row leaves count at 3.
                passes.Text = "2.5";
                Assert.Equal(3, t.count);
                passes.Text = "0";
                Assert.Equal(0, t.count);
                // 0 parses, so it is stored. The host then reports its error, which FirstError
                // shows.
                Assert.Equal("Must be > 0", ((AutoControl)f.Controls.OfType<AutoControl>().Single()).FirstError);
            }
        }

        private class Sources : AutoForm.Host
        {
            /// <summary>
            /// Each item takes a text, a starting checked state and a data value (1 and 2).
            /// </summary>
            public System.Collections.Generic.List<CheckItem> items = new System.Collections.Generic.List<CheckItem>
            {
                new CheckItem("Multibeam", true, 1), new CheckItem("Lidar", false, 2)
            };

            public void ExposeGui(AutoControl.Handler v) => v.CheckList("Select sources", ref items, 30);
        }

        [Fact]
        public void ACheckListTicksItsItems()
        {
            var h = new Sources();
            using (var f = new AutoForm(h, "Create Online"))
            {
                f.Show();
                // The title row comes first, then one check box row per item.
                Assert.Equal(new[] { "Select sources", "Multibeam", "Lidar" }, AutoFormTests.Rows(f).Select(r => r.label));
                ((CheckBox)AutoFormTests.Rows(f)[2].editor).Checked = true;
                ((CheckBox)AutoFormTests.Rows(f)[1].editor).Checked = false;
                // Ticking Lidar and unticking Multibeam leaves only Lidar's data value, 2.
                Assert.Equal(new object[] { 2 }, h.items.Where(i => i.Checked).Select(i => i.Data));
            }
        }

        private class Wrap : dynamicGridContent.IPropertyHost
        {
            public string wo_property = "Nothing";
            public int style = 1;
            public bool sendPosition;

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.currentClientObject = this;
                // With strings as choices, the chosen text is written to the string field.
                dgc.addList("Wrap to line", "wo_property", new[] { "Nothing", "Select..." }, "");
                // Bound to an int, the list uses the index, so style 1 is shown as "Dashed" and
                // "Dotted" stores 2.
                dgc.addList("Style", "style", new[] { "Solid", "Dashed", "Dotted" });
                dgc.add("Send Camera Position", "sendPosition");
                dgc.add("IP", "127.0.0.1");
            }
        }

        [Fact]
        public void ListRowsOfferTheirTextsAndRefuseOthers()
        {
            var w = new Wrap();
            var dgc = new dynamicGridContent(w);
            var props = TypeDescriptor.GetProperties(dgc);
            PropertyDescriptor style = props.Cast<PropertyDescriptor>().First(p => p.DisplayName == "Style");
            Assert.Equal("Dashed", style.Converter.ConvertToString(style.GetValue(dgc)));
            style.SetValue(dgc, style.Converter.ConvertFromString("Dotted"));
            Assert.Equal(2, w.style);
            // A text that isn't one of the choices throws instead of being stored.
            Assert.Throws<System.ArgumentException>(() => style.Converter.ConvertFromString("Wavy"));
            PropertyDescriptor wrap = props.Cast<PropertyDescriptor>().First(p => p.DisplayName == "Wrap to line");
            // The choices are offered as standard values in their given order.
            Assert.Equal(new object[] { "Nothing", "Select..." }, wrap.Converter.GetStandardValues().Cast<object>());

            // add binds a member when the text names one, else shows the text.
            PropertyDescriptor send = props.Cast<PropertyDescriptor>().First(p => p.DisplayName == "Send Camera Position");
            send.SetValue(dgc, true);
            Assert.True(w.sendPosition);
            PropertyDescriptor ip = props.Cast<PropertyDescriptor>().First(p => p.DisplayName == "IP");
            Assert.True(ip.IsReadOnly);
            Assert.Equal("127.0.0.1", ip.GetValue(dgc));
        }
    }
}
