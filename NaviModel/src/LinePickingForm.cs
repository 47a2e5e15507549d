using System;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// The small window a line picking tool shows while the user clicks a line in the 3D view:
    /// Finish runs the tool on the points picked so far (as a double click does), "Use line..."
    /// runs it on an existing single line chosen from the project, Cancel ends the tool. The window
    /// closes itself once its tool is no longer the active input listener.
    /// </summary>
    public class LinePickingForm : Form
    {
        private readonly LinePickingTool tool;
        private readonly Timer timer = new Timer { Interval = 250 };

        public LinePickingForm(LinePickingTool tool)
        {
            this.tool = tool;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(6) };
            panel.Controls.Add(new Label { Text = "Click the line's points, double click to finish.", AutoSize = true });
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true };
            buttons.Controls.Add(NewButton("Finish", () => tool.execute()));
            buttons.Controls.Add(NewButton("Use line...", UseExistingLine));
            buttons.Controls.Add(NewButton("Cancel", () => GlobalSingleton.DataModel.SetInputListenerToNothing()));
            panel.Controls.Add(buttons);
            Controls.Add(panel);

            timer.Tick += (s, e) =>
            {
                if (!GlobalSingleton.DataModel.IsInputListener(tool))
                    Close();
            };
            timer.Start();
        }

        private static Button NewButton(string text, Action onClick)
        {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => onClick();
            return b;
        }

        private void UseExistingLine()
        {
            var lines = GlobalSingleton.DataModel.GetPolyLineObjects<ENMSelectable>(pcp => pcp.isSingleLine).Where(l => l != tool).ToList();
            ENMSelectable line = GlobalSingleton.DataModel.getSelectableFromUser("Select line", this, lines);
            var points_m = line?.getPolylines().getPointLists().FirstOrDefault();
            if (points_m != null && points_m.Count > 1)
                tool.useLine(points_m);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            timer.Dispose();
            base.OnFormClosed(e);
        }
    }
}
