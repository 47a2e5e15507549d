/*
 * Declares one method that builds a searchResult from an onlinePacket, taking an ignorePing flag.
 */
using static Alvetro.AlvetroLock;
using static Alvetro.Utils.AlvetroIO.AlvetroOnline;
using System.Collections.Concurrent;
using ZenbeDex;
using Alvetro.Utils.AlvetroIO;

namespace Alvetro.Utils.AlvetroIO
{
    public interface ISearchResultService
    {
        searchResult CreateSearchResult(onlinePacket pkt, bool ignorePing);
    }
}
