/*
 * A modal prompt with a label, a text box preset to a value, and a row of buttons that the host
 * defines. The host fills in the button captions through getButtons and learns which button was
 * pressed through onUserButtonClick. Because textBox1 is public, the host can change the text
 * while the window is open. GetString returns whatever the box holds.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Asks the user for one line of text (PathGetter: a model's folder and name), with extra
    /// buttons that the host names and handles, e.g. to pick from lists of candidate values.
    /// </summary>
    public class UserStringForm : Form
    {
        public interface Host
        {
            void getButtons(List<string> v);
            void onUserButtonClick(int i);
        }

        public TextBox textBox1;

        public UserStringForm(string caption, string text, string value, Host host)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            Width = 520;

            var label = new Label { Text = text, Left = 10, Top = 10, Width = 480, Height = 20 };
            textBox1 = new TextBox { Text = value, Left = 10, Top = 35, Width = 480 };
            Controls.Add(label);
            Controls.Add(textBox1);

            var names = new List<string>();
            // With a null host no extra buttons are made, so the click handler below never runs
            // with a null host.
            host?.getButtons(names);
            int left = 10;
            for (int i = 0; i < names.Count; i++)
            {
                // A for loop shares one i across all its passes. Copying it gives each button its
                // own index, where otherwise every button would report names.Count.
                int index = i;
                var b = new Button { Text = names[i], Left = left, Top = 65, Width = 90 };
                b.Click += (s, e) => host.onUserButtonClick(index);
                Controls.Add(b);
                // Buttons are spaced 95 px apart starting at 10, so the fifth ends at 480. A sixth
                // would start at 485 and run past the 500 px client width.
                left += 95;
            }

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 320, Top = 100, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 410, Top = 100, Width = 80 };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(500, 135);
        }

        public string GetString()
        {
            return textBox1.Text;
        }
    }
}
