/*
 * An equality comparer for DatabaseRecord: two records are equal when EqualRecordsByID says so,
 * and the hash is UniqueID modulo int.MaxValue, cast to int.
 */
using Alvetro.Common.BasicStructure;
using System.Collections.Generic;

namespace NaviModel.Ixrario
{
    public class DatabaseRecordHashIdCompare : IEqualityComparer<DatabaseRecord>
    {
        public bool Equals(DatabaseRecord x, DatabaseRecord y)
        {
            return x.EqualRecordsByID(y);
        }

        public int GetHashCode(DatabaseRecord obj)
        {
            unchecked
            {
                return (int)(obj.UniqueID % int.MaxValue);
            }
        }
    }
}
