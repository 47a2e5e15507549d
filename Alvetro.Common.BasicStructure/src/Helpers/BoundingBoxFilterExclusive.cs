/*
 * Same selection as BoundingBoxFilter except that it asks the box through the lowercase contains
 * method; the boundary behaviour is whatever EBoundingBox defines there.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.BasicStructure.Helpers
{
    public class BoundingBoxFilterExclusive : PointFilter
    {
        private EBoundingBox bb;

        public BoundingBoxFilterExclusive(EBoundingBox bb)
        {
            this.bb = bb;
        }

        /// <summary>
        /// Builds a new list in input order; records failing the test are simply omitted.
        /// </summary>
        public override List<DatabaseRecord> selectBeams(List<DatabaseRecord> pts)
        {
            var selection = new List<DatabaseRecord>();
            foreach (var item in pts)
            {
                if (bb.contains(item.E_cm_asInteger, item.N_cm_asInteger))
                    selection.Add(item);
            }
            return selection;
        }
    }
}
