/*
 * Immutable holder for the overlap areas produced by SVTComputeOverlapsCommand. It stores the list
 * reference as given.
 */
using System.Collections.Generic;
using Alvetro.SVToolbox;

namespace NaviModel.SVToolbox
{
    public class SVTComputeOverlapsCommandResult
    {
        private List<IOverlapArea> _overlapAreaResultList;
        public SVTComputeOverlapsCommandResult(List<IOverlapArea> overlapAreaResultList)
        {
            _overlapAreaResultList = overlapAreaResultList;
        }

        public List<IOverlapArea> OverlapAreaResultList
        {
            get { return _overlapAreaResultList; }
        }
    }
}
