/*
 * Wraps a single-line text box that shows placeholder text while empty and unfocused, and reports
 * only real filter text to callers. Focus handlers swap the placeholder in and out, and the Text
 * property and change handler both map the placeholder to an empty string. onTextChanged fires
 * only when that mapped value differs from the last one sent. A clickable icon region, stored at
 * paint time in buttonRect, either focuses the box or clears it. A timer polls the cursor so the
 * control repaints when hovering over that region starts or stops.
 */
namespace Alvetro.Utils {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;


    public class SearchTextBox : UserControl {

        public delegate void onTextChanged_del(string text);
        [Category("_ALVETRO")]
        public event onTextChanged_del onTextChanged;
        [Category("_ALVETRO")]

        public override string Text {
            // Text that exactly equals the placeholder is always reported as empty, even if typed
            // by the user.
            get => this.textBox1.Text == this.helpText ? "" : this.textBox1.Text;
            set {
                this.textBox1.Text = value;
            }
        }

        #region Locals

        /// <summary>
        /// Last value passed to onTextChanged; with it, clearing to "" and then restoring the
        /// placeholder (also mapped to "") raises only one event.
        /// </summary>
        private string textSent = "";
        private Rectangle buttonRect;

        string helpText = "<Search Filter>";
        /// <summary>
        /// Tick count at which Leave restored the placeholder; the icon click compares against it.
        /// </summary>
        private int focusLeaveTickCount;
        private bool mouseOverOnLastTimer;

        void setHelpText() {
            this.textBox1.Text = this.helpText;
        }
        #endregion

        private IContainer components = null;
        private RoundedPanel roundedPanel1;
        private TextBox textBox1;
        private Timer timer1;

        public SearchTextBox() {
            InitializeComponent();
            this.Controls.Remove(this.roundedPanel1);
            this.textBox1.Location = new Point(0, 23);
            this.textBox1.BorderStyle = BorderStyle.FixedSingle;
            setHelpText();
            this.textBox1.TextChanged += textBox1_TextChanged;
            this.textBox1.Enter += textBox1_Enter;
            this.textBox1.Leave += textBox1_Leave;
        }


        private void roundedPanel1_Paint(object sender, PaintEventArgs e) {
            Bitmap icon;
            if (this.textBox1.Text == helpText) {
                icon = Properties.Resources.filtersearch;
            } else {
                icon = Properties.Resources.filterdelete;
            }
            // Icon sits 10 px from the right edge and is vertically centred, e.g. height 64 with a
            // 16 px icon gives y 24.
            int x = this.ClientRectangle.Width - icon.Width - 10;
            int y = (this.ClientRectangle.Height - icon.Height) / 2;
            if (this.cursorOverButton()) {
                icon = EUtil.AdjustHSV(icon, 0, 0, 0.1);
            }
            e.Graphics.DrawImage(icon, x, y, 16, 16);
            // Kept for hit testing in the click handler and cursorOverButton; it stays empty until
            // the first paint, so neither matches before then.
            this.buttonRect = new Rectangle(x, y, icon.Width, icon.Height);

        }

        private void textBox1_TextChanged(object sender, EventArgs e) {
            this.Invalidate();
            string txt = (sender as TextBox).Text;
            if (txt == helpText) {
                txt = "";
            }
            if (this.onTextChanged != null) {
                // textSent is updated only while a handler is attached, so changes made with no
                // subscriber are never reported later.
                if (this.textSent != txt) {
                    this.onTextChanged(txt);
                }
                this.textSent = txt;
            }
        }

        private void textBox1_Enter(object sender, EventArgs e) {
            if (this.textBox1.Text == this.helpText) {
                this.textBox1.Text = "";
                this.textBox1.ForeColor = SystemColors.ControlText;
            }
        }

        private void roundedPanel1_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) {
                return;
            }
            if (this.buttonRect.Contains(e.X, e.Y)) {
                if (this.textBox1.Text == helpText) {
                    // Environment.TickCount is in milliseconds, so a click less than 200 ms after
                    // Leave restored the placeholder does not refocus the box.
                    if (Environment.TickCount - this.focusLeaveTickCount > 200) {
                        this.textBox1.Focus();
                    }
                } else {
                    setHelpText();
                }
            }
            this.Invalidate();
        }

        private void textBox1_Leave(object sender, EventArgs e) {
            // Only an empty box gets the placeholder back; any typed text is kept on leaving.
            if (textBox1.Text == "") {
                setHelpText();
                this.focusLeaveTickCount = Environment.TickCount;
            }
        }

        private void timer1_Tick(object sender, EventArgs e) {
            bool c = this.cursorOverButton();
            // Invalidating only when hover state flips avoids a repaint on every timer tick.
            if (c != this.mouseOverOnLastTimer) {
                this.Invalidate();
            }
            this.mouseOverOnLastTimer = c;

        }

        private bool cursorOverButton() {
            var mouse = Cursor.Position;
            mouse = this.PointToClient(mouse);
            return this.buttonRect.Contains(mouse);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new Container();
            this.textBox1 = new TextBox();
            this.roundedPanel1 = new RoundedPanel();
            this.timer1 = new Timer(this.components);
            this.SuspendLayout();
            this.textBox1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textBox1.BorderStyle = BorderStyle.None;
            this.textBox1.Location = new Point(11, 26);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(205, 13);
            this.textBox1.TabIndex = 1;
            this.roundedPanel1.BackColor = Color.Transparent;
            this.roundedPanel1.color = Color.White;
            this.roundedPanel1.Dock = DockStyle.Fill;
            this.roundedPanel1.Font = new Font("Segoe UI", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.roundedPanel1.Location = new Point(0, 0);
            this.roundedPanel1.Margin = new Padding(3, 4, 3, 4);
            this.roundedPanel1.Name = "roundedPanel1";
            this.roundedPanel1.Size = new Size(250, 64);
            this.roundedPanel1.TabIndex = 0;
            this.roundedPanel1.Paint += new PaintEventHandler(this.roundedPanel1_Paint);
            this.roundedPanel1.MouseClick += new MouseEventHandler(this.roundedPanel1_MouseClick);
            this.timer1.Enabled = true;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.roundedPanel1);
            this.Name = "SearchTextBox";
            this.Size = new Size(250, 64);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
