using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    // The other control kinds a GuiObject binds (check boxes, colours, combos, numbers with a unit, radio groups,
    // nested option controls), switching whole sections on and off, and reading back with a check of the input.
    public partial class GuiLinker
    {
        private bool followingEnabled = true;
        private Control firstInvalid;

        /// <summary>The controls bound after this call are enabled only when on is true (until the next call).</summary>
        public void EnableFollowing(bool on) { followingEnabled = on; }

        private bool enable(Control c, bool enabled)
        {
            c.Enabled = enabled && followingEnabled;
            return c.Enabled;
        }

        private void invalid(Control c) { if (firstInvalid == null) firstInvalid = c; }

        /// <summary>Reads the controls into the object's fields; the first control whose text did not convert, or null.</summary>
        public static Control copyToVariables(GuiObject o)
        {
            var g = new GuiLinker(false);
            o.SerializeControls(g);
            return g.firstInvalid;
        }

        /// <summary>Calls changed on every edit of a text box, check box, radio button or combo box under root.</summary>
        public static void initChangeHandling(Control root, EventHandler changed)
        {
            foreach (Control c in root.Controls)
            {
                if (c is TextBox) c.TextChanged += changed;
                else if (c is CheckBox cb) cb.CheckedChanged += changed;
                else if (c is RadioButton rb) rb.CheckedChanged += changed;
                else if (c is ComboBox co) co.SelectedIndexChanged += changed;
                initChangeHandling(c, changed);
            }
        }

        public void Check(ref bool b, CheckBox c, bool enabled = true)
        {
            enable(c, enabled);
            if (toControls) c.Checked = b;
            else b = c.Checked;
        }

        /// <summary>A colour (ARGB) typed in the text box as FormatColor writes it, and shown on the button.</summary>
        public void Color(ref int argb, TextBox t, Button b, bool enabled)
        {
            enable(t, enabled);
            enable(b, enabled);
            if (toControls) { t.Text = EUtil.FormatColor(argb); b.BackColor = System.Drawing.Color.FromArgb(argb); }
            else if (t.Enabled)
            {
                int c = argb;
                if (EUtil.ParseColor(t.Text, ref c)) { argb = c; b.BackColor = System.Drawing.Color.FromArgb(c); }
                else invalid(t);
            }
        }

        /// <summary>One of names picked in the combo box.</summary>
        public void Combo(ref string s, List<string> names, ComboBox cb, bool enabled)
        {
            enable(cb, enabled);
            if (toControls)
            {
                if (!cb.Items.Cast<object>().Select(o => o.ToString()).SequenceEqual(names))
                {
                    cb.Items.Clear();
                    cb.Items.AddRange(names.Cast<object>().ToArray());
                }
                cb.SelectedIndex = names.IndexOf(s);
            }
            else if (cb.SelectedItem != null) s = cb.SelectedItem.ToString();
        }

        /// <summary>A number shown as value * scale with its unit; typed text is converted back (other units accepted).</summary>
        public void Double(ref double d, string unit, double scale, TextBox t, bool enabled)
        {
            enable(t, enabled);
            if (toControls) t.Text = EUtil.Format(d, unit, scale);
            else if (t.Enabled)
            {
                double v = d;
                if (EUtil.Parse(t.Text, ref v, scale, unit)) d = v;
                else invalid(t);
            }
        }

        /// <summary>The radio button of the group whose text is s.</summary>
        public void Radio(ref string s, GroupBox group, bool enabled)
        {
            enable(group, enabled);
            var radios = group.Controls.OfType<RadioButton>().ToList();
            if (toControls)
            {
                foreach (var r in radios) r.Checked = r.Text == s;
            }
            else
            {
                var r = radios.FirstOrDefault(k => k.Checked);
                if (r != null) s = r.Text;
            }
        }

        /// <summary>A nested options control: enabled with the section, and bound in turn when it is a GuiObject.</summary>
        public void Object(Control c)
        {
            enable(c, true);
            if (c is GuiObject o) o.SerializeControls(this);
        }
    }
}
