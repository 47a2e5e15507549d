/*
 * Declares an interactive graph tool that gets mouse moves and presses with the painter and
 * position, paints through a GraphicsWrapper and Transform, and hit-tests points.
 */
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public abstract class GraphEditTool
    {
        public abstract bool OnMouseMove(GraphPainter graphPainter, MouseButtons mouseButtons, EVector2D pos);

        public abstract bool OnMouseDown(GraphPainter graphPainter, MouseButtons mouseButtons, EVector2D pos);
        public abstract void OnPaint(GraphicsWrapper g, Transform tr);

        public abstract bool pointInside(EVector2D point);
    }
}
