namespace NaviModel.Photogrammetry;

public partial class DatabasePointCloudMonitor
{
    /// <summary>
    /// Starts a new landmark database, "name" or "name_LC&lt;lcNumber&gt;" for a loop-closure
    /// number; points added meanwhile are queued and written once it exists.
    /// </summary>
    public void CreateNewDatabase(string name, int lcNumber)
    {
        isCreatingDB = true;
        string dbName = lcNumber == 0 ? name : name + "_LC" + lcNumber;
        pcDatabase = slamDBUtility.CreateDatabase(dbName, GetAttributesInfo(), out pc);
        cancelToken = pcDatabase?.GetCancellationToken;
        pcDatabase?.StoreSource(dbName, out sourceID);
        isCreatingDB = false;
    }
}
