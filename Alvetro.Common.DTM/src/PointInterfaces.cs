using Alvetro.Common.BasicStructure;

namespace Alvetro.Common.DTM
{
    /// <summary>
    /// Receives raw points one by one; returning false stops the export.
    /// </summary>
    public interface DBPointHandler
    {
        bool handleRawPoint(DatabaseRecord p);
    }

    /// <summary>
    /// A point whose deleted flag changed, found by its blob and its index in that blob.
    /// </summary>
    public class ModifiedPoint
    {
        public int blobID;
        public int indexInBlob;
        public bool deleted;
        public int sourceID;
    }
}
