using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// The debug menu's colour test: the colours the program gives series (EUtil.getRandomColorList, black
    /// avoided) as swatches with their RGB values, to judge how far apart they are.
    /// </summary>
    public class ColorTest : Form
    {
        public ColorTest()
        {
            Text = "Color Test";
            Width = 420;
            Height = 640;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            foreach (Color c in EUtil.getRandomColorList(32, new List<Color> { Color.Black }))
                panel.Controls.Add(new Label { BackColor = c, ForeColor = c.GetBrightness() < 0.5 ? Color.White : Color.Black, Width = 180, Height = 28, Text = c.R + ", " + c.G + ", " + c.B, TextAlign = ContentAlignment.MiddleCenter });
            Controls.Add(panel);
        }
    }
}
