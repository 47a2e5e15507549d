using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public static partial class LocalGeometry
    {
        /// <summary>The secant through the point in the direction, ending on the boundary (no extension past it).</summary>
        public static List<EVector2D> CreateStraightSecantLines(EVector2D insideBoxPoint, double direction_deg, List<EVector2D> boundary)
            => CreateStraightSecantLines(insideBoxPoint, direction_deg, boundary, 0, false);
    }
}
