/*
 * Each class is a UserControl that creates its docked children in field initializers. Its
 * constructor takes the control's height from the main child and adds the children in docking
 * order.
 */
using System.Windows.Forms;

namespace PropertyView
{
    /// <summary>
    /// The value column of a PropertyView row: small controls whose parts the Property classes
    /// reach by name (textBox1, checkBox1, label1, button1).
    /// </summary>
    public class ValueControlText : UserControl
    {
        public TextBox textBox1 = new TextBox() { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };

        public ValueControlText()
        {
            // Row height follows the borderless text box's preferred height, which depends on its
            // font.
            Height = textBox1.PreferredHeight;
            Controls.Add(textBox1);
        }
    }

    /// <summary>
    /// Adds nothing to ValueControlText; it is a distinct type holding the same text box.
    /// </summary>
    public class ValueControlTextSlider : ValueControlText
    {
    }

    public class ValueControlCheck : UserControl
    {
        public CheckBox checkBox1 = new CheckBox() { Dock = DockStyle.Fill };

        public ValueControlCheck(bool initialValue)
        {
            checkBox1.Checked = initialValue;
            Height = checkBox1.PreferredSize.Height;
            Controls.Add(checkBox1);
        }
    }

    public class ValueControlLabelButton : UserControl
    {
        public Label label1 = new Label() { Dock = DockStyle.Fill, AutoEllipsis = true };
        public Button button1 = new Button() { Dock = DockStyle.Right, Width = 20, Text = "..." };

        public ValueControlLabelButton()
        {
            Height = button1.Height;
            // The Fill label goes in first because WinForms docks the last-added control first, so
            // the button claims its right strip and the label fills what remains.
            Controls.Add(label1);
            Controls.Add(button1);
        }
    }

    public class ValueControlIconTextButton : UserControl
    {
        public Label label1 = new Label() { Dock = DockStyle.Left, Width = 16 };
        public TextBox textBox1 = new TextBox() { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
        public Button button1 = new Button() { Dock = DockStyle.Right, Width = 20, Text = "..." };

        public ValueControlIconTextButton()
        {
            Height = textBox1.PreferredHeight;
            // Same order rule: the Fill text box comes first, then the left icon label and the
            // right button take their edges.
            Controls.Add(textBox1);
            Controls.Add(label1);
            Controls.Add(button1);
        }
    }
}
