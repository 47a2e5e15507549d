/*
 * Receives catenary packages as UDP multicast datagrams and hands each deserialized package to the
 * OnData callback. The constructor picks a serializer factory for the given version and parses the
 * URI into an endpoint. If parsing succeeds, it registers Run with the command manager; a
 * malformed URI leaves nothing registered. Run binds to the endpoint's port, joins a fixed
 * multicast group for the address family, and loops polling and reading datagrams until stop sets
 * the abort flag or a receive fails.
 */
using System;
using System.Text;

namespace NaviModel.NaviCat
{
	public class NaviCatOnline
	{
        /// <summary>
        /// Catenary reader class
        /// </summary>
		public class CatenaryReader
		{
			/// <summary>
			/// Delegate type definition for OnData callback. Takes a Catenary package
			/// as call argument
			/// </summary>
			public delegate void OnDataDelegate( Alvetro.NaviCat.Online.CatenaryPackage pck );

			/// <summary>
			/// Callback invoked each time new Catenary package is received and deserialized.
			/// The callback is invoked from within a worker thread. Clients are responsible 
			/// for forwarding data to GUI thread if needed
			/// </summary>
			public OnDataDelegate OnData;

			string version = string.Empty;
            private Alvetro.NaviCat.Online.ICatenaryFactory factory;

            private System.Net.IPEndPoint ipEndPoint;
			/// <summary>
			/// A single receive buffer is reused for every datagram. 65536 bytes holds any UDP
			/// payload, and each package must be deserialized before the next Receive overwrites
			/// the buffer.
			/// </summary>
			byte[] data = new byte[65536];
			bool abort = false;
			private System.Net.Sockets.AddressFamily addressFamily;
			private bool m_bAutomaticReconnect = true;

			public CatenaryReader( string ssURI, System.Net.Sockets.AddressFamily addressFamily, string version)
			{
				this.addressFamily = addressFamily;

				this.version = version;
                Alvetro.NaviCat.Online.FactoryProvider fp = new Alvetro.NaviCat.Online.FactoryProvider(version);
                factory = fp.GetFactory();

				ssURI = ssURI.Replace("sceneserver://", "");

				// Splitting on both separators lets an address that contains colons be rebuilt
				// below. Fewer than two parts means there is no port, and the reader stays
				// inactive.
				string[] strList = ssURI.Split(new char[] { ':', '/' });
				if (strList.Length < 2)
				{
					return;
				}

				System.Net.IPAddress ipAddr;
				int portAddr;
				// With more than two parts, every part but the last is rejoined with colons to
				// form the address, and the last part is the port.
				if (strList.Length > 2)
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < strList.Length - 1; i++)
					{
						sb.Append(strList[i] + ":");
					}

					System.Net.IPAddress.TryParse(sb.ToString(0, sb.Length - 1), out ipAddr);
					int.TryParse(strList[strList.Length - 1], out portAddr);
				}
				else
				{
					System.Net.IPAddress.TryParse(strList[0], out ipAddr);
					int.TryParse(strList[1], out portAddr);
				}

				// A failed address parse leaves ipAddr null, and the IPEndPoint constructor
				// rejects that as well as an out-of-range port. The exception returns before Run
				// is registered.
				try
				{
					ipEndPoint = new System.Net.IPEndPoint(ipAddr, portAddr);
				}
				catch (Exception)
				{
					return;
				}

				GlobalSingleton.CmdManager.Add("NaviCat Catenary Reader", new Alvetro.Utils.simpleCommand(this.Run), null, true);
			}

			/// <summary>
			/// Only sets the flag; Run notices it on its next loop pass, within about one poll
			/// interval.
			/// </summary>
			public void stop()
			{
				abort = true;
			}
			public bool AutomaticReconnect
			{
				get
				{
					return m_bAutomaticReconnect;
				}
				set
				{
					m_bAutomaticReconnect = value;
				}
			}

			/// <summary>
			/// Only the port of ipEndPoint is used, and the socket listens on all local addresses
			/// of the family. ReuseAddress is set before Bind so other sockets can share the port.
			/// </summary>
			void Run(object obj, Alvetro.Common.MGeometry.progressCallback cb)
			{
				System.Net.IPAddress multiCastAddr;
				System.Net.IPEndPoint localEP;
                System.Net.Sockets.Socket newsock = new System.Net.Sockets.Socket(addressFamily, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                newsock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, 1);

				switch (addressFamily)
				{
					case System.Net.Sockets.AddressFamily.InterNetwork:
                        localEP = new System.Net.IPEndPoint( System.Net.IPAddress.Any, ipEndPoint.Port );
						newsock.Bind(localEP);
						multiCastAddr = System.Net.IPAddress.Parse("224.7.7.7");
						newsock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IP,
							System.Net.Sockets.SocketOptionName.AddMembership,
                            new System.Net.Sockets.MulticastOption(multiCastAddr, System.Net.IPAddress.Any));
						break;

					case System.Net.Sockets.AddressFamily.InterNetworkV6:
                        localEP = new System.Net.IPEndPoint( System.Net.IPAddress.IPv6Any, ipEndPoint.Port );
						newsock.Bind( localEP );
						multiCastAddr = System.Net.IPAddress.Parse( "FF02::7777:7777" );
						newsock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IPv6,
							System.Net.Sockets.SocketOptionName.AddMembership,
							new System.Net.Sockets.IPv6MulticastOption(multiCastAddr));
						break;
					// Any other address family throws before the receive loop starts.
					default:
						throw new Alvetro.NaviCat.Online.NaviCatOnlineException( "Unsupported address family: " + addressFamily.ToString() + " unable to receive Catenary Packages" );
				}

				newsock.ReceiveBufferSize = 1000000;

				try
				{
					while (!abort)
					{
						try
						{
							int bytes_received = 0;
							try
							{
								// Waits up to 100 ms for data (Poll takes microseconds), so the
								// abort flag is rechecked regularly.
								if( !newsock.Poll(100000, System.Net.Sockets.SelectMode.SelectRead ) )
								{
									System.Threading.Thread.Sleep(10);
									continue;
								}

								bytes_received = newsock.Receive( data );
							}
							catch (Exception)
							{
								// A receive error ends Run, and the finally block shuts down and
								// closes the socket.
								return;
							}
							// An empty read is retried while AutomaticReconnect is on; otherwise
							// Run ends.
							if (bytes_received <= 0)
							{
								if( m_bAutomaticReconnect )
								{
									System.Threading.Thread.Sleep(10);
									continue;
								}
								// abort
								return;
							}
							try
							{
								// A new serializer is created for each datagram. A datagram that
								// fails to deserialize, or an exception thrown by OnData, is
								// dropped silently and the loop continues.
								System.IO.MemoryStream str = new System.IO.MemoryStream( data, 0, bytes_received );
                                Alvetro.NaviCat.Online.ICatenaryPackageSerializer ser = factory.CreateSerializer();

                                Alvetro.NaviCat.Online.CatenaryPackage ncPck = ser.Deserialize(ref str);
								if (OnData != null)
								{
									OnData( ncPck );
								}
							}
							catch (Exception)
							{
							}
						}
						catch (Exception err)
						{
							System.Console.WriteLine(err.ToString());
						}
					}
				}
				finally
				{
					newsock?.Shutdown(System.Net.Sockets.SocketShutdown.Both);
					newsock?.Close();
				}
			}
		}
	}
}
