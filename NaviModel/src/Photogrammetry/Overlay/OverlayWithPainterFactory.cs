/*
 * Creates an OverlayWithPainter that binds the given control to the painter which draws on it.
 */
using System.Windows.Forms;
using NaviModel.Photogrammetry.Interface;
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;

namespace NaviModel.Photogrammetry.Overlay
{
    public class OverlayWithPainterFactory : IOverlayWithPainterFactory
    {
        public IOverlayWithPainter Create(Control control, IOverlayPainter painter)
        {
            return new OverlayWithPainter(control, painter);
        }
    }
}
