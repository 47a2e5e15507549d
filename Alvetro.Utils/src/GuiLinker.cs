using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>
    /// A form whose fields are bound to its designer controls: SerializeControls names each field with its
    /// control, and the same method runs in both directions (GuiLinker.toControls).
    /// </summary>
    public interface GuiObject
    {
        void SerializeControls(GuiLinker g);
    }

    /// <summary>
    /// Copies a GuiObject's fields into its controls (toControls) or the controls' text back into the fields.
    /// Text that does not parse leaves the field as it was.
    /// </summary>
    public partial class GuiLinker
    {
        public bool toControls;

        private GuiLinker(bool toControls)
        {
            this.toControls = toControls;
        }

        public static void copyToControls(GuiObject o)
        {
            o.SerializeControls(new GuiLinker(true));
        }

        private static void readControls(GuiObject o)
        {
            o.SerializeControls(new GuiLinker(false));
        }

        /// <summary>
        /// Every edit in a text box or check box under root is copied into the object's fields at once.
        /// </summary>
        public static void initChangeHandling(Control root, GuiObject o)
        {
            foreach (Control c in root.Controls)
            {
                if (c is TextBox)
                    c.TextChanged += (s, e) => readControls(o);
                else if (c is CheckBox cb)
                    cb.CheckedChanged += (s, e) => readControls(o);
                initChangeHandling(c, o);
            }
        }

        public void String(ref string s, TextBox t)
        {
            if (toControls)
                t.Text = s ?? "";
            else
                s = t.Text;
        }

        /// <summary>A length shown and typed in the user's XY unit, kept in metres.</summary>
        public void DoubleWithXYUnit(ref double d_m, TextBox t, bool enabled)
        {
            t.Enabled = enabled;
            if (toControls)
                t.Text = EUtil.FormatWithXYUnit(d_m, false);
            else if (enabled)
            {
                double v = d_m;
                if (EUtil.ParseWithXYUnit(t.Text, ref v))
                    d_m = v;
            }
        }
    }

    /// <summary>Checks a text; returns the error to show, or null when the text is good.</summary>
    public abstract class Validator
    {
        public abstract string validate(string text);
    }

    public static class Validators
    {
        private class MinMax : Validator
        {
            private readonly double min, max;

            public MinMax(double min, double max)
            {
                this.min = min;
                this.max = max;
            }

            public override string validate(string text)
            {
                double d = 0;
                if (!EUtil.ParseWithXYUnit(text, ref d))
                    return "Not a number: " + text;
                if (d < min || d > max)
                    return "The value must be between " + min + " and " + max;
                return null;
            }
        }

        public static Validator MinMaxValidator(double min, double max)
        {
            return new MinMax(min, max);
        }
    }

    public class ExistingFolderValidator : Validator
    {
        public override string validate(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !Directory.Exists(text))
                return "Folder does not exist: " + text;
            return null;
        }
    }

    /// <summary>
    /// Validates controls as the user types: a control whose text its validator refuses gets a red error
    /// bullet beside it; getErrors lists the refusals (null when there are none).
    /// </summary>
    public class FieldValidator
    {
        private readonly List<KeyValuePair<Control, Validator>> fields = new List<KeyValuePair<Control, Validator>>();
        private readonly ErrorProvider bullets = new ErrorProvider();

        public void addErrorBullet(Control c, Validator v)
        {
            fields.Add(new KeyValuePair<Control, Validator>(c, v));
            c.TextChanged += (s, e) => check(c, v);
            check(c, v);
        }

        private string check(Control c, Validator v)
        {
            string err = v.validate(c.Text);
            bullets.SetError(c, err ?? "");
            return err;
        }

        public string getErrors()
        {
            string res = null;
            foreach (var f in fields)
            {
                string err = check(f.Key, f.Value);
                if (err != null)
                    res = res == null ? err : res + "\n" + err;
            }
            return res;
        }
    }
}
