/*
 * Lets a blob iterator load the points of one blob by id from an IPointDB; when it is built
 * without a database it returns an empty list instead.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;

namespace Alvetro.Common.DTM.Points.DAL
{
    public class BlobFetcher : BlobIterator.IBlobFetcher
    {
        private readonly IPointDB _pointDb;
        public BlobFetcher(IPointDB pointDb)
        {
            _pointDb = pointDb;
        }
        public List<DatabaseRecord> getPointsInBlob(int blobid)
        {
            if (_pointDb == null)
                return new List<DatabaseRecord>();

            return _pointDb.loadblob(blobid);
        }
    }
}
