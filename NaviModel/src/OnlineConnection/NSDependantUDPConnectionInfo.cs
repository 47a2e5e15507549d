/*
 * Holds an IP address and port pair, both filled in by the constructor.
 */
using System.Net;

namespace NaviModel.OnlineConnection
{
	public struct NSDependantUDPConnectionInfo
	{
		public IPAddress ip;
		public int port;
		public NSDependantUDPConnectionInfo(IPAddress ipIn, int portIn)
		{
			ip = ipIn;
			port = portIn;
		}
	}
}
