/*
 * Colour property, edited as "red,green,blue" text or through a button that opens the standard
 * colour dialog. Colours are passed as an int packed as 0xRRGGBB. formatColor and parseColor
 * convert between that int and the text. The changer uses them to write the parsed value back on
 * Apply and to paint a swatch label on Update.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
 
namespace PropertyView {

    public class PropertyColorChanger : PropertyChanger {
        private PropertyColor propColor;
        public PropertyColorChanger(PropertyColor p) {
            propColor = p;
        }
        public override PropertyColor Color(string label, ref int c, bool enabled) {
            if (propColor.label.Text == label) {
                if (cmd == CommandType.Apply) {
                    // If the text fails to parse, c keeps its previous value and m_bSuccess is not
                    // set. The next line then rewrites the box from c, so invalid text is replaced
                    // by the last value.
                    if (PropertyColor.parseColor(propColor.valueControl.textBox1.Text, ref c)) {
                        m_bSuccess = true;
                    }
                    // apply-> update cycle: update to formatted value
                    propColor.valueControl.textBox1.Text = PropertyColor.formatColor(c);
                }
                else if (cmd == CommandType.Update) {
                    propColor.valueControl.Enabled = enabled;
                    // Unpacks 0xRRGGBB into channels for an opaque swatch; c = 16744448 (0xFF8000)
                    // gives 255, 128, 0.
                    int r = (c >> 16) & 0xff;
                    int g = (c >> 8) & 0xff;
                    int b = (c) & 0xff;
                    propColor.valueControl.label1.BackColor = System.Drawing.Color.FromArgb(255, r, g, b);
                }
            }
            return new PropertyColor(null, 0);
        }
    }

    public class PropertyColor: Property 
    {
        public ValueControlIconTextButton valueControl;
        public PropertyColor(string label, int initialColor) : base(label) {
            valueControl = new ValueControlIconTextButton();
            valueControl.button1.Click += new EventHandler(button1_Click);
            valueControl.textBox1.Text = formatColor(initialColor);
            valueControl.textBox1.GotFocus += new System.EventHandler(OnGotFocus);
            valueControl.textBox1.LostFocus += new System.EventHandler(OnLostFocus);
            changer = new PropertyColorChanger(this);
        }
 
        private void button1_Click(object sender, EventArgs e) {
            ColorDialog cd = new ColorDialog();
            if (cd.ShowDialog()==DialogResult.OK) {
                int red = cd.Color.R;
                int green = cd.Color.G;
                int blue = cd.Color.B;
                // Only the 24-bit RGB from the dialog is kept; alpha is dropped.
                int c = (red << 16) + (green << 8) + blue;
                valueControl.textBox1.Text = formatColor(c);
                apply();
            }
        }
 
        public static string formatColor(int c) {
            int red = (c & 0xff0000) >> 16;
            int green = (c & 0x00ff00) >> 8;
            int blue = (c & 0x0000ff);
            return red.ToString() + "," +
                   green.ToString() + "," +
                   blue.ToString();
        }
        /// <summary>
        /// Returns false and leaves c untouched unless the text holds exactly three comma-separated
        /// integers, each in 0..255. Int32.TryParse with default styles accepts surrounding spaces,
        /// so "255, 128, 0" also parses. Example: "255,128,0" gives c = 16744448, and formatColor
        /// turns that back into "255,128,0".
        /// </summary>
        public static bool parseColor(string s, ref int c) {
            string[] cc = s.Split(new char[] {','});
            if (cc.Length != 3) {
                return false;
            }
            int red = 0;
            int green = 0;
            int blue = 0;
            bool r = true;
            r &= Int32.TryParse(cc[0], out red);
            r &= Int32.TryParse(cc[1], out green);
            r &= Int32.TryParse(cc[2], out blue);
            if (! r) {
                return false;
            }
            r &= (0 <= red && red <= 255);
            r &= (0 <= green && green <= 255);
            r &= (0 <= blue && blue <= 255);
            if (! r) {
                return false;
            }
            c = (red << 16) + (green << 8) + blue;
 
            return true;
        }
        public override Control getValueControl() {
            return valueControl;
        }
    }
 
}
