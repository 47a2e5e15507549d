/*
 * Lets dictionaries, sets and comparer-taking code treat two records as the same whenever their
 * identifying pair matches, whatever their other fields hold.
 */
using Alvetro.Common.BasicStructure;
using System.Collections.Generic;

namespace NaviModel.Ixrario
{
    /// <summary>
    /// Equality and the hash both use blobIndex and nodeInternalID.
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
            // The value tuple hashes both fields together, so records equal under Equals always
            // share a hash.
            return (obj.blobIndex, obj.nodeInternalID).GetHashCode();
        }
    }
}
