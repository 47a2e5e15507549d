/*
 * Sends a fixed ASCII query over UDP from a socket bound to the given local address, and collects
 * the replies into res. The constructor binds the socket, then sends the query to port 9800 on
 * each remote in the same address family as the local address. The base socket passes each reply
 * to onReadData, which tags it with the sender's address and filters it before the search result
 * service builds a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Alvetro.Utils.AlvetroIO
{
    class BroadcastSearcher : AlvetroSocket
    {
        private readonly ISearchResultService _searchResultService;
        public List<AlvetroOnline.searchResult> res;
        public BroadcastSearcher(IPAddress ip, List<IPAddress> remotes, ISearchResultService searchResultService)
        {
            _searchResultService = searchResultService;
            res = new List<AlvetroOnline.searchResult>();
            
            try
            {
                // Port 0 lets the system pick a free local port. If binding fails, the error is
                // logged and no query is sent, so res stays empty.
                bind(connTypes.UDP, new IPEndPoint(ip, 0));
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine(e.ToString());
                return;
            }

            var query = "$CALTATEC,G,1,REQUESTSERVER,*\r\n";
            var query_bytes = Encoding.ASCII.GetBytes(query);

            var remotesInSameFamily = remotes.Where(x => x.AddressFamily == ip.AddressFamily).ToList();

            foreach (var remote in remotesInSameFamily)
            {
                try
                {
                    var ipEndPoint = new IPEndPoint(remote, 9800);
                    sendTo(query_bytes, ipEndPoint);
                }
                catch
                {
                    // continue as the search should not be disturb by a failing send.
                }
            }
        }

        protected override void onConnectionClosed()
        {
            base.onConnectionClosed();
        }

        protected override void onReadData(byte[] bytes, IPEndPoint remote)
        {
            var packet = new AlvetroOnline.onlinePacket(Encoding.ASCII.GetString(bytes));

            // The sender's address is stored in the packet before filtering, so the result built
            // from it carries the replying IP.
            packet.setValue("IP", remote.Address.ToString());
            if (packet.subType != 2) return;
            if (packet.reqType != 'G') return;

            var sr = _searchResultService.CreateSearchResult(packet, true);

            // The service may return null for a reply it cannot use, and such replies are not
            // added.
            if (sr == null) return;

            res.Add(sr);
        }
    }
}
