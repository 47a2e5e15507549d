/*
 * Wraps a TCP client socket that connects to a remote end point, optionally bound to a local port,
 * and recovers from lost connections through a shared global timer. Any failure in connect, send
 * or receive calls SetReconnectState, which drops the socket and marks the state DO_RECONNET. The
 * timer callback notices that state, switches to RECONNECTING and runs Connect on a task, so
 * retries happen once per reconnect interval. The receive loop runs on its own task only when a
 * local port was given, and it raises OnPortDataReceived with whatever bytes are waiting.
 * Serialize stores the end points and settings; on load it restarts the timer and the receiver and
 * tries a ping-checked connect.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.AlertCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Alvetro.Utils.AlvetroIO;

namespace NaviModel.ROV_Protocols.Communication_Protocols
{
	internal class TCPCommunication
	{
		/// <summary>
		/// Connect sets CONNETED, Close sets DISCONNECTED, failures set DO_RECONNET, and the timer
		/// moves DO_RECONNET to RECONNECTING before it retries.
		/// </summary>
		public enum CONNETION_STATE
		{
			CONNETED,
			DO_RECONNET,
            RECONNECTING,
			DISCONNECTED,
		}

		/// <summary>
		/// The time passed is DateTime.UtcNow.Millisecond, only the millisecond part of the current
		/// second (0 to 999).
		/// </summary>
		public delegate void PortDataReceived(long time, byte[] data);

		public delegate void PortConnectionStateChanged(CONNETION_STATE connectionState);

		public event PortDataReceived OnPortDataReceived;

		public event PortConnectionStateChanged OnConnectionStateChanged;

		/// <summary>
		/// Controls only whether Alert raises alerts; errors are logged either way. Serialize
		/// persists this value.
		/// </summary>
		public bool AlertOnError = false;
        public bool Connected => socket?.Connected ?? false;
		
		// Connection
		private IPEndPoint remoteEndPoint;
		/// <summary>
		/// Null means the socket is not bound and no receiver task is started.
		/// </summary>
		private IPEndPoint localEndPoint;
		private Task receiverTask;

		private Socket socket;

        // Data
        private object previousClientObject;

        //Config
        private string ownerName;
        /// <summary>
        /// The receive loop runs while this is true; CleanUpReceiverTask clears it to stop the
        /// loop.
        /// </summary>
        private bool shouldReceive = false;
		private const int MIN_RECONNECT_INTERVAL_S = 10;
        /// <summary>
        /// Exposed only so the read-only grid entry can bind to it by name.
        /// </summary>
        private int MinReconnectIntervalSeconds => MIN_RECONNECT_INTERVAL_S;
        /// <summary>
        /// Period of the global reconnect timer. ReconnectIntervalPreChanged and Serialize change
        /// it.
        /// </summary>
        private int reconnectIntervalSeconds = MIN_RECONNECT_INTERVAL_S;
        private CONNETION_STATE connectionState = CONNETION_STATE.DISCONNECTED;
		private const int RECEIVE_THREAD_SLEEP_MS = 0;
		/// <summary>
		/// Makes CleanUp run once; a successful Connect clears it so a later CleanUp runs again.
		/// </summary>
		private bool isClean = false;

        // Error handling
        private int accumulatedErrors = 0;
        /// <summary>
        /// Time of the last error that was actually written, used by LogError's 60-second window.
        /// </summary>
        private DateTime lastErrorLog = DateTime.Now;

        /// <summary>
        /// A local port of -1 means no bind. The state starts as DISCONNECTED, and the timer acts
        /// only on DO_RECONNET, so the caller must call Connect or PingConnect to open the link.
        /// </summary>
        public TCPCommunication(int localEndPointPort, IPEndPoint remoteEndPoint, string ownerName = "TCP")
		{
			if (localEndPointPort == -1)
			{
				localEndPoint = null;
			}
			else
			{
				localEndPoint = new IPEndPoint(IPAddress.Any, localEndPointPort);
			}

			this.remoteEndPoint = remoteEndPoint;
            this.ownerName = ownerName;
			StartReconnectTimer();
            StartReceiverThread();
		}

        public TCPCommunication(int localEndPointPort, IPAddress remoteEndPointIP, int remoteEndPointPort, string ownerName = "TCP")
			:this(localEndPointPort, new IPEndPoint(remoteEndPointIP, remoteEndPointPort),ownerName)
		{ }

        /// <summary>
        /// With no remote end point, Connect only creates and binds the socket and Send does
        /// nothing.
        /// </summary>
        public TCPCommunication(int localEndPointPort, string ownerName = "TCP")
            : this(localEndPointPort, null, ownerName)
        { }

        public TCPCommunication(IPEndPoint remoteEndPoint, string ownerName = "TCP")
            :this(-1, remoteEndPoint, ownerName)
        { }

        public TCPCommunication(IPAddress remoteEndPointIP, int remoteEndPointPort, string ownerName = "TCP")
            : this(new IPEndPoint(remoteEndPointIP, remoteEndPointPort), ownerName)
        { }
                
        /// <summary>
        /// Starts no timer, receiver or socket; Serialize does that when it loads.
        /// </summary>
        public TCPCommunication()
        {
        }

        ~TCPCommunication()
		{
			CleanUp();
		}
		
		/// <summary>
		/// ReuseAddress lets the same local port be bound again when the socket is rebuilt after a
		/// close.
		/// </summary>
		private void CreateSocket()
		{
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			if (localEndPoint != null)
			{
				socket.Bind(localEndPoint);
			}
		}

		/// <summary>
		/// Any connected socket is closed and replaced by a new one. On failure this logs, alerts,
		/// enters the reconnect state and returns false. On success it resets the error count and
		/// clears isClean.
		/// </summary>
		public bool Connect()
		{
			try
			{
				TryCloseExistingConnection();
				CreateSocket();
				
				if (remoteEndPoint != null)
				{
					socket.Connect(remoteEndPoint);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				Alert(AlertAbout.AlertType.Severe, "Connect", String.Format("Failed to connect to: {0}:{1}", remoteEndPoint.Address, remoteEndPoint.Port));
				LogError(String.Format("Error encountered error while connecting: Failed to connect to: {0}:{1}", remoteEndPoint.Address, remoteEndPoint.Port));
				SetReconnectState();
				return false;
			}

			LogMessage("Successfully connected");

			connectionState = CONNETION_STATE.CONNETED;
			OnConnectionStateChanged?.Invoke(CONNETION_STATE.CONNETED);
            accumulatedErrors = 0;
            isClean = false;
			return true;
		}

		/// <summary>
		/// Sends an ICMP ping with a 1000 ms timeout before connecting. An unreachable host goes to
		/// the reconnect state, and the timer then retries with a plain Connect, without a ping.
		/// </summary>
		public bool PingConnect()
		{
			TryCloseExistingConnection();
			if (remoteEndPoint == null)
			{
				return false;
			}
			if (Pingable(remoteEndPoint))
			{
				return Connect();
			}

            LogError(String.Format("Error encountered error while connecting: Unable to ping: {0}:{1}. Starting reconnect sequence.", remoteEndPoint.Address, remoteEndPoint.Port));

			SetReconnectState();

			return false;
		}

		/// <summary>
		/// Socket errors are logged, but the socket is still set to null and DISCONNECTED is still
		/// raised, so the method always returns true.
		/// </summary>
		private bool Close()
		{
			try
			{
				if (socket != null)
				{
					if (socket.IsBound)
					{
						LogMessage("Shutting down");
						socket.Shutdown(SocketShutdown.Both);
					}

					LogMessage("Closing");
					socket.Close();
				}
            }
			catch (SocketException)
			{
				LogError("Connection encountered error while closing the connection: Socket not connected");
            }
			catch (ObjectDisposedException)
			{
				LogError("Connection encountered error while closing the connection: Socket not connected");
            }
			catch (Exception)
			{
                LogError("Connection encountered error while closing the connection: Unknown error");
            }

            socket = null;

			connectionState = CONNETION_STATE.DISCONNECTED;
			OnConnectionStateChanged?.Invoke(CONNETION_STATE.DISCONNECTED);
			LogMessage("Successfully closed connection");
            
            return true;
		}

		/// <summary>
		/// Only a socket that reports Connected is closed; a socket that is no longer connected is
		/// replaced without Close.
		/// </summary>
		private bool TryCloseExistingConnection()
		{
			if (socket?.Connected ?? false)
			{
				LogMessage("Existing connection found");
				return Close();
			}

			return true;
		}

		/// <summary>
		/// Data is dropped without notice when there is no socket or no remote end point. After a
		/// send error, the reconnect state is set only if the socket no longer reports Connected.
		/// </summary>
		public void Send(byte[] data)
		{
			try
			{
				if (socket == null || remoteEndPoint == null)
				{
					return;
				}

				socket.SendTo(data, 0, data.Length, SocketFlags.None, remoteEndPoint);
			}
			catch (Exception e)
			{
                Console.WriteLine(e.ToString());
                Alert(AlertAbout.AlertType.Severe, "Sending", ownerName + ": Error encountered while sending");
                LogError("Connection error encountered while sending");

                if (!Connected)
                {
                    SetReconnectState();
                }
			}
		}

		/// <summary>
		/// A polling loop rather than a blocking read: it checks Available on each pass and yields
		/// with Sleep(0), so it keeps a core busy while idle.
		/// </summary>
		private void Receive()
		{
			while (shouldReceive)
			{	
				try
				{
					if (socket != null)
					{
						int count = socket.Available;
						// A readable socket with nothing available means the peer closed the link.
						if (count == 0 && socket.Connected && socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
						{
							Close();
							SetReconnectState();
						}
						// Reads only when more than one byte is waiting; the buffer is sized to
						// Available at that moment.
						if (count > 1)
						{
							byte[] data = new byte[count];
							int dataCount = socket.Receive(data, 0, count, SocketFlags.None);

							if (dataCount > 1)
							{
								OnPortDataReceived?.Invoke(DateTime.UtcNow.Millisecond, data);
							}
						}
					}
				}
				catch (Exception e)
				{
                    Console.WriteLine(e.ToString());
                    if (!Connected)
                    {
                        SetReconnectState();
                    }
				}
				
				System.Threading.Thread.Sleep(0);
			}
		}

		/// <summary>
		/// Runs every reconnectIntervalSeconds. RECONNECTING is set before the task starts so later
		/// ticks do not launch a second attempt while Connect is still running; a failed Connect
		/// sets DO_RECONNET again.
		/// </summary>
		private void ReconnectTimer_Elapsed()
		{
			if (connectionState == CONNETION_STATE.DO_RECONNET)
			{
				LogMessage("Trying to reconnect");
                connectionState = CONNETION_STATE.RECONNECTING;
                OnConnectionStateChanged?.Invoke(CONNETION_STATE.RECONNECTING);
				Task.Run(Connect);
			}
		}
		
		private bool Pingable(IPEndPoint endpoint, int timeout_ms = 1000)
		{
			if (endpoint == null)
			{
				return false;
			}
			return Pingable(endpoint.Address, timeout_ms);
		}

		/// <summary>
		/// Any exception from the ping is treated as unreachable.
		/// </summary>
		private bool Pingable(IPAddress ip, int timeout_ms = 1000)
		{
			try
			{
				if (ip == null)
				{
					return false;
				}
				Ping ping = new Ping();
				PingReply reply = ping.Send(ip, timeout_ms);
				return reply.Status == IPStatus.Success;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Removes this instance's earlier timer target first, so a new interval replaces the old
		/// timer instead of adding a second one.
		/// </summary>
		private void StartReconnectTimer()
		{
            GlobalTimer.removeTimerTarget(this);
			GlobalTimer.addTimerTarget(ReconnectTimer_Elapsed, reconnectIntervalSeconds * 1000);
        }

		/// <summary>
		/// Drops the socket reference without closing it and raises no state event; the next timer
		/// tick starts the retry.
		/// </summary>
		private void SetReconnectState()
        {
			socket = null;
			connectionState = CONNETION_STATE.DO_RECONNET;
		}

		/// <summary>
		/// The grid binds entries to the current client object by member name, so this swaps in
		/// this instance and keeps the previous one for RestoreClientObject.
		/// </summary>
		private void SetClientObject(dynamicGridContent dgc, object newClientObject)
		{
			previousClientObject = dgc.currentClientObject;
			dgc.currentClientObject = newClientObject;
		}

		private void RestoreClientObject(dynamicGridContent dgc)
		{
			dgc.currentClientObject = previousClientObject;
		}

		private void CleanUpTimer()
		{
			GlobalTimer.removeTimerTarget(this);
		}

		/// <summary>
		/// No local end point means nothing to listen on. Any earlier receiver is stopped first so
		/// two loops never share the flag.
		/// </summary>
		private void StartReceiverThread()
		{
			if (localEndPoint == null)
            {
				return;
            }
           
			CleanUpReceiverTask();

			shouldReceive = true;
			receiverTask = Task.Run(Receive);
		}

		/// <summary>
		/// Waits at most one second for the loop to exit, and disposes the task only if it finished
		/// in that time.
		/// </summary>
		private void CleanUpReceiverTask()
        {
			if (receiverTask == null)
            {
				return;
            }

			shouldReceive = false;
			receiverTask.Wait(1000);

			if (receiverTask.IsCompleted)
			{
				receiverTask.Dispose();
			}

			receiverTask = null;
        }

		/// <summary>
		/// E.g. 5 is rejected with a log entry and the field is left unchanged; 30 is stored and
		/// the timer restarts with a 30000 ms period.
		/// </summary>
		private bool ReconnectIntervalPreChanged(object oldValue, object newValue)
        {
			int newReconnectIntervalSeconds = (int)newValue;
			if (newReconnectIntervalSeconds < MIN_RECONNECT_INTERVAL_S)
			{
				LogError(String.Format("Reconnect time [{0}] was below allowed amount [{1}]. New reconnect interval not set", newReconnectIntervalSeconds, MIN_RECONNECT_INTERVAL_S));
				return false;
			}

			reconnectIntervalSeconds = newReconnectIntervalSeconds;
			StartReconnectTimer();
			return true;
        }

		private void Alert(AlertAbout.AlertType alertType, string alertID, string alertMessage)
        {
			if (AlertOnError)
			{
				AlertAbout.Alert(alertType, ownerName + ": " + alertID, alertMessage);
			}
		}

        /// <summary>
        /// Errors 1 to 10 are written, then only every 50th. The count starts over when more than
        /// 60 seconds have passed since the last written error.
        /// </summary>
        private void LogError(string error)
        {
            accumulatedErrors++;
            if ((DateTime.Now - lastErrorLog).TotalSeconds > 60)
            {
                accumulatedErrors = 0;
            }

            if (accumulatedErrors <= MIN_RECONNECT_INTERVAL_S || accumulatedErrors % 50 == 0)
            {
                GlobalSingleton.LogError(ownerName + ": " + error);
                lastErrorLog = DateTime.Now;
            }
        }

        private void LogMessage(string message)
        {
            GlobalSingleton.LogMessage(ownerName + ": " + message);
        }

        /// <summary>
        /// IPAddress.Parse runs outside the other overload's try block, so a host that is not an IP
        /// literal throws to the caller.
        /// </summary>
        public void ChangeRemoteEndPoint(EUri uri)
        {
            ChangeRemoteEndPoint(IPAddress.Parse(uri.Host), uri.Port);
        }

        /// <summary>
        /// After switching, the new end point is pinged first; if it cannot be reached, the timer
        /// keeps retrying it.
        /// </summary>
        public void ChangeRemoteEndPoint(IPAddress ip, int port)
        {
            try
            {
                // Closing the socket first makes PingConnect build a fresh socket for the new end
                // point.
                Close();
                remoteEndPoint = new IPEndPoint(ip, port);
                PingConnect();
            }
            catch (Exception)
            {
                Alert(AlertAbout.AlertType.Severe, "Connect", String.Format("Failed to set new endpoint: {0}:{1}", ip.ToString(), port));
                LogError(String.Format("Failed to set new endpoint: {0}:{1}", ip.ToString(), port));
                if (!Connected)
                {
                    SetReconnectState();
                }
            }
        }

		/// <summary>
		/// The receiver is stopped and the timer removed before the socket is closed, so neither
		/// can start a reconnect on the socket being shut down.
		/// </summary>
		public void CleanUp()
		{
			if (isClean) return;

			CleanUpReceiverTask();
			CleanUpTimer();
			Close();
			isClean = true;
		}

		#region Alvetro_Functions
		public void GetTreeNodeInfo(TreeNodeInfo tni)
		{
			StatusBulbs.Type bulpType = (Connected) ? StatusBulbs.Type.green : StatusBulbs.Type.red;
			string statusText = ownerName + ":" + (Connected ? " Connected" : " Disconnected");
			tni.status_bulps.Add(bulpType,statusText);
		}

		/// <summary>
		/// The string member names passed to addInt must match this class's members, because the
		/// grid binds to them through the swapped client object.
		/// </summary>
		public void GetDynamicGrid(dynamicGridContent dgc)
		{
			SetClientObject(dgc, this);

			dgc.addCategory(ownerName + " connection");

			dynamicEntry reconnectInterval = (dynamicEntry)dgc.addInt("Reconnect interval", "reconnectIntervalSeconds", "s", 1, "Seconds between each attempt at reconnecting");
			reconnectInterval.onPreChanged += ReconnectIntervalPreChanged;

			((dynamicEntry)dgc.addInt("Minimum reconnect interval", "MinReconnectIntervalSeconds", "s", 1, "The minimum amount of seconds the reconnect interval can be set to"))
				.setReadOnly(true);

			RestoreClientObject(dgc);
		}

		/// <summary>
		/// An end point is written only when it is set, but it is always read on load, where it may
		/// stay null. On load the timer restarts with the loaded interval, then the receiver
		/// starts, then it ping-connects if a remote end point exists.
		/// </summary>
		public void Serialize(ESerializer ser)
		{
			if (localEndPoint != null || ser.IsLoading())
			{
				ser.SerializeIPEndPoint(ref localEndPoint, "LocalEndPoint");
			}
			if (remoteEndPoint != null || ser.IsLoading())
			{
				ser.SerializeIPEndPoint(ref remoteEndPoint, "RemoteEndPoint");
			}

            ser.SerializeString(ref ownerName, "OwnerName", "TCP");
            ser.SerializeBool(ref AlertOnError, "AlertOnError", false);
			// Falls back to the 10-second minimum when no value is stored.
			ser.SerializeInt(ref reconnectIntervalSeconds, "ReconnectIntervalSeconds", MIN_RECONNECT_INTERVAL_S);
			if (ser.IsLoading())
			{
				StartReconnectTimer();
				StartReceiverThread();
				if (remoteEndPoint != null)
				{
					PingConnect();
				}
			}
		}

		public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
		{
		}

		public string GetTypeName()
		{
			return "TCPCommunication";
		}
		#endregion
	}
}
