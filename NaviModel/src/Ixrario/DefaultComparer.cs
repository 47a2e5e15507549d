/*
 * Chooses an equality comparer by exact type match: DatabaseRecord gets DatabaseRecordIdCompare
 * and CameraCoveragePoint gets CameraCoveragePointIdCompare. Any other type, including a subclass
 * of either, throws NotImplementedException.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using System;
using System.Collections.Generic;

namespace NaviModel.Ixrario
{
    public class DefaultComparer<DataRecord>
    {
        public static IEqualityComparer<DataRecord> getDefaultComparer()
        {
            if (typeof(DataRecord) == typeof(DatabaseRecord))
            {
                // This returns DatabaseRecordIdCompare, a separate class from
                // DatabaseRecordHashIdCompare.
                return (IEqualityComparer<DataRecord>)new DatabaseRecordIdCompare();
            }
            else if (typeof(DataRecord) == typeof(CameraCoveragePoint))
            {
                return (IEqualityComparer<DataRecord>)new CameraCoveragePointIdCompare();
            }
            else
            {
                throw new NotImplementedException("Unkown type");
            }
        }
    }
}
