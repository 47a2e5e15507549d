/*
 * Declares drawing a coordinate system into a given rectangle on a GDI+ Graphics.
 */
using System.Drawing;

namespace Alvetro.Utils.Chart
{
    public interface ISimpleCoordSystem
    {
        void Draw(Rectangle drawingArea, Graphics g);
    }
}
