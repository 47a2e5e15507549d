/*
 * Gives the docking library's painter colors from the current theme and the application icon, and
 * returns false from DrawCaption without drawing anything.
 */
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class ThemePainter : WeifenPainter
    {
        public override bool DrawCaption(Graphics g, Rectangle ClientRectangle)
        {
            return false;
        }

        public override System.Drawing.Color getColor(string name, Color defaultval)
        {
            return ThemeManager.current.getColor(name, defaultval);
        }

        public override Icon getIcon()
        {
            return Alvetro.Utils.EUtil.getApplicationIcon();
        }
    }
}
