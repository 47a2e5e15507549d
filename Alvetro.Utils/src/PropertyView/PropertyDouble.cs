/*
 * Numeric text property. Its text is built by PropertyControl.formatNumeric from a value, a scale
 * and a unit. On Apply the changer parses the box, divides the number by scale to get the stored
 * value, and then reformats the box from that value.
 */
using System.Windows.Forms;

namespace PropertyView {

    public class PropertyDoubleChanger : PropertyChanger {
        private PropertyDouble propDouble;
        public PropertyDoubleChanger(PropertyDouble p) {
            propDouble = p;
        }
        public override PropertyDouble Double(string label, 
                                              ref double d, 
                                              double scale, 
                                              string unit,
                                              bool enabled) {
            if (propDouble.label.Text == label) {
                if (cmd == CommandType.Apply) {
                    double tmp = 0;
                    // With scale 1000, text that parses to 2.5 stores d = 0.0025. Scale should be
                    // non-zero, since dividing a double by 0 gives infinity or NaN. A failed parse
                    // leaves d and m_bSuccess unchanged, and the following line then overwrites
                    // the box with the formatting of the unchanged d.
                    if (PropertyControl.parseNumeric(propDouble.valueControl.textBox1.Text, ref tmp)) {
                        d = tmp / scale;    // value will be sent externally
                        m_bSuccess = true;
                    }
                    propDouble.valueControl.textBox1.Text = PropertyControl.formatNumeric(d, scale, unit);
                }
                else if (cmd == CommandType.Update) {
                    propDouble.valueControl.Enabled = enabled;
                }
            }
            return new PropertyDouble(null, 0, 0, null);
        }
    }

    public class PropertyDouble: Property {
        private double m_value;
        private double m_scale;
        private string m_unit="";
        public ValueControlText valueControl;
        public PropertyDouble(string label, double initialValue, double scale, string unit) : base(label) {
            valueControl = new ValueControlText();
            valueControl.textBox1.Text = PropertyControl.formatNumeric(initialValue, scale, unit);
            valueControl.textBox1.GotFocus += new System.EventHandler(OnGotFocus);
            valueControl.textBox1.LostFocus += new System.EventHandler(OnLostFocus);
            m_value = initialValue;
            m_scale = scale;
            m_unit = unit;
            changer = new PropertyDoubleChanger(this);
        }
        public override Control getValueControl() {
            return valueControl;
        }
    }
}
