/*
 * Turns a discovery packet into a searchResult from its IP and PORT values. Unless the caller sets
 * ignorePing, it also checks that a TCP connection to that endpoint succeeds. Any value that
 * doesn't parse, or a failed check, gives null.
 */
using System.Net;

namespace Alvetro.Utils.AlvetroIO
{
    public class SearchResultService : ISearchResultService
    {
        private readonly IServerPingService _serverPingService;

        /// <summary>
        /// Uses the default ServerPingService. The other constructor accepts any
        /// IServerPingService.
        /// </summary>
        public SearchResultService()
            : this(new ServerPingService())
        {
        }

        public SearchResultService(IServerPingService tcpClientWrapper)
        {
            _serverPingService = tcpClientWrapper;
        }

        public AlvetroOnline.searchResult CreateSearchResult(AlvetroOnline.onlinePacket pkt, bool ignorePing)
        {
            // int.TryParse fails on null as well as on non-numeric text, so both give null.
            if(!int.TryParse(pkt.getValue("PORT"), out int port))
            {
                return null;
            }

            if(!IPAddress.TryParse(pkt.getValue("IP"), out IPAddress address))
            {
                return null;
            }

            var searchResult = new AlvetroOnline.searchResult(new IPEndPoint(address, port), pkt);

            if (ignorePing)
                return searchResult;

            if (!_serverPingService.PingHost(address, port))
            {
                return null;
            }

            return searchResult;
        }
    }
}
