namespace Alvetro.Common.MGeometry.DelaunayTriangulator
{
    /// <summary>
    /// A vertex of the Delaunay graph: its measured position X, Y, Z and the variables that
    /// NLTGVMeshSmoother works on (main: the smoothed height x and the slopes w1, w2 in x and y;
    /// dz: their change in the last step; cost: the vertex's share of the smoother's cost).
    /// </summary>
    public class Point
    {
        public class Variables
        {
            public double x, w1, w2;
        }

        public double X, Y, Z;
        public Variables main;
        public Variables dz = new Variables();
        public double cost, prev_cost;

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
            main = new Variables() { x = z };
        }
    }
}
