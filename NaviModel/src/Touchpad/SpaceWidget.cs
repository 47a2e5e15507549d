/*
 * A widget with no content of its own, whose width_caps and height_caps are both -1.
 */
using Alvetro.Utils;

namespace NaviModel.Touchpad
{
    class SpaceWidget : FixedSizeWidget
    {
        public SpaceWidget()
        {
            width_caps = -1;
            height_caps = -1;
        }
    }
}
