using System;
using System.Net;
using System.Net.Sockets;

namespace Alvetro.Utils.AlvetroIO
{
	[Obsolete("UDP connections; Utilize AlvetroSocket or AlvetroOnline")]
	public class EUDPClient : IUDPPort
	{
		IAsyncResult _AsynResult;
		AsyncCallback _PfnCallBack ;

		EndPoint _RemoteEndPoint;
		IPEndPoint _LocalEndPoint;

		Socket _Socket;
		/// <summary>
		/// Ticks from DateTime.MinValue to the Unix epoch. Subtracting them from UTC ticks gives
		/// time since the epoch.
		/// </summary>
		const long _Ticks1970 = 621355968000000000L;

		
		public IPEndPoint LocalEndPoint
		{
			get
			{
				return _LocalEndPoint;
			}
		}

		byte[] _ReceiveBuffer = new byte[8192];
		
		public event UDPPortDataReceivedEventHandler PortDataReceived;

		public event UDPPortExceptionEventHandler PortException;

		public event UDPPortCreatedEventHandler PortCreated;

		public event UDPPortDestroyedEventHandler PortDestroyed;
		
		/// <summary>
		/// Creates a new UDP connection
		/// </summary>
		/// <param name="localAdr">IP address of thes side of the connection</param>
		/// <param name="localPort"> Port of the this side of the connection</param>
		public EUDPClient(IPAddress localAdr, int localPort)
		{
			_Socket = null;
			
			_LocalEndPoint = new IPEndPoint(localAdr, localPort);	
			
			// A placeholder for the receive calls. Each datagram overwrites it with that
			// datagram's sender.
			IPEndPoint remoteEp = new IPEndPoint( IPAddress.Any, 0);
			_RemoteEndPoint = remoteEp;
		}

		/// <summary>
		/// Gets the first local ip v4 directly, rather that looping in calling application.
		/// </summary>
		/// <returns></returns>
		public static IPAddress getFirstLocalIPV4()
		{
			IPHostEntry ipHost= Dns.GetHostEntry(Dns.GetHostName());
			// Returned when the host has no IPv4 address other than loopback.
			IPAddress ipReturn = new IPAddress(new byte[] { 127, 0, 0, 1 });

			for (int k = 0; k < ipHost.AddressList.Length; k++)
			{
				if (ipHost.AddressList[k].AddressFamily == AddressFamily.InterNetwork
					&& !ipHost.AddressList[k].Equals(IPAddress.Loopback))
				{
					ipReturn = ipHost.AddressList[k];
					break;
				}
			}

			return ipReturn;
		}

		public static IPAddress ResolveLocalAddress(IPAddress remoteAdr)
		{
			IPAddress localAdr = null;

			String sRemoteIP = remoteAdr.ToString();

			//Compare all available local addresses with the machine address
			if ( sRemoteIP.Contains("127.0.0.1"))
				return IPAddress.Parse(sRemoteIP);

			string[] sFrags = sRemoteIP.Split('.');
			string sClassC = String.Format("{0}.{1}.{2}", sFrags[0], sFrags[1], sFrags[2]);

			IPHostEntry adrsList = Dns.GetHostEntry(Dns.GetHostName());
			foreach (IPAddress adr in adrsList.AddressList)
			{
				// Later matches overwrite earlier ones, so the last match wins. The result is null
				// when nothing matches.
				if (adr.ToString().StartsWith(sClassC + "."))
				{
					//Its a match !!!
					localAdr = IPAddress.Parse(adr.ToString());
				}
			}
			return localAdr;
		}

		/// <summary>
		/// Opens a new port for listening of incoming connections.
		/// </summary>
		/// <returns></returns>
		public bool Open()
		{
			_Socket = new Socket(_LocalEndPoint.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

			// Must precede Bind to take effect. It lets other sockets share the same local port.
			_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

			_Socket.EnableBroadcast = true;
			_Socket.Bind(_LocalEndPoint);
			
			// Receiving is armed before PortCreated fires, so packets can arrive before handlers
			// see the event.
			WaitForData();

			// Raise the port created event
			if (PortCreated != null)
				PortCreated();

			return true;
		}

		/// <summary>
		/// Closes the port.
		/// </summary>
		/// <returns></returns>
		public bool Close()
		{
			// Safe to call repeatedly. PortDestroyed is only raised when a socket was actually
			// closed.
			if (_Socket != null)
			{
				_Socket.Close();
				_Socket = null;

				// Raise the port destroyed event
				if (PortDestroyed != null)
					PortDestroyed();
			}
			else
				_Socket = null;

			return true;
		}

		/// <summary>
		/// Writes bytes to destination endpoint.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="remoteEndPoint"></param>
		/// <returns></returns>
		public bool Write(byte[] data, EndPoint remoteEndPoint)
		{
			// Returns false when the port is closed or the address family differs. SendTo
			// exceptions are not caught.
			if (_Socket != null)
			{
				//Ensure that the client is sending to an ip of the same IP protocol
				if (remoteEndPoint.AddressFamily == _LocalEndPoint.AddressFamily)
				{
					_Socket.SendTo(data, remoteEndPoint);

					return true;
				}
			}
			return false;
		}

		private void WaitForData()
		{
			try
			{
				if (_PfnCallBack == null)
				{
					_PfnCallBack = new AsyncCallback(OnDataReceived);
				}
				// Each receive reads at most 8192 bytes into a buffer shared by every receive.
				_AsynResult = _Socket.BeginReceiveFrom(_ReceiveBuffer, 0, _ReceiveBuffer.Length, SocketFlags.None, ref _RemoteEndPoint, _PfnCallBack, null); 
			}
			catch (SocketException ex)
			{
				if (PortException != null)
					PortException(this, ex);
			}
		}

		void OnDataReceived(IAsyncResult asyn)
		{
			try
			{
				int dataLength = 0;

				// Ensure socket is not closed...
				if (_Socket != null)
				{
					// Taken before EndReceiveFrom. There are 10000 ticks per millisecond, so
					// 10,000,000 ticks past the epoch gives 1000.
					long timeStamp = (DateTime.UtcNow.Ticks - _Ticks1970) / 10000; // Get the timestamp for this packet.

					dataLength = _Socket.EndReceiveFrom(asyn, ref _RemoteEndPoint);

					// Store the packet in a local buffer.
					byte[] receivedData = new byte[dataLength];
					// The shared buffer is reused by the next receive, so handlers get their own
					// array sized to the datagram.
					Array.Copy(_ReceiveBuffer, receivedData, dataLength);

					//Raise the event handler.
					if (PortDataReceived != null)
						PortDataReceived(timeStamp, receivedData, _RemoteEndPoint);

					// Reset for the next incoming packet
					WaitForData();
				}
			}
			catch (ObjectDisposedException) // Expected exception on shutdown.
			{
			}
			catch (Exception ex)
			{
				// After an error is reported the receive is re-armed, so later packets still arrive
				// while the port is open.
				if (PortException != null)
					PortException(this, ex);

				if (_Socket != null)
					WaitForData();
			}
		}
	}
}
