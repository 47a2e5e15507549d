/*
 * Provides a dockable panel that lays out a vertical stack of full-width buttons from any sequence
 * of objects and reports clicks through a callback. Each item's ToString decides its role: "---"
 * leaves a blank gap, text starting with "---" becomes a centred heading, and anything else
 * becomes a button tagged with the item. A click passes two values to clickFunction: the button's
 * position counted among buttons only, and the item itself. clickFunction falls back to the
 * overridable onClick when none is given.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel {
    public partial class ButtonsForm : EDockForm {
        private buttonClick clickFunction;

        public ButtonsForm(IEnumerable buttons, String title, buttonClick clickFunction) {
            // With no callback, clicks go to onClick, which does nothing unless a subclass
            // overrides it.
            this.clickFunction = clickFunction == null ? new buttonClick(onClick) : clickFunction;
            EUtil.fixFont(this);
            InitializeComponent();
            TabText = title;
            setButtonNames(buttons);
            MainForm.setDocking(this, DockState.DockRight);
        }

        public void setButtonNames(IEnumerable buttons) {
            this.SuspendLayout();
            // All previous controls are removed, so calling this again rebuilds the panel from
            // scratch.
            Controls.Clear();
            if (buttons != null) {
                int spacing = 2;
                int yOffset = spacing;
                int buttonHeight = 30;
                foreach (object o in buttons) {
                    // Null items are skipped and take up no space.
                    if (o != null) {
                        System.String s = o.ToString();
                        if (s == "---") {
                            // A gap is as tall as one button plus its spacing.
                            yOffset += buttonHeight + spacing;
                        } else if (s.StartsWith("---")) {
                            int height = buttonHeight;
                            Label l = new Label();
                            l.Size = new Size(ClientRectangle.Width - 2 * spacing, height);
                            // Anchoring to left and right makes the width follow the panel when it
                            // is resized.
                            l.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                            // Dashes and then spaces are trimmed, so "--- Tools ---" becomes
                            // "Tools".
                            l.Text = s.Trim(new char[] { '-' } ).Trim(new char[] { ' ' } );
                            l.Location = new Point(spacing, yOffset);
                            l.TextAlign = ContentAlignment.MiddleCenter;
                            Controls.Add(l);
                            yOffset += height + spacing;
                        } else {
                            Button b = Gui.newButton();
                            b.Size = new Size(ClientRectangle.Width - 2 * spacing, buttonHeight);
                            b.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                            b.Text = s;
                            b.Location = new Point(spacing, yOffset);
                            // The original item is stored in Tag so the callback receives the
                            // object, not just its text.
                            b.Tag = o;
                            b.Click += new EventHandler(b_Click);
                            b.Name = o.ToString();
                            Controls.Add(b);
                            yOffset += b.Height + spacing;
                        }
                    }
                }
            }
            this.ResumeLayout(false);
        }

        private void b_Click(object sender, EventArgs e) {
            Button b = (Button)sender;
            GlobalSingleton.LogMessage("[" + TabText + "] -> [" + b.Text + "]");
            int index = -1;
            // Only buttons are counted, in the order they were added. For example, with a gap, a
            // heading, then buttons A and B, clicking B reports index 1.
            for (int i = 0; i < Controls.Count; i++) {
                var btn = Controls[i] as Button;
                if (btn != null) {
                    index++;
                    if (btn == b) {
                        clickFunction(index, b.Tag);
                        return;
                    }
                }
            }
        }

        public delegate void buttonClick(int i, Object clickedObj);

        protected virtual void onClick(int index, Object clickedobject) { }
    }
}
