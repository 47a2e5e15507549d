/*
 * Image-space types: ImagePos is a 2D point, and ImageBox adds a center property built from the
 * box's cx and cy.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.CellClusters
{
    public class ImagePos : EVector2D
    {
        public ImagePos(double x, double y) : base(x, y) { }
    }

    public class ImageBox : EBoundingBox
    {
        public ImagePos center { get { return new ImagePos(cx, cy); } }
    }
}
