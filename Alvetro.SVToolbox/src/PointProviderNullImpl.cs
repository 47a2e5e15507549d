/*
 * An empty point provider: it reports zero databases and yields no records from either query,
 * whatever indices are passed.
 */
using System.Collections.Generic;
using Alvetro.SVToolbox.GST;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVToolbox
{
    public class PointProviderNullImpl : IPointProvider
    {

   public int DbCount { get { return 0; } }

   #region IPointProvider Members

   /// <summary>
   /// The indices and the callback are ignored, and the callback is never invoked.
   /// </summary>
   public IEnumerable<DatabaseRecord> GetPoints(int recordsFromDbIdx, int overlappingDbIdx, progressCallback callback)
   {
        yield break;
    }

    public IEnumerable<DatabaseRecord> GetAllPoints(int recordsFromDbIdx, progressCallback callback)
    {
        yield break;
    }

    #endregion
    }
}
