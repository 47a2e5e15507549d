/*
 * Acts as an overlay toolbar that draws nothing, handles no click, reports no touch text and
 * reports that it has no content.
 */
using static CaltaTec.Overlay;
using Alvetro.Utils;

namespace NaviModel
{
    public class NoOverlayToolbar : IOverlayToolbar
    {
        public bool click(int x, int y)
        {
            return false;
        }

        public void draw(GraphicsWrapper g, Parameters args)
        {
        }

        public string getTouch(int x, int y)
        {
            return null;
        }

        public bool hasContent()
        {
            return false;
        }
    }
}
