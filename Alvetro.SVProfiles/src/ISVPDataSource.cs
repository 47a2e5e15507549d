/*
 * Defines a profile source: a display name, Connect, profile queries with or without filters, and
 * linked IDs looked up by file ID.
 */
using System.Collections.Generic;

namespace Alvetro.SVProfiles
{
    public interface ISVPDataSource
    {
        string SourceName { get; }

        bool Connect();

        IEnumerable<ISVProfile> GetSvProfiles();

        IEnumerable<ISVProfile> GetSvProfiles(List<ISVPSelectionFilter> filterList);
        HashSet<int> GetLinkedProfileIDList(int fileID);
    }
}
