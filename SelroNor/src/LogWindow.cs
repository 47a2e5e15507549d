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
            if (InvokeRequired)
                BeginInvoke((Action)Clear);
            else
                log.Clear();
        }

        private void Append(string s, Color color)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() => Append(s, color)));
                return;
            }
            // Before the window is shown there is no handle to invoke on: the command threads append one at a time.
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
