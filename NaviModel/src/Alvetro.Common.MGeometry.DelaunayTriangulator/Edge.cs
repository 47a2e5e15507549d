namespace Alvetro.Common.MGeometry.DelaunayTriangulator
{
    /// <summary>
    /// An edge of the Delaunay graph between two points.
    /// </summary>
    public class Edge
    {
        public Point StartPoint, EndPoint;

        public Edge(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }
    }
}
