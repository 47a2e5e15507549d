/*
 * Scan filter that, once a boundary has been chosen in the dynamic grid, keeps only the raw points
 * whose X and Y lie inside that boundary's polygon; with no polygon, scans pass through unchanged.
 * The polygon is built only in the boundary's onChanged handler, and Serialize writes nothing.
 */
using Alvetro.Common.Model;
using System;
using System.Linq;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.DBIO.Filtering;

using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.DTM
{
    // Filter out raw points outside selected boundary
    public class BoundaryFilter : ScanFilterBase
    {
        public override string GetTypeName()
        {
            return "BoundaryFilter";
        }

        /// <summary>
        /// Holds the chosen boundary object; _polygon is derived from it each time the selection
        /// changes.
        /// </summary>
        private NMReference<ENMSelectable> _boundary = new NMReference<ENMSelectable>();
        private EPolygon2D _polygon = null;

        public override ScanToFilter DoFilter(ScanToFilter s)
        {
            if (_polygon != null)
            {
                // The surviving points are copied into a new list that replaces s.DbRawPoints.
                s.DbRawPoints = s.DbRawPoints.Where(x => _polygon.Contains(x.X, x.Y)).ToList();
            }
            return s;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            var eBoundary = dgc.addBoundary("Boundary", _boundary, "Only import points that are inside the selected boundary");
            eBoundary.onChanged += () =>
            {
                var boundary = this._boundary.Target;
                // If the selection clears to null, _polygon becomes null and DoFilter stops
                // filtering.
                _polygon = boundary?.getPolylineCollectionBoundary(1);
            };
        }

        public override void Serialize(ESerializer ser)
        {
            // Because nothing is written, the chosen boundary is not stored with the filter.
            return; // do not serialize this filter
        }

        public override string ToString()
        {
            return "Ignore points outside boundary";
        }
    }
}
