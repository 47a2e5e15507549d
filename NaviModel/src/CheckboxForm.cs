/*
 * Shows a modal dialog with one checkbox per name, writes every toggle back into the caller's bool
 * list, and calls an optional callback after each change. getChecksFromUser builds the form and
 * returns that same list only when the dialog ends with OK; otherwise it returns null. The
 * constructor stacks the checkboxes vertically, and the first Paint measures their text to set the
 * form width once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel{
    public partial class CheckboxForm : Form {
        public delegate void checkChanged();
        List<string> names;
        List<bool> checks;
        checkChanged m_cc = null;

        public static List<bool> getChecksFromUser(List<string> names, List<bool> checks, checkChanged cc, string caption) {
            if (checks == null) {
                // A null list means every name starts checked.
                checks = new List<bool>(names.Count);
                for (int ii = 0; ii < names.Count; ii++) {
                    checks.Add(true);
                }
            }

            CheckboxForm fKp = new CheckboxForm(names, checks, cc, caption);
            if (fKp.ShowDialog() != DialogResult.OK)
                return null;
            return checks;
        }


        List<CheckBox> checkBoxes = new List<CheckBox>();

        public CheckboxForm(List<string> names, List<bool> checks, checkChanged cc, string caption) {
            InitializeComponent();
            m_cc = cc;
            Text = caption;
            this.names = names;
            this.checks = checks;
            doLayout();
        }

        void doLayout() {
            Point pt = new Point(12, 12);
            for (int ii = 0; ii < names.Count; ii++) {
                CheckBox cb = new CheckBox();
                cb.Text = names[ii];
                // checks is indexed in step with names, so it needs at least names.Count entries.
                cb.Checked = checks[ii];
                cb.Location = pt;
                cb.CheckedChanged += new EventHandler(cb_CheckChanged);
                pt.Y += 23;
                Controls.Add(cb);
                checkBoxes.Add(cb);
            }

            // With three names pt.Y ends at 12 + 3*23 = 81, giving a height of 150 and leaving
            // room below for the OK button.
            Height = pt.Y + 69;
            // Width waits for Paint, where a Graphics is available to measure text.
            m_bFindWidth = true;
        }

        void cb_CheckChanged(object sender, EventArgs e) {
            for (int ii = 0; ii < checkBoxes.Count; ii++) {
                // Copies every box, not only the sender, so checks[ii] always mirrors
                // checkBoxes[ii].
                checks[ii] = checkBoxes[ii].Checked;
            }

            if (m_cc != null)
                m_cc.Invoke();
        }

        private void button1_Click(object sender, EventArgs e) {
            Close();
        }
        bool m_bFindWidth;
        private void KpAxisHideRanges_Paint(object sender, PaintEventArgs e) {
            if (m_bFindWidth) {

                int nFoundMaxWidth = 0;
                for (int ii = 0; ii < Controls.Count; ii++) {
                    if (Controls[ii] is CheckBox) {
                        CheckBox cb = (CheckBox)Controls[ii];
                        int w = (int)e.Graphics.MeasureString(cb.Text, cb.Font).Width;
                        // Adds 30 for the box glyph and 12 for the left margin: text 100 wide
                        // gives a checkbox 130 wide and a form 142 wide.
                        nFoundMaxWidth = Math.Max(nFoundMaxWidth, w + 12 + 30);
                        if (w + 30 > cb.Width) {
                            cb.Width = w + 30;
                        }
                    }
                }
                Width = nFoundMaxWidth;
                // Clearing the flag keeps later repaints from resizing the form again.
                m_bFindWidth = false;
            }
        }
    }
}
