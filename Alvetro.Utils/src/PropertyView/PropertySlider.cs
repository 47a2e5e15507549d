/*
 * Builds a slider property row whose text box shows the starting value formatted with the scale
 * and unit. Focus events go to the base Property handlers, and a PropertySliderChanger bound to
 * this row handles later passes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PropertyView
{
    public class PropertySlider : Property
    {
        public ValueControlTextSlider valueControl = null;

        public PropertySlider(string label, double initialValue, double scale, string unit, double min, double max) : base(label)
        {
            valueControl = new ValueControlTextSlider();
            valueControl.textBox1.Text = PropertyControl.formatNumeric(initialValue, scale, unit);
            valueControl.textBox1.GotFocus += new EventHandler(this.OnGotFocus);
            valueControl.textBox1.LostFocus += new EventHandler(this.OnLostFocus);
            changer = new PropertySliderChanger(this);
        }
        
        /// <summary>
        /// Opens a PropertySliderForm as a modal dialog with its location set to point (0, 0).
        /// </summary>
        private void button1_Click(System.Object sender, System.EventArgs e)
        {
            PropertySliderForm f = new PropertySliderForm();
            f.Location = new Point(0, 0);
            f.ShowDialog();
        }
        
        public override Control getValueControl()
        {
            return valueControl;
        }
    }    
}
