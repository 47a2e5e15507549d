using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// The small options window of an area tool: whether the area is clicked as a polygon or as a
    /// line (a corridor around it), and whether the tool works outside the area instead of inside
    /// (invert). Changes go to the tool at once (AreaTool.setVars). The window closes itself once
    /// its tool is no longer the active input listener.
    /// </summary>
    public class AreaToolForm : Form
    {
        private readonly AreaTool tool;
        private readonly RadioButton polygon = new RadioButton { Text = "Polygon", AutoSize = true };
        private readonly RadioButton line = new RadioButton { Text = "Line", AutoSize = true };
        private readonly CheckBox invert = new CheckBox { Text = "Invert (outside the area)", AutoSize = true };
        private readonly Timer timer = new Timer { Interval = 250 };

        public AreaToolForm(AreaTool tool)
        {
            this.tool = tool;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            polygon.Checked = tool.areaMode == AreaTool.AreaMode.polygon;
            line.Checked = tool.areaMode == AreaTool.AreaMode.line;
            invert.Checked = tool.invert;
            polygon.CheckedChanged += (s, e) => Apply();
            line.CheckedChanged += (s, e) => Apply();
            invert.CheckedChanged += (s, e) => Apply();

            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(6) };
            panel.Controls.Add(polygon);
            panel.Controls.Add(line);
            panel.Controls.Add(invert);
            Controls.Add(panel);

            timer.Tick += (s, e) =>
            {
                if (!GlobalSingleton.DataModel.IsInputListener(tool))
                    Close();
            };
            timer.Start();
        }

        private void Apply()
        {
            tool.setVars(line.Checked ? AreaTool.AreaMode.line : AreaTool.AreaMode.polygon, invert.Checked);
            GlobalSingleton.updateAllViews();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            timer.Dispose();
            base.OnFormClosed(e);
        }
    }
}
