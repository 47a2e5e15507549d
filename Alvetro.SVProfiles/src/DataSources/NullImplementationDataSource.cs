/*
 * Acts as a data source with no content. Connect always succeeds, and every query returns a new
 * empty list or set, whatever arguments it gets.
 */
using System.Collections.Generic;

namespace Alvetro.SVProfiles.DataSources
{
    public class NullImplementationDataSource : ISVPDataSource
    {
        public string SourceName
        {
            get { return "Null Implementation datasource"; }
        }
        public bool Connect()
        {
            return true;
        }
        public IEnumerable<ISVProfile> GetSvProfiles()
        {
            return new List<ISVProfile>();
        }

        public IEnumerable<ISVProfile> GetSvProfiles(List<ISVPSelectionFilter> filterList)
        {
            return new List<ISVProfile>();
        }

        public HashSet<int> GetLinkedProfileIDList(int fileID)
        {
            return new HashSet<int>();
        }

        /// <summary>
        /// This overload is not part of ISVPDataSource, so it can be reached only through the
        /// concrete type.
        /// </summary>
        public IEnumerable<ISVProfile> GetSvProfiles(int fileID)
        {
            return new List<ISVProfile>();
        }
    }
}
