/*
 * Shows a text box filling a 700×500 form, with a save button docked below it. The public
 * properties pass straight through to the text box or the button. The button's handler asks for a
 * file name and writes the current text there.
 */
using System;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>
    /// A window showing (or editing) a text, with an optional "Save..." button that writes the text to a file.
    /// </summary>
    public class SimpleTextEditor : Form
    {
        /// <summary>
        /// Scrollbars and word wrap only take effect once Multiline is turned on through
        /// MultiLineSupport, which a WinForms TextBox leaves off by default.
        /// </summary>
        private readonly TextBox textBox = new TextBox { Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, WordWrap = false };
        private readonly Button saveButton = new Button { Text = "Save...", Dock = DockStyle.Bottom, Visible = false };

        public SimpleTextEditor()
        {
            Width = 700;
            Height = 500;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(textBox);
            // The Fill text box is added before the Bottom button, so the button is docked first
            // and keeps its strip.
            Controls.Add(saveButton);
            saveButton.Click += (s, e) =>
            {
                // DefaultFileName is read at click time, so setting it any time before the click
                // is enough; a null name means the dialog was cancelled.
                string fn = EFile.saveFileDialog("Text files (*.txt)|*.txt|All files (*.*)|*.*", DefaultFileName, "SimpleTextEditor");
                if (fn == null) return;
                // If writeFile gives null, nothing is written; otherwise the using block disposes
                // the writer, which flushes it.
                using (var w = EFile.writeFile(fn))
                    w?.Write(textBox.Text);
            };
        }

        /// <summary>The file name the save dialog proposes.</summary>
        public string DefaultFileName;

        public string EditorText { get { return textBox.Text; } set { textBox.Text = value; } }

        public bool ReadOnly { get { return textBox.ReadOnly; } set { textBox.ReadOnly = value; } }

        public bool CanSaveToFile { get { return saveButton.Visible; } set { saveButton.Visible = value; } }

        public bool MultiLineSupport { get { return textBox.Multiline; } set { textBox.Multiline = value; } }

        public bool MultiLineAcceptsReturn { get { return textBox.AcceptsReturn; } set { textBox.AcceptsReturn = value; } }

        public bool MultiLineAcceptsTab { get { return textBox.AcceptsTab; } set { textBox.AcceptsTab = value; } }

        public bool MultiLineWordWrap { get { return textBox.WordWrap; } set { textBox.WordWrap = value; } }

        public ScrollBars MultiLineScrollbar { get { return textBox.ScrollBars; } set { textBox.ScrollBars = value; } }

        public System.Drawing.Font EditorFont { get { return textBox.Font; } set { textBox.Font = value; } }
    }
}
