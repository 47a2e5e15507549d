/*
 * Listens on a UDP port from a background worker for the first datagram from one expected remote
 * address, reports that sender's port through OnPortReceived, and then stops listening. If that
 * datagram starts with a MAVLink v2 start-of-frame byte, it first sends a fixed parameter frame
 * back to the sender and raises an alert. Callers construct with a port, subscribe, then call
 * StartReceivingCommunicationPort; outgoing data goes through a separate socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.ComponentModel;
using System.Threading;
using Alvetro.Common;

namespace NaviModel.ROV_Protocols
{
	class UdpCommunication
	{
		private BackgroundWorker backgroundReceiverWorker = null;
		private IPEndPoint remoteIPEndPoint = null;
		private IPAddress wantedRemoteIP = null;
		private Socket senderSocket = null;
		private UdpClient udpClient = null;
		/// <summary>
		/// Pause after each receive attempt; Receive itself blocks until a datagram arrives, so
		/// this only adds delay between datagrams.
		/// </summary>
		private readonly int receiveSleep_ms = 75;

        public delegate void PortReceived(int port);
        public event PortReceived OnPortReceived;

		public UdpCommunication() 
		{
            // Only the sending socket is created here; with udpClient left null, a receive attempt
            // throws and ends in the catch of ReceiveCommunicationPort.
            senderSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		}
		
		public UdpCommunication(int port)
		{
			try
			{
				senderSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				// Binding can throw, for example if the port is taken; the error is logged and the
				// object is left partly built.
				udpClient = new UdpClient(port);
				remoteIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
				wantedRemoteIP = IPAddress.Parse("192.168.2.2");
			}
			catch (Exception e)
			{
				GlobalSingleton.LogError("Failed to create udp communication: " + e);
			}
		}

		public void StartReceivingCommunicationPort()
		{
			backgroundReceiverWorker = new BackgroundWorker();
			backgroundReceiverWorker.WorkerSupportsCancellation = true;

			backgroundReceiverWorker.DoWork += delegate (object sender, DoWorkEventArgs args)
			{
				// Cancellation is checked only between receives, so a cancel takes effect after
				// the next datagram or after Close unblocks Receive.
				while (backgroundReceiverWorker.CancellationPending == false)
				{
					ReceiveCommunicationPort();
					Thread.Sleep(receiveSleep_ms);
				}
			};

			backgroundReceiverWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
			{
				Console.WriteLine("Receiver thread killed");
			};
			backgroundReceiverWorker.RunWorkerAsync();
		}

		public void SendMessage(IPEndPoint endPoint, String dataToSend)
		{
			try
			{
				// Characters outside ASCII are replaced during encoding, and any send failure is
				// silently ignored.
				byte[] dataAsBytes = Encoding.ASCII.GetBytes(dataToSend);
				senderSocket.SendTo(dataAsBytes, endPoint);
			}
			catch (Exception) { }
		}

		private void SendMessage(IPEndPoint endpoint, byte[] data)
		{
			try
			{
				senderSocket.SendTo(data, endpoint);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}

		public void StopReceiving()
		{
			backgroundReceiverWorker?.CancelAsync();
		}

		private void ReceiveCommunicationPort()
		{
            try
			{
                // Blocks; Receive overwrites remoteIPEndPoint with the actual sender.
                Byte[] receiveBytes = udpClient.Receive(ref remoteIPEndPoint);
				// Datagrams from other addresses or that port are ignored and the loop waits for
				// the next one.
				if (remoteIPEndPoint.Address.Equals(wantedRemoteIP) && remoteIPEndPoint.Port != 5600)
				{
					// Only a 0xFD start-of-frame as the first byte of the datagram counts, so a
					// version 1 payload that happens to contain that value does not trigger the
					// request.
					if (ReceivedMavLinkV2StartOfFrameByte(receiveBytes))
					{
						SendSetMAVLinkV1Message(remoteIPEndPoint);
                        Alvetro.Common.AlertCenter.AlertAbout.Alert(Alvetro.Common.AlertCenter.AlertAbout.AlertType.Boat, "MAVLink Version", "Mobula discovered the wrong MAVLink version is being used to communicate. " +
                            "If you are receiving no sensor data and is unable to control the ROV, this is likely the reason. Mobula has attempted to set the correct version. " +
                            "Mobula and ROV restart is needed for this to take effect.");
					}
					// Raised on the worker thread, so handlers must marshal to a UI thread
					// themselves.
					OnPortReceived?.Invoke(remoteIPEndPoint.Port);
					StopReceiving();
				}
			}
			catch (Exception e)
			{
				GlobalSingleton.LogError("ReceiveCommunicationPort was interrupted: " + e);
				StopReceiving();
				// After Close, this instance can no longer receive.
				Close();
			}
		}

        private bool ReceivedMavLinkV2StartOfFrameByte(Byte[] buffer)
		{
			// An empty datagram returns false.
			if (buffer.Length > 0)
			{
				if (buffer[0] == 0xFD)
				{
					return true;
				}
			}
            return false;
		}

		private void SendSetMAVLinkV1Message(IPEndPoint endpoint) 
		{
			byte[] setParameterMessage = new byte[] { 0xFD, 0x17, 0x00, 0x00, 0x44, 0xFF, 0x00, 0x17, 0x00, 0x00, 0x00, 0x00, 0x80, 0x3F, 0x01, 0x01, 0x53, 0x45, 0x52, 0x49, 0x41, 0x4C, 0x30, 0x5F, 0x50, 0x52, 0x4F, 0x54, 0x4F, 0x43, 0x4F, 0x4C, 0x02, 0x29, 0xC4 };
			// Prebuilt frame is sent unchanged; nothing here fills in its fields.
			SendMessage(endpoint, setParameterMessage);
		}

		public void Close()
		{
			// Closing while Receive blocks makes it throw, which the receive catch logs before
			// stopping the loop.
			udpClient?.Close();
		}

        public void Dispose()
        {
            udpClient?.Dispose();
        }
	}
}
