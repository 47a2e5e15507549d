using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.DrawingStructure
{
    /// <summary>
    /// Small tool window (not modal) with one radio button per option, used to pick the unit a
    /// drawing's coordinates are read in. selectedUnit follows the user's choice at once; the owner
    /// polls it on its timer. The caption names the drawing, so the owner can find the window again
    /// by its Text.
    /// </summary>
    public class FloatingRadioForm : Form
    {
        public string selectedUnit;

        public FloatingRadioForm(List<string> options, string selected, string caption)
        {
            selectedUnit = selected;
            Text = "Unit scale - " + caption;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            foreach (string option in options)
            {
                var radio = new RadioButton { Text = option, AutoSize = true, Checked = option == selected };
                radio.CheckedChanged += (s, e) =>
                {
                    if (radio.Checked) selectedUnit = radio.Text;
                };
                panel.Controls.Add(radio);
            }
            Controls.Add(panel);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            MinimumSize = new Size(200, 0);
        }

        /// <summary>Shows the window above owner without blocking it.</summary>
        public void Start(IWin32Window owner)
        {
            Show(owner);
        }
    }
}
