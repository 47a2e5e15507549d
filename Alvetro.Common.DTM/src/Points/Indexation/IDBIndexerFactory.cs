namespace Alvetro.Common.DTM.Points.Indexation
{
    /// <summary>
    /// Creates the raw point indexer that stores a file's points in a database.
    /// </summary>
    public interface IDBIndexerFactory
    {
        dbRawPointIndexer createIndexer(NaviModelBaseDB db, int fileid);
    }
}
