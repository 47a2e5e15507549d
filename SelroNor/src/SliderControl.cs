using System;
using System.Globalization;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// A slider with its value and unit beside it; a click on the value asks for a typed one. The
    /// owner's onChange runs with every new value (019's cleaning methods and arc radius window).
    /// </summary>
    public class SliderControl : UserControl
    {
        private const int Steps = 1000;
        private readonly TrackBar bar = new TrackBar { Minimum = 0, Maximum = Steps, TickStyle = TickStyle.None, Dock = DockStyle.Fill };
        private readonly LinkLabel valueLabel = new LinkLabel { AutoSize = true, Dock = DockStyle.Right, Padding = new Padding(0, 6, 0, 0) };
        private double min, max = 1, value;
        private int decimals = 2;
        private string unit = "", question = "Enter a value";
        private Action<double> onChange;
        private bool setting;

        public SliderControl()
        {
            Height = 45;
            Controls.Add(bar);
            Controls.Add(valueLabel);
            bar.ValueChanged += (s, e) => { if (!setting) Set(min + (max - min) * bar.Value / Steps, true); };
            valueLabel.LinkClicked += (s, e) => AskValue();
            ShowValue();
        }

        /// <summary>The range, the value shown first, its decimals and what runs on a change.</summary>
        public void init(double min, double max, double value, int decimals, Action<double> onChange)
        {
            this.min = min;
            this.max = max;
            this.decimals = decimals;
            this.onChange = onChange;
            Set(value, false);
        }

        /// <summary>Text after the value (a unit and what the value is).</summary>
        public void setUnitName(string unit)
        {
            this.unit = unit ?? "";
            ShowValue();
        }

        /// <summary>The question asked when the user clicks the value to type one.</summary>
        public void setValueQuestion(string question) => this.question = question;

        /// <summary>The value; setting it moves the slider without running onChange.</summary>
        public double Value
        {
            get => value;
            set => Set(value, false);
        }

        private void Set(double v, bool byUser)
        {
            value = Math.Round(v, decimals);
            setting = true;
            try
            {
                int pos = max > min ? (int)Math.Round((value - min) / (max - min) * Steps) : 0;
                bar.Value = Math.Max(0, Math.Min(Steps, pos));
            }
            finally
            {
                setting = false;
            }
            ShowValue();
            if (byUser)
                onChange?.Invoke(value);
        }

        private void ShowValue() => valueLabel.Text = value.ToString("F" + decimals, CultureInfo.InvariantCulture) + unit;

        /// <summary>Typed values may lie outside the slider's range; the slider then stops at its end.</summary>
        private void AskValue()
        {
            using (var f = new Form { Text = question, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new System.Drawing.Size(260, 60), MinimizeBox = false, MaximizeBox = false })
            {
                var tb = new TextBox { Text = value.ToString(CultureInfo.InvariantCulture), Dock = DockStyle.Top };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                f.Controls.Add(tb);
                f.Controls.Add(ok);
                f.AcceptButton = ok;
                double d;
                if (f.ShowDialog(this) == DialogResult.OK && double.TryParse(tb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    Set(d, true);
            }
        }
    }
}
