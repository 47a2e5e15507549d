/*
 * Applies or refreshes one integer row, but only when a property pass reaches a label equal to the
 * row's own label; any other label leaves the row and the referenced integer untouched.
 */
using System;
using PropertyView;

namespace PropertyView
{
    public class PropertyIntChanger : PropertyChanger
    {
        private PropertyInt propInt = null;
        public PropertyIntChanger(PropertyInt p) : base()
        {
            propInt = p;
        }
        public override PropertyInt Int(string label, ref int i, double scale, string unit, bool enabled)
        {
            if (propInt.label.Text == label)
            {
                switch (cmd)
                {
                    case CommandType.Apply:
                        double d = 0;
                        if (PropertyControl.parseNumeric(propInt.valueControl.textBox1.Text, ref d))
                        {
                            // The parsed text is divided by the scale and rounded to the nearest
                            // integer. For example, with scale 0.01, text that parses to 4.56
                            // gives 4.56 / 0.01, which rounds to 456.
                            i = (int)Math.Round(d / scale);
                            m_bSuccess = true;
                        }

                        // This runs even when parsing fails, so text that cannot be parsed is
                        // replaced by the unchanged value, formatted again.
                        propInt.valueControl.textBox1.Text = PropertyControl.formatNumeric(i, scale, unit);
                        break;

                    case CommandType.Update:
                        propInt.valueControl.Enabled = enabled;
                        break;
                }
            }
            return new PropertyInt(null, 0, 0, null);
        }
    }
}
