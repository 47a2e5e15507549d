/*
 * Base indexer that turns incoming points for one file into database records and tracks their
 * bounding box, plus three factories that each build one concrete indexer. Subclasses implement
 * the list-based addPoints overloads; the vector overload converts each centimetre vector and
 * forwards the list. done(), which flush() simply calls, stores the accumulated bounding box and
 * reapplies the file's attributes info, so it runs after the last addPoints.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.Utils;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.DTM.Points.Indexation
{
    public abstract class dbRawPointIndexer
    {
        protected NaviModelBaseDB db;
        protected IPointDB pointdb;
        protected int fileID;

        /// <summary>
        /// Record count per stored block; dbRawPointIndexer_V1 writes its sorted buffer in chunks
        /// of this size.
        /// </summary>
        public static readonly int pointsPerBlob = 16384;

        public abstract void addPoints(List<DatabaseRecord> pts);

        public abstract void addPoints(List<DatabaseRecord> pts, DatabaseRecordUtilities.EditPointMethod editMethod);

        /// <summary>
        /// Widened by subclasses and expandBoundingBox as points arrive; done() stores it for
        /// fileID.
        /// </summary>
        protected EBoundingBox bb = new EBoundingBox();

        protected dbRawPointIndexer(NaviModelBaseDB db, int fileID)
        {
            this.db = db;
            this.pointdb = db.pointDB;
            this.fileID = fileID;
        }

        public void addPoints(IEnumerable<EVector3D> points_cm)
        {
            addPoints(points_cm.Select( k =>
                                    {
                                        return fromv3(k);

                                    }
                                ).ToList());
        }
        public virtual void done()
        {
            db.setBoundingBox(fileID, bb);
            // Reads the file's attributes info and writes the same value back before indexing
            // finishes.
            pointdb.SetAttributesInfo(fileID, pointdb.GetAttributesInfo(fileID));
        }

        public void flush()
        {
            done();
        }

        public void expandBoundingBox(int x, int y)
        {
            bb.AddXY(x, y);
        }

        private DatabaseRecord fromv3(EVector3D p)
        {
            // The int cast applies to each coordinate before scaling, so the value is truncated
            // toward zero and then multiplied by 0.01: 1234.7 becomes 12.34 and -1234.7 becomes
            // -12.34. Each record gets its own one-entry attribute buffer at index 0.
            return new DatabaseRecord((int)p.x * 0.01, (int)p.y * 0.01, (int)p.z * 0.01,
                                         new AttributesBuffer(1, db.pointDB.GetAttributesInfo(fileID)),
                                         0);
        }
    }

    public class IndexerFactoryZOrderContinuity : IDBIndexerFactory
    {
        public dbRawPointIndexer createIndexer(NaviModelBaseDB db, int fileid)
        {
            return new dbRawPointIndexer_ZOrderContinuity(db, fileid);
        }
    }

    public class IndexerFactoryV2 : IDBIndexerFactory
    {
        public dbRawPointIndexer createIndexer(NaviModelBaseDB db, int fileid)
        {
            return new dbRawPointIndexer_V2(db, fileid);
        }
    }

    public class IndexerFactoryV1 : IDBIndexerFactory
    {
        public dbRawPointIndexer createIndexer(NaviModelBaseDB db, int fileid)
        {
            return new dbRawPointIndexer_V1(db, fileid);            
        }
    }
}
