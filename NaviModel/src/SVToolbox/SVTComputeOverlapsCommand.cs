/*
 * Wraps overlap construction as a toolbox command. Execute asks the given OverlapFinder to build
 * overlap areas with the selected filter, either for all items or only for the listed new item
 * ids. GetResult wraps the list that Execute produced.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;
using Alvetro.SVToolbox.GST;

namespace NaviModel.SVToolbox
{
    public class SVTComputeOverlapsCommand : SVTAbstractCommand
    {
        private List<IOverlapArea> _overlapAreaResultList = new List<IOverlapArea>();

        private List<Guid> _newItemGuidList = new List<Guid>();

        private OverlapFinder _overlapFinder;
        private IOverlapFilter _filterSelectedFilter;
        

        public SVTComputeOverlapsCommand(string cmdName, OverlapFinder overlapFinder, IOverlapFilter filterSelectedFilter) : base(cmdName)
        {
            _overlapFinder = overlapFinder;
            _filterSelectedFilter = filterSelectedFilter;
        }

        /// <summary>
        /// An empty id list behaves the same as the first constructor, because Execute picks its
        /// overload by the list's count.
        /// </summary>
        public SVTComputeOverlapsCommand(string cmdName, OverlapFinder overlapFinder, IOverlapFilter filterSelectedFilter, List<Guid> newItemGuidList) : this(cmdName,overlapFinder,filterSelectedFilter)
        {
            _newItemGuidList = newItemGuidList;
        }


        public override void Execute(progressCallback cb)
        {
            // No ids means a full construction. Otherwise the finder receives the ids so the
            // construction can be limited to those items.
            if (_newItemGuidList.Count == 0)
            {
                _overlapAreaResultList = _overlapFinder.ConstructOverlapAreas(_filterSelectedFilter, cb);
            }
            else
            {
                _overlapAreaResultList = _overlapFinder.ConstructOverlapAreas(_filterSelectedFilter, cb, _newItemGuidList);
            }
        }

        public override Object GetResult()
        {
            // Called before Execute, this returns a wrapper around the empty list set at
            // construction.
            return new SVTComputeOverlapsCommandResult(_overlapAreaResultList);
        }
    }
}
