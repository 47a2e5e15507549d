using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL.MAVLink_Components
{
	public class MavLinkTransport : IDisposable
	{
		#region	Local Constants
		private const int ListeningPort = 14550;
		#endregion

		#region	Delegates
		public delegate void PacketReceivedDelegate(object sender, MAVLink.MAVLinkMessage message);
		#endregion

		#region	Events
		public event PacketReceivedDelegate OnMessageReceived;
		public event EventHandler OnReceptionEnded;
		public event EventHandler OnConnected;
		#endregion

		#region	Local Fields
		private readonly ConcurrentQueue<byte[]> incomingMessageQueue = new ConcurrentQueue<byte[]>();
		private readonly ConcurrentQueue<byte[]> outgoingMessageQueue = new ConcurrentQueue<byte[]>();

		private readonly IPAddress remoteIP = new IPAddress(new byte[] { 192, 168, 2, 2 });
		private readonly AutoResetEvent connectedSignal = new AutoResetEvent(false);
		private readonly AutoResetEvent incomingSignal = new AutoResetEvent(true);
		private readonly AutoResetEvent outgoingSignal = new AutoResetEvent(true);

		private CancellationTokenSource cancelSource = null;
		private CancellationToken cancelToken;
		private Task processIncomingQueueTask;
		private Task processOutgoingQueueTask;
		private Task handleIncomingTask;

		private IPEndPoint remoteEndPoint;
		private IPEndPoint localEndPoint;
		private UdpClient udpClient;

		private readonly MavLinkState mavLinkstate = new MavLinkState();
		private bool isDiscoveringPort = false;
		private bool isPortDiscovered = false;
		private bool isHeartbeating = false;
		private bool isInitialized = false;
		private bool isDisposed = false;
		private byte packetSequence = 0;
		private int remotePort = -1;
		#endregion

		#region	Local Properties
		private byte PacketSequence
		{
			get => packetSequence;
			set
			{
				if (packetSequence > 255) packetSequence = 0;
				else packetSequence = value;
			}
		}
		#endregion

		#region	Whole Class
		public bool Connected = false;
		#endregion

		public void Initialize()
		{
			try
			{
				// isInitialized is set in the finally block even when a step throws, so once this
				// has run, later calls return at once until Dispose.
				if (isInitialized) return;
				InitializeClient();
				// Discovery runs synchronously here, which blocks for about five seconds. The
				// client must exist first, and the cancel source must exist before the tasks that
				// capture its token.
				DiscoverPort(false);
				InitializeCancelSource();
				StartSender();
				StartReceiver();
				return;
			} finally
			{
				isInitialized = true;
				isDisposed = false;
			}
		}

		public void BeginHeartbeating()
		{
			if (isHeartbeating) return;
			_ = Task.Run(HandleHeartbeating);
		}

		#region	Local Methods
		/// <summary>
		/// Initializes The Local UDP Client To Receive Incoming Packets
		/// </summary>
		private void InitializeClient()
		{
			localEndPoint = new IPEndPoint(IPAddress.Any, ListeningPort);
			udpClient = new UdpClient(localEndPoint);
			udpClient.Client.ReceiveTimeout = 3000;
			udpClient.Client.SendTimeout = 3000;
			// The control code and its four-byte zero argument are applied to the socket as they
			// stand; keep them unless the socket setup is reworked as a whole. The code is Windows'
			// SIO_UDP_CONNRESET, which other systems' sockets do not have.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			udpClient.Client.IOControl(
				(IOControlCode)(-1744830452),
				new byte[4],
				null);
		}

		/// <summary>
		/// Initiates Port Discovery For Establishing Communication With The ROV
		/// </summary>
		/// <param name="async">Executes The Operation Asynchronously</param>
		private void DiscoverPort(bool async = true, bool reconnect = false)
		{
			if (isPortDiscovered) return;
			if (isDiscoveringPort) return;
			isDiscoveringPort = true;

			if (ROV.DebugMode)
			{
				if (reconnect) GlobalSingleton.LogError("[MLT_Debug] Starting to reconnect.");
			}

			if (async) _ = Task.Run(DiscoverPortTask);
			else DiscoverPortTask();
		}

		private void DiscoverPortTask()
		{
			try
			{
				var ep = new IPEndPoint(IPAddress.Any, 0);
				bool success = false;
				int port = -1;
				DateTime timeStampStart = DateTime.Now;
				byte[] receivedBytes = null;

				// The loop always runs the full five seconds, even after a match. The port of the
				// last datagram from remoteIP containing a 253 byte wins.
				while ((DateTime.Now - timeStampStart).TotalSeconds <= 5)
				{
					if (isDisposed) return;

					// When nothing is available, receivedBytes and ep keep the values from the
					// previous read, so an earlier match is tested again.
					if (udpClient.Available > 0) receivedBytes = udpClient.Receive(ref ep);
					// Datagrams from port 5600 are never taken as the control port.
					if (ep.Address.Equals(remoteIP) && ep.Port != 5600 && receivedBytes != null)
					{
						// 253 is the MAVLink 2 start byte.
						if (receivedBytes[0] == 253)
						{
							success = true;
							port = ep.Port;
						}
						else if (receivedBytes.Contains((byte)253))
						{
							success = true;
							port = ep.Port;
						}
					}
				}

				if (success)
				{
					remotePort = port;
					remoteEndPoint = new IPEndPoint(remoteIP, remotePort);
					Connected = true;
					OnConnected?.Invoke(this, EventArgs.Empty);
					connectedSignal.Set();
					if (ROV.DebugMode) GlobalSingleton.LogMessage("[MLT_Debug] Connected");
				}
				else if (ROV.DebugMode) GlobalSingleton.LogError("[MLT_Debug]\tUnable to discover communication port.");
				// On failure, isPortDiscovered stays false, so a later Reconnect can try again.
				isPortDiscovered = success;
				return;
			}
			catch (Exception ex)
			{
				if (ROV.DebugMode) GlobalSingleton.LogError($"[MLT_Debug] Error encountered while discovering communication port.\t{ex}");
				return;
			}
			finally
			{
				isDiscoveringPort = false;
			}
		}

		/// <summary>
		/// Initializes The Local Cancel Source
		/// </summary>
		private void InitializeCancelSource()
		{
			cancelSource = new CancellationTokenSource();
			cancelToken = cancelSource.Token;
		}

		/// <summary>
		/// Initializes Processing Of The Queue Holding The Messages To Be Sent
		/// </summary>
		private void StartSender()
		{
			processOutgoingQueueTask = Task.Run(ProcessOutgoingQueue, cancelToken);
		}

		/// <summary>
		/// Initializes Processing Of The Queue Holdign The Received Messages
		/// </summary>
		private void StartReceiver()
		{
			handleIncomingTask = Task.Run(HandleIncoming, cancelToken);
			processIncomingQueueTask = Task.Run(ProcessIncomingQueue, cancelToken);
		}

		/// <summary>
		/// Sends Heartbeats To The ROV
		/// </summary>
		private void HandleHeartbeating()
		{
			MAVLink.mavlink_heartbeat_t heartbeat = mavLinkstate.GetHeartbeat();
			isHeartbeating = true;
			while (isHeartbeating)
			{
				SendMessage(heartbeat);
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Tries To Reconnect With The ROV
		/// </summary>
		private void Reconnect()
		{
			if (!isInitialized) return;
			isPortDiscovered = false;
			DiscoverPort(true, true);
		}

		/// <summary>
		/// Receives Data From The Socket
		/// </summary>
		private void HandleIncoming()
		{
			while (!cancelToken.IsCancellationRequested)
			{
				try
				{
					if (!Connected)
					{
						connectedSignal.WaitOne();
						if (cancelToken.IsCancellationRequested) break;
					}
					try
					{
						// Each datagram's sender is read into a local endpoint, so remoteEndPoint
						// keeps the discovered vehicle address.
						var senderEndPoint = new IPEndPoint(IPAddress.Any, 0);
						var receivedBytes = udpClient.Receive(ref senderEndPoint);
						incomingMessageQueue.Enqueue(receivedBytes);
						incomingSignal.Set();
					}
					catch (SocketException ex)
					{
						// The three-second ReceiveTimeout marks the link lost. The next
						// SendMessage then starts discovery, and this loop waits on
						// connectedSignal until discovery succeeds. While it waits, only discovery
						// reads the socket.
						if (ex.SocketErrorCode == SocketError.TimedOut)
						{
							if (ROV.DebugMode) GlobalSingleton.LogError($"[MLT_Debug] Lost connection to ROV. {ex}");
							Connected = false;
						}
					}
				}
				catch (Exception ex)
				{
					if (ROV.DebugMode) GlobalSingleton.LogError($"[MLT_Debug] Exception encountered while handling received data. {ex}");
					Connected = false;
				}
			}
		}

		/// <summary>
		/// Processes Queued Up Received Messages
		/// </summary>
		private void ProcessIncomingQueue()
		{
			while (!cancelToken.IsCancellationRequested)
			{
				if (incomingMessageQueue.TryDequeue(out byte[] message))
				{
					try
					{
						var packet = new MAVLink.MAVLinkMessage(message);
						OnMessageReceived?.Invoke(this, packet);
					}
					catch (Exception ex)
					{
						if (ROV.DebugMode) GlobalSingleton.LogError($"[MLT_Debug] Exception encountered while processing incoming data. {ex}");
						continue;
					}
				}
				else
				{
					incomingSignal.WaitOne();
					if (cancelToken.IsCancellationRequested) break;
				}
			}
			// Raised only after cancellation ends the loop. Decode failures are logged and
			// skipped, and they do not end reception.
			OnReceptionEnded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Puts Out A Message To Be Sent To The ROV
		/// </summary>
		/// <param name="heartbeat"></param>
		private void SendMessage(MAVLink.mavlink_heartbeat_t heartbeat)
		{
			SendMessage(MAVLink.MAVLINK_MSG_ID.HEARTBEAT, MavlinkUtil.StructureToByteArray(heartbeat));
		}

		/// <summary>
		/// Puts Out A Message To Be Sent To The ROV
		/// </summary>
		/// <param name="id">Identifier Of The Message</param>
		/// <param name="data">Data To Be Sent</param>
		public void SendMessage(MAVLink.MAVLINK_MSG_ID id, byte[] data)
		{
			// While disconnected, the message is dropped, not queued. Reconnect returns at once
			// and is ignored while discovery is already running.
			if (!Connected)
			{
				Reconnect();
				return;
			}

			var packet = GetPacket((int)id, data);
			outgoingMessageQueue.Enqueue(packet);
			outgoingSignal.Set();
		}

		/// <summary>
		/// Generates A MAVlink Message From The Provided Identifier And Data
		/// </summary>
		/// <param name="id">Identifier Of The Message</param>
		/// <param name="data">The Contained Data</param>
		/// <returns>Byte Array Of The Complete Message</returns>
		private byte[] GetPacket(int id, byte[] data)
		{
			// Trailing zero bytes are trimmed, so len can be shorter than the struct.
			MavlinkUtil.trim_payload(ref data);
			byte len = (byte)data.Length;
			// 10 header bytes, then the payload, then a 2-byte CRC. A 9-byte payload gives a
			// 21-byte packet, with the CRC at indices 19 and 20.
			byte[] packet = new byte[len + 10 + 2];
			packet[0] = 253;
			packet[1] = len;
			packet[2] = 0;
			packet[3] = 0;
			packet[4] = PacketSequence;
			PacketSequence++;
			// The system id is 255 and the component id is 0.
			packet[5] = 255;
			packet[6] = 0;
			// The id is stored as 3 little-endian bytes. For example, 300 becomes 0x2C, 0x01,
			// 0x00.
			packet[7] = (byte)(id & 0xFF);
			packet[8] = (byte)((id >> 8) & 0xFF);
			packet[9] = (byte)((id >> 16) & 0xFF);
			int i = 10;
			foreach (byte b in data)
			{
				packet[i] = b;
				i++;
			}
			ushort crc = MAVLink.MavlinkCRC.crc_calculate(packet, packet[1] + 10);
			// The per-message CRC extra is folded in after the header and payload.
			crc = MAVLink.MavlinkCRC.crc_accumulate(MavLinkHelper.GetCrcExtraForId(id), crc);
			byte ck_a = (byte)(crc & 0xFF);
			byte ck_b = (byte)(crc >> 8);
			packet[i++] = ck_a;
			packet[i] = ck_b;
			return packet;
		}

		/// <summary>
		/// Processes Queued Up Messages To Be Sent
		/// </summary>
		private void ProcessOutgoingQueue()
		{
			while (!cancelToken.IsCancellationRequested)
			{
				try
				{
					if (!Connected)
					{
						if (ROV.DebugMode) GlobalSingleton.LogError("[MLT_Debug] Outgoing messages are not being processed, as ROV is not connected");
						outgoingSignal.WaitOne();
						if (cancelToken.IsCancellationRequested) break;
						if (ROV.DebugMode) GlobalSingleton.LogError("[MLG_Debug] Connection reestablished. Resuming processing of outgoing messages.");
					}
					// outgoingSignal is shared with the connected wait above. It starts set, so
					// the first wait passes.
					if (!outgoingMessageQueue.Any())
					{
						outgoingSignal.WaitOne();
						if (cancelToken.IsCancellationRequested) break;
					}
					if (outgoingMessageQueue.TryDequeue(out byte[] message))
					{
						udpClient?.Send(message, message.Length, remoteEndPoint);
						continue;
					}
					else
					{
						outgoingSignal.WaitOne();
						if (cancelToken.IsCancellationRequested) break;
						continue;
					}
				}
				catch (Exception ex)
				{
					if (ROV.DebugMode) GlobalSingleton.LogError($"[MLT_Debug] Exception encountered while processing outgoing queue. {ex}");
				}
			}
		}
		#endregion

		#region	Finalization
		public void Dispose()
		{
			if (isDisposed) return;
			// Setting this also makes a running discovery loop return.
			isDisposed = true;
			isInitialized = false;
			try
			{
				// What was queued before (the vehicle's clean-up: disarm, servo functions) goes out
				// before the sender stops.
				for (int i = 0; i < 50 && Connected && outgoingMessageQueue.Any(); i++) Thread.Sleep(10);
				// The signals are set after Cancel, so every blocked loop wakes, sees cancellation
				// and exits. Close also ends a blocking Receive.
				cancelSource?.Cancel();
				connectedSignal.Set();
				incomingSignal.Set();
				outgoingSignal.Set();
				// This ends the heartbeat loop after its current sleep.
				isHeartbeating = false;
				Connected = false;
				udpClient?.Close();
				remotePort = -1;

				Thread.Sleep(100);

				var x1 = handleIncomingTask.IsCompleted;
				var x2 = processIncomingQueueTask.IsCompleted;
				var x3 = processOutgoingQueueTask.IsCompleted;
			}
			catch (Exception ex)
			{
				if (ROV.DebugMode) GlobalSingleton.LogError($"[MLT_Debug] Error encountered while disposing MLT. {ex}");
			}
		}
		~MavLinkTransport()
		{
			Dispose();
		}
		#endregion
	}
}
