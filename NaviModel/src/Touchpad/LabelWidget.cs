/*
 * Draws the model's name in white, centred and clipped to the widget rectangle, over what the base
 * class paints.
 */
using System.Drawing;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel.Touchpad
{
    class LabelWidget : FixedSizeWidget
    {
        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);
            gw.DrawStringCenteredClipped(EModel.Name, pa.font, gw.CreateBrush(Color.White), r, 0);
        }
    }
}
