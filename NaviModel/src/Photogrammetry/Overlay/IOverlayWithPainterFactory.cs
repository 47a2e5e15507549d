/*
 * Factory contract that binds an IOverlayPainter to a WinForms Control and returns the result as
 * an IOverlayWithPainter.
 */
using System.Windows.Forms;
using NaviModel.Photogrammetry.Interface;
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;

namespace NaviModel.Photogrammetry.Overlay
{
    public interface IOverlayWithPainterFactory
    {
        IOverlayWithPainter Create(Control control, IOverlayPainter painter);
    }
}
