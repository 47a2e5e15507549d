/*
 * Declares database upgrade operations: separate schema steps, a version-number write, and an
 * asynchronous upgrade between two versions with optional logging.
 */
using System.Threading.Tasks;

namespace Alvetro.Common.PointCloud
{
    internal interface IUpdating
    {
        void UpdateInternalIDsFromIntToLong();
        void InsertNewColumnStartingIndex();
        void UpgradeNodesRevisionStrategy();
        void UpdateDatabaseVersionNumber(string version);

        Task UpgradeDatabase(int currentversion, int latestVersion, System.Action<string> logInfo = null);
    }
}
