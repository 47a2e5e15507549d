using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    /// <summary>
    /// A turn between two legs (p0→p1 and p2→p3) made of arcs of a given radius: the candidate
    /// routes and the shortest of them.
    /// </summary>
    public abstract class SomeShortestPath
    {
        public abstract List<List<EVector2D>> getPotentialPaths();
        public abstract List<EVector2D> getShortestPath();
    }

    public static class ShortestPathFactory
    {
        public static SomeShortestPath create(EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius)
        {
            return new ShortestPath_V2(p0, p1, p2, p3, radius);
        }
    }
}
