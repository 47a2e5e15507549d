/*
 * Declares a graph tool that only gets mouse moves, with no press handling or hit test, and paints
 * through a GraphicsWrapper.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public abstract class GraphInformationTool
    {
        public abstract bool OnMouseMove(GraphPainter graphPainter, System.Windows.Forms.MouseButtons mouseButtons, EVector2D pos);
        public abstract void OnPaint(GraphicsWrapper g, Alvetro.Common.MGeometry.Transform tr);
        
    }
}
