/*
 * Filters a list of records down to those whose E_cm_asInteger and N_cm_asInteger pair the box
 * reports through Contains, keeping input order.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.BasicStructure.Helpers
{
    public class BoundingBoxFilter : PointFilter
    {
        private EBoundingBox bb;

        public BoundingBoxFilter(EBoundingBox bb)
        {
            this.bb = bb;
        }

        /// <summary>
        /// Returns a new list; the input is not changed and an empty input gives an empty result.
        /// </summary>
        public override List<DatabaseRecord> selectBeams(List<DatabaseRecord> pts)
        {
            var selection = new List<DatabaseRecord>();
            foreach (var item in pts)
            {
                if (bb.Contains(item.E_cm_asInteger, item.N_cm_asInteger))
                    selection.Add(item);
            }
            return selection;
        }
    }
}
