 
/*
 * Header entry holding an index and, only when a title is given, a bold left-aligned label; with a
 * null title, label stays null.
 */
namespace PropertyView {
    public class Section {
        public int index;
        public System.Windows.Forms.Label label;

        public Section(int index, string s) {
            this.index = index;
            if (s != null) {
                label = new System.Windows.Forms.Label();
                label.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
                label.Text = s;
                label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            }
        }
    }
}
