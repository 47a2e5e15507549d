/*
 * Builds a text property row that shows the given string in a text box. Focus events go to the
 * base Property handlers, and a PropertyStringChanger is bound to the row.
 */
using System;
using System.Windows.Forms;

namespace PropertyView
{
    public class PropertyString : Property
    {
        public ValueControlText valueControl = null;

        public PropertyString(string label, string value) : base(label)
        {
            valueControl = new ValueControlText();
            valueControl.textBox1.Text = value;
            valueControl.textBox1.GotFocus += new EventHandler(this.OnGotFocus);
            valueControl.textBox1.LostFocus += new EventHandler(this.OnLostFocus);
            changer = new PropertyStringChanger(this);
        }

        public override Control getValueControl()
        {
            return valueControl;
        }
    }
}
