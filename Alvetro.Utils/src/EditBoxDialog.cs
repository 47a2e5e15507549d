using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>
    /// Small modal dialog asking for one text (or one item of a list): a message, an edit box or
    /// drop-down, OK and Cancel. format, when set, rewrites the text when the box is left (e.g.
    /// adds the unit to a number).
    /// </summary>
    public partial class EditBoxDialog : Form
    {
        public TextBox userInputText = new TextBox() { Name = "userInputText", Dock = DockStyle.Top };
        private readonly Label message = new Label() { Dock = DockStyle.Top, AutoSize = false, Height = 40 };
        private readonly ComboBox combo = new ComboBox() { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
        private readonly Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public Func<string, string> format;

        public string UserInputText
        {
            get { return userInputText.Text; }
            set { userInputText.Text = value; }
        }

        public EditBoxDialog()
        {
            ClientSize = new Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            var buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(combo);
            Controls.Add(userInputText);
            Controls.Add(message);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            userInputText.Leave += (s, e) => { if (format != null) userInputText.Text = format(userInputText.Text); };
        }

        /// <summary>A dialog whose box hides the typed characters behind passwordChar.</summary>
        public EditBoxDialog(char passwordChar) : this()
        {
            userInputText.PasswordChar = passwordChar;
        }

        public DialogResult ShowDialog(string sMessage, string sCaption, out string result)
        {
            message.Text = sMessage;
            Text = sCaption;
            DialogResult r = ShowDialog();
            result = r == DialogResult.OK ? UserInputText : null;
            return r;
        }

        /// <summary>Asks for a text; value holds the start text and, on OK, the answer.</summary>
        public static bool Show(string sCaption, string sQuestion, ref string value)
        {
            using (var d = new EditBoxDialog() { UserInputText = value })
            {
                if (d.ShowDialog(sQuestion, sCaption, out string res) != DialogResult.OK) return false;
                value = res;
                return true;
            }
        }

        /// <summary>Lets the user pick one of the items; selected holds the start item and, on OK, the choice.</summary>
        public static bool Show<T>(string sCaption, string sQuestion, List<T> vItems, ref T selected)
        {
            using (var d = new EditBoxDialog())
            {
                d.userInputText.Visible = false;
                d.combo.Visible = true;
                foreach (T t in vItems) d.combo.Items.Add(t);
                d.combo.SelectedIndex = Math.Max(0, vItems.IndexOf(selected));
                if (d.ShowDialog(sQuestion, sCaption, out string _) != DialogResult.OK || d.combo.SelectedIndex < 0) return false;
                selected = vItems[d.combo.SelectedIndex];
                return true;
            }
        }
    }
}
