/*
 * Checkbox property: every change of the check state runs apply, and so does loss of focus. Its
 * changer responds only to the Bool call whose label matches this property.
 */
using System.Windows.Forms;
 
namespace PropertyView {
 
    public class PropertyCheckChanger : PropertyChanger
    {
        public PropertyCheck propCheck;

        public PropertyCheckChanger(PropertyCheck p)
        {
            propCheck = p;
        }
        /// <summary>
        /// Matching is by label text alone. In Apply mode the checkbox state is always accepted.
        /// Update only sets Enabled from bEnabled and leaves the check mark as it is.
        /// </summary>
        public override PropertyCheck Bool(string label, ref bool b, bool bEnabled)
        {
            if (propCheck.label.Text == label)
            {
                if (cmd == CommandType.Apply)
                {
                    b = propCheck.valueControl.checkBox1.Checked;
                    m_bSuccess = true;
                }
                else if (cmd == CommandType.Update)
                {
                    propCheck.valueControl.Enabled = bEnabled;
                }
            }
            return new PropertyCheck(null, false);
        }
    }
    public class PropertyCheck: Property {
        public ValueControlCheck valueControl;
        public PropertyCheck(string label, bool initialValue) : base(label) {
            valueControl = new ValueControlCheck(initialValue);
            valueControl.checkBox1.CheckStateChanged += new System.EventHandler(cb_CheckStateChanged);
            valueControl.checkBox1.GotFocus += new System.EventHandler(OnGotFocus);
            valueControl.checkBox1.LostFocus += new System.EventHandler(OnLostFocus);
            changer = new PropertyCheckChanger(this);
        }

        private void cb_CheckStateChanged(object sender, System.EventArgs e)
        {
            apply();
        }

        public override Control getValueControl() {
            return valueControl;
        }
    }
}
