/*
 * Overlay toolbar that draws itself, maps a point to a touch string, handles clicks and reports
 * whether it has content.
 */
using Alvetro.Utils;

namespace NaviModel
{
    public interface IOverlayToolbar
    {
        void draw(GraphicsWrapper g, CaltaTec.Overlay.Parameters args);
        string getTouch(int x, int y);
        bool click(int x, int y);
        bool hasContent();
    }
}
