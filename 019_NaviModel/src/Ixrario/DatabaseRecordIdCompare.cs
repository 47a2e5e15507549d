using Alvetro.Common.BasicStructure;
using System.Collections.Generic;

namespace NaviModel.Ixrario
{
    /// <summary>
    /// Equality uses blobIndex and nodeInternalID, but the hash uses nodeIndex and nodeInternalID.
    /// </summary>
    public class DatabaseRecordIdCompare : IEqualityComparer<DatabaseRecord>
    {
        public bool Equals(DatabaseRecord x, DatabaseRecord y)
        {
            return
                x.blobIndex.Equals(y.blobIndex) &&
                x.nodeInternalID.Equals(y.nodeInternalID);
        }

        public int GetHashCode(DatabaseRecord obj)
        {
            return (obj.nodeIndex, obj.nodeInternalID).GetHashCode();
        }
    }
}
