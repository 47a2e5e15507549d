using System.Windows.Forms;
using SelroNor;

namespace NaviModel.Cynetec
{
    /// <summary>
    /// The control form of a SAS-volume viewer: camera up, camera down and next clipping, as the keypad keys
    /// 8, 2 and 5 do. The window layout stores it as "CynetecControlForm_" and its library's GUID.
    /// </summary>
    public class CynetecControlForm : EDockForm
    {
        readonly CynetecLibrary library;

        public CynetecControlForm(CynetecLibrary library) : base(null, "SAS Volume")
        {
            this.library = library;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.Add(button("Camera Up", library.onCameraUp));
            panel.Controls.Add(button("Camera Down", library.onCameraDown));
            panel.Controls.Add(button("Next Clipping", library.onNextClipping));
            Controls.Add(panel);
        }

        private static Button button(string text, System.Action onClick)
        {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => onClick();
            return b;
        }

        protected override string GetPersistString()
        {
            return "CynetecControlForm_" + library.GUID.ToString();
        }
    }
}
