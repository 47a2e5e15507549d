using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace NaviModel.WPF.Forms
{
    /// <summary>
    /// Dialog hosting UserSelectionControl: the user moves strings from the available list (left)
    /// to the selected one (right); the control sets DialogResult on commit/cancel.
    /// </summary>
    public class UserSelectionForm : Form
    {
        private readonly UserSelectionControl control;

        public UserSelectionForm(IEnumerable<string> available, List<string> selected, string leftCaption, string rightCaption, string title)
        {
            Text = title;
            Width = 600;
            Height = 450;
            StartPosition = FormStartPosition.CenterParent;
            control = new UserSelectionControl();
            var host = new ElementHost { Dock = DockStyle.Fill, Child = control };
            Controls.Add(host);
            // Items already selected are not offered again on the left.
            var left = new List<string>();
            foreach (var s in available)
                if (selected == null || !selected.Contains(s))
                    left.Add(s);
            control.Init(this, left, selected ?? new List<string>(), leftCaption, rightCaption);
        }

        public List<string> Result()
        {
            return control.Result;
        }
    }
}
