/*
 * Handles apply and update passes for one string row, acting only when the label in the pass
 * equals the row's label. An apply pass copies the text out only while the row is enabled. When
 * the row is disabled, an update pass makes the text box read-only and greys its text rather than
 * disabling the control.
 */
using System;
using System.Linq;
using PropertyView;

namespace PropertyView
{
    public class PropertyStringChanger : PropertyChanger
    {
        private PropertyString propString = null;
        public PropertyStringChanger(PropertyString p) : base()
        {
            propString = p;
        }
        public override PropertyString String(string label, ref string s, bool enabled)
        {
            if (propString.label.Text == label)
            {
                switch (cmd)
                {
                    case CommandType.Apply:
                        // A disabled row never writes back, so s keeps its value and m_bSuccess is
                        // not set here.
                        if (enabled)
                        {
                            s = propString.valueControl.textBox1.Text;
                            m_bSuccess = true;
                        }

                        // Every apply pass, enabled or not, clears any selection by putting the
                        // caret at the start.
                        propString.valueControl.textBox1.Select(0, 0);
                        break;

                    case CommandType.Update:
                        propString.valueControl.textBox1.ReadOnly = !enabled;
                        if (enabled)
                        {
                            propString.valueControl.textBox1.BackColor = System.Drawing.Color.White;
                            propString.valueControl.textBox1.ForeColor = System.Drawing.Color.Black;
                        }
                        else
                        {
                            propString.valueControl.textBox1.BackColor = System.Drawing.Color.White;
                            propString.valueControl.textBox1.ForeColor =
                            System.Drawing.Color.FromArgb(182, 178, 170);
                        }

                        // The outer control takes the text box's background colour so the two
                        // match; both branches above set it to white.
                        propString.valueControl.BackColor = propString.valueControl.textBox1.BackColor;
                        break;
                }
            }
            return new PropertyString(null, null);
        }
    }
}
