using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.BasicStructure
{
    /// <summary>
    /// A survey's point store: points in blobs per source file, file names and extents per file,
    /// iteration over all points, files, a box or a polygon.
    /// </summary>
    public interface IPointDB
    {
        uint insert(int fileID, List<DatabaseRecord> points);
        void BatchInsert(int fileID, List<List<DatabaseRecord>> points);
        void update(List<DatabaseRecord> points);
        List<DatabaseRecord> loadblob(int blobid);

        int getFileID(string fileName, bool create = true);
        string getFileName(int fileID);
        void removeBeamFiles(progressCallback cb, int[] fileIDs);
        void deleteRawPoints(int fileID);
        void doOptimize(progressCallback cb);
        void closeConnection();

        AttributesInfo GetAttributesInfo(int fileID);
        void SetAttributesInfo(int fileID, AttributesInfo attributesInfo);

        bool getNbPoints(int fileID, out int value);
        bool getZMax(int fileID, out double value);
        void setZMax(int fileID, double value);
        bool getZMin(int fileID, out double value);
        void setZMin(int fileID, double value);
        bool getEMin(int fileID, out double value);
        void setEMin(int fileID, double value);
        bool getEMax(int fileID, out double value);
        void setEMax(int fileID, double value);
        bool getNMin(int fileID, out double value);
        void setNMin(int fileID, double value);
        bool getNMax(int fileID, out double value);
        void setNMax(int fileID, double value);

        IEnumerable<List<DatabaseRecord>> iteratePoints(progressCallback cb);
        IEnumerable<List<DatabaseRecord>> iteratePoints(int[] fileIDs, progressCallback cb);
        IEnumerable<List<DatabaseRecord>> iteratePointsInBox(EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge = true);
        IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(EPolygon2D polygon, progressCallback cb);
    }
}
