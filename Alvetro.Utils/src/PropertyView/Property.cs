/*
 * Base for one row of a property view: a label on the left and a value control that each subclass
 * supplies. Focus on the value control highlights the label and shows "label: comment" in the
 * shared commentLabel. Losing focus, or a subclass's own change event, calls apply, which hands
 * this property's changer to the host so the matching value can be copied back.
 */
namespace PropertyView {
    using System;
    using System.Windows.Forms;
	using System.Drawing;

    public abstract class Property {
		public abstract Control getValueControl();
        public Label label;
        public string comment;
        public Label commentLabel;
        public IPropertyHost host;
        public PropertyChanger changer;

        public event PropertyChangedHandler PropertyChanged;
        public Property(string label) {
            this.label = new Label();
            this.label.BorderStyle = BorderStyle.None;
            this.label.Text = label;
            this.label.TextAlign = ContentAlignment.MiddleLeft;
            this.label.Click += new System.EventHandler(label_Click);
            this.label.Font = System.Drawing.SystemFonts.DefaultFont;
            setLabelColor(false);
        }
        private void label_Click(object sender, System.EventArgs e) {
            getValueControl().Focus();
        }
        public virtual void addComment(string s) {
            comment = s;
        }
        protected void setLabelColor(bool selected) {
            label.BackColor= selected ? Color.FromArgb(212, 208, 200) : Color.White;
        }
        protected virtual void OnGotFocus(object sender, System.EventArgs e) {
            setLabelColor(true);
            commentLabel.Text = label.Text + ": " + comment;
        }
        protected virtual void OnLostFocus(object sender, System.EventArgs e) {
            apply();
            setLabelColor(false);
        }
        /// <summary>
        /// Puts the changer in Apply mode before passing it to the host, so host and changer must
        /// already be set. PropertyChanged is raised only when the changer reports success.
        /// </summary>
        protected void apply() {
            changer.cmd = PropertyChanger.CommandType.Apply;
            host.getProperties(changer);
            if (changer.m_bSuccess && PropertyChanged != null) {
                PropertyChanged();
            }
        }
    }

}
