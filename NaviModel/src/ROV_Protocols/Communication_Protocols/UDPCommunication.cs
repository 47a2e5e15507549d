/*
 * Wraps a UDP socket that sends datagrams to a fixed remote end point and, when a local port is
 * given, listens on it from a background task. It keeps no connection state and never reconnects:
 * the argument constructors create the socket right away, and after Close or CleanUp the socket is
 * null, so Send does nothing. Received bytes go to OnPortDataReceived with the array trimmed to
 * the bytes read. Serialize stores the end points and owner name, and on load builds the socket
 * and starts the receiver.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.AlertCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.Communication_Protocols
{
	internal class UDPCommunication : ESerializable
	{
		public delegate void PortDataReceived(long time, byte[] data);

		/// <summary>
		/// The time passed is DateTime.UtcNow.Millisecond, only the millisecond part of the current
		/// second (0 to 999).
		/// </summary>
		public event PortDataReceived OnPortDataReceived;
		/// <summary>
		/// Controls only whether Alert raises alerts; errors are logged either way. Unlike the TCP
		/// class, Serialize does not persist it.
		/// </summary>
		public bool AlertOnError = false;
		
		// Connection
		private IPEndPoint remoteEndPoint;
		/// <summary>
		/// Null means the socket is left unbound and no receiver task runs.
		/// </summary>
		private IPEndPoint localEndPoint;
		private Task receiverTask;

		private Socket socket;

		//Config
		private string ownerName;
		private bool shouldReceive = false;
		private const int RECEIVE_THREAD_SLEEP_MS = 0;
		private bool isClean = false;

		// Error handling
		private int accumulatedErrors = 0;
		private DateTime lastErrorLog = DateTime.Now;

		/// <summary>
		/// A local port of -1 means the socket is created but not bound, so it can send but no
		/// receive loop is started.
		/// </summary>
		public UDPCommunication(int localEndPointPort, IPEndPoint remoteEndPoint, string ownerName = "UDP")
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
			CreateSocket();
			StartReceiverThread();
		}

		public UDPCommunication(int localEndPointPort, IPAddress remoteEndPointIP, int remoteEndPointPort, string ownerName = "UDP")
			:this(localEndPointPort, new IPEndPoint(remoteEndPointIP, remoteEndPointPort),ownerName)
		{ }

		public UDPCommunication(int localEndPointPort, string ownerName = "UDP")
			: this(localEndPointPort, null, ownerName)
		{ }

		public UDPCommunication(IPEndPoint remoteEndPoint, string ownerName = "UDP")
			:this(-1, remoteEndPoint, ownerName)
		{ }

		public UDPCommunication(IPAddress remoteEndPointIP, int remoteEndPointPort, string ownerName = "UDP")
			: this(new IPEndPoint(remoteEndPointIP, remoteEndPointPort), ownerName)
		{ }
				
		/// <summary>
		/// Creates no socket; Serialize builds it when loading.
		/// </summary>
		public UDPCommunication()
		{
		}

		~UDPCommunication()
		{
			CleanUp();
		}
		
		/// <summary>
		/// ReuseAddress lets the local port be bound even if another socket already holds it.
		/// </summary>
		private void CreateSocket()
		{
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			if (localEndPoint != null)
			{
				socket.Bind(localEndPoint);
			}
		}

		/// <summary>
		/// Close errors are logged, and the socket is set to null either way; the method always
		/// returns true.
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
            
			LogMessage("Successfully closed connection");
            
            return true;
		}

		/// <summary>
		/// Each call sends one datagram; data is dropped without notice when there is no socket or
		/// no remote end point. Send errors are logged and alerted, but nothing is rebuilt.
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
                LogError("Connection error ecountered while sending");
			}
		}

		/// <summary>
		/// A polling loop that yields with Sleep(0) on each pass; exceptions are only printed, so
		/// the loop keeps running.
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
						// Reads only when more than one byte is waiting, into a buffer sized to
						// Available at that moment.
						if (count > 1)
						{
							byte[] data = new byte[count];
							int dataCount = socket.Receive(data, 0, count, SocketFlags.None);

							if (dataCount > 1)
							{
								// Trims the buffer so handlers get exactly the bytes returned by
								// Receive.
								Array.Resize(ref data, dataCount);
								OnPortDataReceived?.Invoke(DateTime.UtcNow.Millisecond, data);
							}
						}
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e.ToString());
				}
				
				System.Threading.Thread.Sleep(0);
			}
		}

		/// <summary>
		/// Without a local end point there is nothing to listen on; any earlier receiver is stopped
		/// before a new one starts.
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
		/// Waits at most one second for the loop to exit, and disposes the task only if it has
		/// completed.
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

			if (accumulatedErrors <= 10 || accumulatedErrors % 50 == 0)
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
        /// Runs once per instance; stops the receiver before closing the socket it reads from.
        /// </summary>
        public void CleanUp()
		{
			if (isClean) return;

			CleanUpReceiverTask();
			Close();
			isClean = true;
		}

		#region Alvetro_Functions

		/// <summary>
		/// An end point is written only when set but always read on load; loading then creates the
		/// socket and starts the receiver.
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

			ser.SerializeString(ref ownerName, "OwnerName", "UDP");
			if (ser.IsLoading())
			{
				CreateSocket();
				StartReceiverThread();
			}
		}

		public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
		{
		}

		public string GetTypeName()
		{
			return "UDPCommunication";
		}
		#endregion
	}
}
