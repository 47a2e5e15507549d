/*
 * Shows a check box with a colour swatch button docked to its right. The swatch's background
 * colour is the colour value, so the property and the button always agree, and clicking the swatch
 * opens a colour dialog that can change it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>A check box with a colour swatch after it; clicking the swatch lets the user pick the colour.</summary>
    public class CheckBoxWithColorSelect : UserControl
    {
        private readonly CheckBox check;
        private readonly Button swatch;

        public CheckBoxWithColorSelect()
        {
            // Adding the swatch after the check box makes it dock first, taking the right edge, so
            // the Fill check box gets the remaining width.
            swatch = new Button { Dock = DockStyle.Right, Width = 24, FlatStyle = FlatStyle.Flat, BackColor = Color.Black };
            swatch.Click += (s, e) => PickColor();
            check = new CheckBox { Dock = DockStyle.Fill };
            Controls.Add(check);
            Controls.Add(swatch);
        }

        public string TextString
        {
            get => check.Text;
            set => check.Text = value;
        }

        public bool IsChecked
        {
            get => check.Checked;
            set => check.Checked = value;
        }

        public Color Color
        {
            get => swatch.BackColor;
            set => swatch.BackColor = value;
        }

        private void PickColor()
        {
            // The dialog opens on the current colour. Cancel leaves the colour unchanged, and the
            // dialog is disposed either way.
            using (var d = new ColorDialog { Color = Color })
                if (d.ShowDialog(this) == DialogResult.OK)
                    Color = d.Color;
        }
    }
}
