using System.IO;
using System.Linq;

namespace Alvetro.Utils
{
    public static partial class EUtil
    {
        /// <summary>The point cloud file (*.pc) in the folder written last, or null when the folder has none.</summary>
        public static string FindPCRoot(string folder)
        {
            return new DirectoryInfo(folder).GetFiles("*.pc").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName;
        }
    }
}
