/*
 * Builds an integer property row whose text box shows the starting value formatted with the scale
 * and unit. Focus events on the text box go to the base Property handlers, and a
 * PropertyIntChanger bound to this row handles the later apply and update passes.
 */
using System;
using System.Windows.Forms;

namespace PropertyView
{
    public class PropertyInt : Property
    {
        public ValueControlText valueControl = null;
        private double m_value = 0;
        private string m_unit = "";
        private double m_scale = 0;

        public PropertyInt(string label, int initialValue, double scale, string unit) : base(label)
        {
            valueControl = new ValueControlText();
            valueControl.textBox1.Text = PropertyControl.formatNumeric(initialValue, scale, unit);
            valueControl.textBox1.GotFocus += new EventHandler(this.OnGotFocus);
            valueControl.textBox1.LostFocus += new EventHandler(this.OnLostFocus);
            m_value = initialValue;
            m_scale = scale;
            m_unit = unit;

            // The changer keeps a reference back to this row so it can read and restyle the text
            // box.
            changer = new PropertyIntChanger(this);
        }

        public override Control getValueControl()
        {
            return valueControl;
        }
    }    
}
