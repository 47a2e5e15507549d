/*
 * Walks a BlobList in order and yields one point list per blob. Each blob's points are fetched
 * through an IBlobFetcher and then filtered. The object is its own enumerator, so every foreach
 * over it shares one position, and Reset is needed to go over it again.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;

namespace Alvetro.Common.DTM.Points.DAL {
    public class BlobIterator : IEnumerable<List<DatabaseRecord>>, IEnumerator<List<DatabaseRecord>>
    {
        public interface IBlobFetcher
        {
            List<DatabaseRecord> getPointsInBlob(int blobid);
        }

        int idx = -1;
        IBlobFetcher host;
        progressCallback cb;
        BlobList ids;
        List<DatabaseRecord> cur;
        PointFilter filter;

        public BlobIterator(BlobList k, IBlobFetcher h, PointFilter f, progressCallback cb)
        {
            host = h;
            ids = k;
            this.cb = cb;
            this.filter = f;
        }

        public void Dispose()
        {
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this;
        }

        object System.Collections.IEnumerator.Current
        {
            get { return cur; }
        }

        public IEnumerator<List<DatabaseRecord>> GetEnumerator()
        {
            return this;
        }

        public List<DatabaseRecord> Current
        {
            get { return cur; }
        }

        public void Reset()
        {
            idx = -1;
        }

        /// <summary>
        /// With no filter, the fetched list is passed through unchanged.
        /// </summary>
        protected virtual List<DatabaseRecord> selectPoints(List<DatabaseRecord> pts)
        {
            if( filter != null)
                return filter.selectBeams(pts);
            return pts;
        }

        /// <summary>
        /// Skips blobs whose fetch returns null. Progress is reported as idx / Length before the
        /// end check, so for a non-empty list the last call reports 1.0. ids[idx] yields the
        /// entry's blockID.
        /// </summary>
        public bool MoveNext()
        {
            do
            {
                idx++;
                if (cb != null)
                {
                    cb(((double)idx / ids.Length),null);
                }
                if (idx >= ids.Length)
                {
                    return false;
                }
                cur = host.getPointsInBlob(ids[idx]);
            } while (cur == null);

            cur = selectPoints(cur);
            return true;
        }
    }
}
