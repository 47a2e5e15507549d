using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Path from start to end inside an area and around obstacle polygons, by the A* grid search
    /// of EPathfinding2D.
    /// </summary>
    public class EPathFinderAStar2D
    {
        /// <summary>
        /// Null when the grid is empty or no path is found.
        /// </summary>
        public List<EVector3D> RunPathFinder(EVector3D start, EVector3D end, EPolygon2D area, List<EPolygon2D> obstacles)
        {
            EPathfinding2D pf = new EPathfinding2D();
            Grid grid = pf.CreateGrid(area.getPoints(), obstacles.Select(o => o.getPoints()).ToList());
            if (grid == null)
                return null;
            List<EVector2D> path = pf.FindPathFromGrid(start.to2D(), end.to2D(), grid);
            return path?.Select(p => new EVector3D(p, 0)).ToList();
        }
    }
}
