/*
 * A filter that lets every pair of items pass its criteria check and finds their overlap with the
 * library-polygon calculator. It has no settings, so serialization does nothing, Clone makes a
 * fresh instance, and any two null filters compare as equal.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;

namespace NaviModel.SVToolbox
{
    public class OverlapNULLFilter : IOverlapFilter, ESerializable, IComparable, ICloneable
    {
        private IOverlapCalculator _overlapCalculator = new OverlapCalculatorGeometry();
        
        public string FilterName {
            get { return "NULL Filter"; }
        }

        public bool ValidFilterCriteria(IOverlapItem blockA, IOverlapItem blockB) {
            // There are no criteria: every pair passes, so only the overlap test decides.
            return true;
        }

        public bool HasValidOverlap(IOverlapItem blockA, IOverlapItem blockB, out List<List<EVector2D>> intersectionList, out EVector2D centroid) { 
            return _overlapCalculator.ItemsAreOverlapping(blockA, blockB, out intersectionList, out centroid);
        }

        public object Clone() {
            return new OverlapNULLFilter();
        }

        public void Serialize(ESerializer serializer, string optionalTag) { }

        public void Serialize(ESerializer ser) { }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }

        public string GetTypeName() { return "OverlapNULLFilter"; }

        public int CompareTo(object obj) {
            if (obj is OverlapNULLFilter) {
                return 0;
            }
            // Any other object gives -1, never a positive result.
            return -1;
        }
    }
}
