/*
 * An equality comparer that delegates to CameraCoveragePoint's own Equals and GetHashCode, so x
 * and obj must be non-null.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure.Helpers;

namespace NaviModel.Ixrario
{
    public class CameraCoveragePointIdCompare : IEqualityComparer<CameraCoveragePoint>
    {
        public bool Equals(CameraCoveragePoint x, CameraCoveragePoint y)
        {
           
                return x.Equals(y);
            
        }

        public int GetHashCode(CameraCoveragePoint obj)
        {
            
                return obj.GetHashCode();
            
        }
    }
}
