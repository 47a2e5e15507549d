/*
 * Applies or refreshes one slider row when a pass reaches its label, converting between the
 * displayed text and the stored double through the scale.
 */
using PropertyView;

namespace PropertyView
{
    public class PropertySliderChanger : PropertyChanger
    {
        private PropertySlider propSlider = null;
        public PropertySliderChanger(PropertySlider p) : base()
        {
            propSlider = p;
        }
        public override PropertySlider Slider(string label, ref double d, double scale, string unit, double min, double max, bool enabled)
        {
            if (propSlider.label.Text == label)
            {
                switch (cmd)
                {
                    case CommandType.Apply:
                        double a = 0;
                        if (PropertyControl.parseNumeric(propSlider.valueControl.textBox1.Text, ref a))
                        {
                            // Unlike the integer case, the result is not rounded. For example,
                            // text that parses to 45 with scale 0.5 stores 90.
                            d = a / scale;
                            m_bSuccess = true;
                        }

                        // The field is formatted again from d, which keeps its old value when
                        // parsing fails.
                        propSlider.valueControl.textBox1.Text = PropertyControl.formatNumeric(d, scale, unit);
                        break;

                    case CommandType.Update:
                        // An update pass only toggles the Enabled state of the whole value
                        // control.
                        propSlider.valueControl.Enabled = enabled;
                        break;
                }
            }
            return new PropertySlider(null, 0, 1, "", 0, 0);
        }
    }    
}
