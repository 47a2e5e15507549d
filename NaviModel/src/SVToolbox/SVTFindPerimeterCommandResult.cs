/*
 * Holds the overlap item found by SVTFindPerimeterCommand. OverlapItemGuid reads the item's Id
 * directly, so it needs a non-null item.
 */
using System;
using Alvetro.SVToolbox;

namespace NaviModel.SVToolbox
{
    public class SVTFindPerimeterCommandResult
    {
        private IOverlapItem _overlapItem;

        public SVTFindPerimeterCommandResult(IOverlapItem overlapItem)
        {
            _overlapItem = overlapItem;
        }

        public IOverlapItem OverlapItem
        {
            get { return _overlapItem; }
        }

        public Guid OverlapItemGuid
        {
            get { return _overlapItem.Id; }
        }
    }
}
