// Stands for the painter hook of the maker's fork of DockPanelSuite: the program sets WeifenPainter.painter to a
// painter that answers with its theme's colours and icon. The served package (3.1.1) draws with its theme and
// has no such hook, so the painter is only held, for the program's own drawing to ask.
using System.Drawing;

namespace WeifenLuo.WinFormsUI.Docking
{
    public abstract class WeifenPainter
    {
        /// <summary>The painter in use (null: none set).</summary>
        public static WeifenPainter painter;

        /// <summary>Draws a pane caption; false leaves it to the default drawing.</summary>
        public abstract bool DrawCaption(Graphics g, Rectangle ClientRectangle);

        /// <summary>The theme's colour of the given name, defaultval when it has none.</summary>
        public abstract Color getColor(string name, Color defaultval);

        /// <summary>The icon of the dock windows.</summary>
        public abstract Icon getIcon();
    }
}
