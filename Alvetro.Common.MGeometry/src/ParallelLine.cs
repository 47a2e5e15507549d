using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// One line of a set of parallel lines, with its offset from the line it was made from.
    /// </summary>
    public class ParallelLine
    {
        public List<EVector3D> points = new List<EVector3D>();
        public double distanceFromTheOriginal;
    }
}
