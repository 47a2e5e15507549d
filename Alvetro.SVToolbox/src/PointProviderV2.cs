/*
 * Provides points from overlap items, each owning a point database. GetPoints with two different
 * indices returns records of the first item that lie inside the bounding box of the second item's
 * outline and whose source id the first item accepts. Equal indices return every point of that
 * item. Indices out of range yield an empty sequence rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVToolbox
{
    public class PointProviderV2 : IPointProvider
    {
        private List<IOverlapItem> _overlapItemList = new List<IOverlapItem>();

        public PointProviderV2(List<IOverlapItem> overlapItemList)
        {
            // Rejects an empty list. With a single item only equal-index queries can return data,
            // since any second index is out of range.
            if (overlapItemList.Count < 1)
                throw new ArgumentException("A minimum of one item is needed to extract points and two items are needed to find overlap points.",
                    "overlapItemList");

            _overlapItemList.AddRange(overlapItemList);
        }

        public int DbCount { get { return _overlapItemList.Count; } }

        public IEnumerable<DatabaseRecord> GetPoints(int recordsFromDbIdx, int overlappingDbIdx, progressCallback callback)
        {
            // A negative first index yields nothing, like the other range checks, and these checks
            // run only once enumeration starts.
            if (recordsFromDbIdx >= 0)
            {
                if (overlappingDbIdx < 0) yield break;
                if (recordsFromDbIdx >= _overlapItemList.Count) yield break;
                if (overlappingDbIdx >= _overlapItemList.Count) yield break;

                if (recordsFromDbIdx == overlappingDbIdx)
                {
                    foreach (DatabaseRecord r in GetAllPoints(recordsFromDbIdx, callback))
                        yield return r;
                }
                else
                {
                    // The bounding box is coarser than the outline polygon, so records near but
                    // outside the other item's outline can be returned.
                    EBoundingBox overLappingBox = _overlapItemList[overlappingDbIdx].OutlineAsPolygon.getBoundingBox();
                    IOverlapItem overlapSelected = _overlapItemList[recordsFromDbIdx];
                    foreach (List<DatabaseRecord> list in overlapSelected.PointDatabase.iteratePointsInBox(overLappingBox, callback, true))
                    {
                        foreach (DatabaseRecord record in list)
                        {
                            // Records whose source id the selected item does not accept are
                            // dropped.
                            if (overlapSelected.IsValidSourceId(record.sourceID))
                                yield return record;
                        }
                    }
                }
            }
        }

        public IEnumerable<DatabaseRecord> GetAllPoints(int recordsFromDbIdx, progressCallback callback)
        {
            // Gives the same empty result as GetPoints for indices out of range.
            if (recordsFromDbIdx < 0) yield break;
            if (recordsFromDbIdx >= _overlapItemList.Count) yield break;

            foreach (List<DatabaseRecord> list in _overlapItemList[recordsFromDbIdx].PointDatabase.iteratePoints(callback))
            {
                foreach (DatabaseRecord record in list)
                    yield return record;
            }
        }
    }
}
