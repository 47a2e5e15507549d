using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// The dockable log: messages and errors (in red) as they come, from any thread, and a command
    /// line whose text goes to the listener when Enter is pressed.
    /// </summary>
    public class LogWindow : EDockForm
    {
        /// <summary>Gets the commands the user types.</summary>
        public interface Listener
        {
            void OnLogWindowUserCommand(string s);
        }

        public Listener m_Listener;

        private readonly RichTextBox log;
        private readonly TextBox command;

        public LogWindow()
        {
            Name = "LogWindow";
            Text = TabText = "Log";
            log = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = SystemColors.Window, DetectUrls = false };
            command = new TextBox { Dock = DockStyle.Bottom };
            command.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter || command.Text.Trim() == "")
                    return;
                string c = command.Text.Trim();
                command.Clear();
                e.SuppressKeyPress = true;
                m_Listener?.OnLogWindowUserCommand(c);
            };
            Controls.Add(log);
            Controls.Add(command);
        }

        public static string s_GetPersistString() => "LogWindow";

        protected override string GetPersistString() => s_GetPersistString();

        public void LogMessage(string s) => Append(s, log.ForeColor);

        public void LogError(string s) => Append(s, Color.Red);

        public void Clear()
        {
            if (InvokeTarget.InvokeRequired)
                InvokeTarget.BeginInvoke((Action)Clear);
            else
                log.Clear();
        }

        /// <summary>
        /// The control on whose thread the text box is touched (it measures its text with the windowing's shared
        /// graphics, which only that thread uses): the window once it has a handle, before that the program's first form.
        /// </summary>
        private Control InvokeTarget => IsHandleCreated || Application.OpenForms.Count == 0 ? this : Application.OpenForms[0];

        private void Append(string s, Color color)
        {
            if (InvokeTarget.InvokeRequired)
            {
                InvokeTarget.BeginInvoke((Action)(() => Append(s, color)));
                return;
            }
            // Before the program has a form, the threads that log append one at a time.
            lock (log)
            {
                log.SelectionStart = log.TextLength;
                log.SelectionLength = 0;
                log.SelectionColor = color;
                log.AppendText(s + Environment.NewLine);
                log.SelectionColor = log.ForeColor;
                log.ScrollToCaret();
            }
        }
    }
}
