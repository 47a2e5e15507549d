/*
 * Checks the log window two ways. Logged messages and errors appear as lines in its rich text box.
 * Text typed into the command box is sent to the listener when Enter is pressed. Key presses go
 * through reflection into the protected OnKeyDown, and Clear empties the log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class LogWindowTests
    {
        private class Commands : LogWindow.Listener
        {
            public readonly List<string> got = new List<string>();
            public void OnLogWindowUserCommand(string s) => got.Add(s);
        }

        [Fact]
        public void MessagesShowAndTypedCommandsReachTheListener()
        {
            var c = new Commands();
            // Setting the listener before any command is typed is what lets the Enter presses
            // below reach it.
            using (var w = new LogWindow { m_Listener = c })
            {
                w.LogMessage("[Line 1] added to [Runlines]");
                w.LogError("Could not open survey.db");
                var log = w.Controls.OfType<RichTextBox>().Single();
                // Each message ends its line, so the box's Lines ends with an empty string.
                Assert.Equal(new[] { "[Line 1] added to [Runlines]", "Could not open survey.db", "" }, log.Lines);

                var command = w.Controls.OfType<TextBox>().Single(t => !(t is RichTextBox));
                command.Text = "  ";
                // A command of blanks only is not passed on, so only the second command shows up
                // in the listener.
                Press(command, Keys.Enter);
                command.Text = "zoomto Line 1";
                Press(command, Keys.Enter);
                Assert.Equal(new[] { "zoomto Line 1" }, c.got);
                // The command box is emptied once a command has been sent.
                Assert.Equal("", command.Text);

                w.Clear();
                Assert.Equal("", log.Text);
            }
        }

        /// <summary>
        /// OnKeyDown is protected on Control, so it is looked up on that type and invoked on the
        /// given control.
        /// </summary>
        private static void Press(Control c, Keys key) =>
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { new KeyEventArgs(key) });
    }
}
