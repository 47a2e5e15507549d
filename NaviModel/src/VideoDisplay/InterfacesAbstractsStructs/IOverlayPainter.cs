/*
 * Single-method contract for drawing an overlay through a GraphicsWrapper.
 */
using Alvetro.Utils;

using OpenGLColor=OpenTK.Graphics.Color4;

namespace NaviModel.VideoDisplay.InterfacesAbstractsStructs
{
    public interface IOverlayPainter
    {
        void paintOverlay(GraphicsWrapper g);
    }
}
