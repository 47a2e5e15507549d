/*
 * Choice property that shows the current option in a label. Its button pops up a context menu of
 * the choices at the mouse position, with the current one checked. Picking an item stores its
 * index, updates the label and calls apply. On Apply the changer then copies that index into the
 * host's int.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
 
namespace PropertyView {


    public class PropertyComboChanger : PropertyChanger
    {
        public PropertyCombo propCombo;

        public PropertyComboChanger(PropertyCombo p)
        {
            propCombo = p;
        }
        public override PropertyCombo Combo(string label, ref int n, bool bEnabled)
        {
            if (propCombo.label.Text == label)
            {
                if (cmd == CommandType.Apply)
                {
                    n = propCombo.selectedIndex;
                    m_bSuccess = true;
                }
                else if (cmd == CommandType.Update)
                {
                    propCombo.valueControl.Enabled = bEnabled;
                }
            }
            return new PropertyCombo(null, 0);
        }
    }
    public class PropertyCombo : Property {
        public ValueControlLabelButton valueControl;
        /// <summary>
        /// Choices in menu order; selectedIndex indexes into this list.
        /// </summary>
        private List<string> m_vChoices = new List<string>();
        public int selectedIndex;
 
        public PropertyCombo(string label, int initialValue): base(label) {
            valueControl = new ValueControlLabelButton();
            valueControl.button1.Click += new System.EventHandler(button1_Click);
            valueControl.button1.GotFocus += new System.EventHandler(OnGotFocus);
            valueControl.button1.LostFocus += new System.EventHandler(OnLostFocus);
            selectedIndex = initialValue;
            changer = new PropertyComboChanger(this);
        }
 
        private void button1_Click(object sender, EventArgs e) {
            ContextMenuStrip cms = new ContextMenuStrip();
            foreach (string s in m_vChoices) {
                cms.Items.Add(s);
            }
            // With no choices added, no menu appears. Otherwise selectedIndex must be a valid item
            // index for the check mark to be set.
            if (cms.Items.Count > 0) {
                cms.ShowCheckMargin = true;
                cms.ShowImageMargin = false;
                ((ToolStripMenuItem)cms.Items[selectedIndex]).Checked = true;
                Point cursorPos = Cursor.Position;
                cms.ItemClicked += new ToolStripItemClickedEventHandler(cms_ItemClicked);
                cms.Show(cursorPos);
            }
        }
        private void cms_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            ContextMenuStrip cms = (ContextMenuStrip) sender;
            // The menu was filled in list order, so the clicked item's menu position is also its
            // position in m_vChoices.
            selectedIndex = (int) cms.Items.IndexOf(e.ClickedItem);
            valueControl.label1.Text = m_vChoices[selectedIndex];
            apply();
        }
        public override Control getValueControl() {
            return valueControl;
        }
        /// <summary>
        /// The label is set when the new string's index equals selectedIndex, so with initialValue
        /// 2 the third call shows its text. Returns this so calls can be chained.
        /// </summary>
        public PropertyCombo addString(string s) {
            if (m_vChoices.Count == selectedIndex) {
                valueControl.label1.Text = s;
            }
            m_vChoices.Add(s);
            return this;
        }
    }
}
