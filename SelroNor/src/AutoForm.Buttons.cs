using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    public partial class AutoForm
    {
        /// <summary>
        /// Shows the form modal with the buttons "A|B|C" ("" : no button row, the host closes the form); a
        /// button named Cancel cancels, the others close the form as OK does (refused while rows are in
        /// error). Returns the index of the button that closed the form, -1 when none did.
        /// </summary>
        public int ShowDialog(string buttons, IWin32Window owner = null)
        {
            string[] labels = buttons == "" ? new string[0] : buttons.Split('|');
            SetButtons(labels, labels.Select(l => l == "Cancel" ? DialogResult.Cancel : DialogResult.OK).ToList());
            bottom.Visible = labels.Length > 0;
            pressed = -1;
            base.ShowDialog(owner);
            return pressed;
        }

        /// <summary>Closes the form as the button of that index would (-1: as none did).</summary>
        public void Close(int button)
        {
            pressed = button;
            Close();
        }

        /// <summary>Shows the form modal with the buttons "A|B|C", results saying what each one means.</summary>
        public DialogResult ShowDialog(IWin32Window owner, string buttons, System.Collections.Generic.List<DialogResult> results)
        {
            SetButtons(buttons.Split('|'), results);
            bottom.Visible = true;
            return base.ShowDialog(owner);
        }

        /// <summary>Shows the form modeless, width wide, along the right edge of control (in screen terms).</summary>
        public void ShowRight(IWin32Window owner, Control control, int width)
        {
            Rectangle r = control.RectangleToScreen(control.ClientRectangle);
            StartPosition = FormStartPosition.Manual;
            Bounds = new Rectangle(r.Right - width, r.Top, width, System.Math.Min(Height, r.Height));
            Show(owner);
        }

        /// <summary>Gives the rows another look.</summary>
        public void set(AutoControl.ACSkin skin)
        {
            content.skin = skin;
            content.BackColor = skin.bgColor;
            content.renewGui();
        }
    }
}
