/*
 * Pairs an online packet with a remote IP endpoint.
 */
using System.Net;

namespace NaviModel.OnlineConnection
{
	internal class OnlinePacketQueue
	{
		public Alvetro.Utils.AlvetroIO.AlvetroOnline.onlinePacket pkt;
		public IPEndPoint remote;
	}

}
