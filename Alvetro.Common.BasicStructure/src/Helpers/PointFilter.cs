using System.Collections.Generic;

namespace Alvetro.Common.BasicStructure.Helpers
{
    /// <summary>
    /// Selection applied to each list of points a point database iterates: returns the points kept.
    /// </summary>
    public abstract class PointFilter
    {
        public abstract List<DatabaseRecord> selectBeams(List<DatabaseRecord> pts);
    }
}
