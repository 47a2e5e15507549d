/*
 * Scans every serial port for Bowtech lights by sending a "hi" request to addresses 0 to 254 and
 * raising OnLightDiscovered for each reply. The constructor starts one background task that fills
 * the port dictionary and then works through the ports one at a time: connect, subscribe to
 * replies, send all requests, wait 250 ms for late replies, then unsubscribe. The reply handler
 * runs alongside this loop and shares currentPort and currentConnected with it, so it can tell
 * which port answered and whether that port should stay open. A port that throws is skipped, and
 * Dispose's cancellation is only checked between ports.
 */
using Alvetro.Teledyne_Bowtech_LED_K_3200.Messages;
using Alvetro.Teledyne_Bowtech_LED_K_3200.Protocol;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.Code_Name_Flappy
{
	internal class BowTechDiscoverer : IDisposable
	{
		/// <summary>
		/// Keyed by serial port name; entries are kept across scans, so a port seen earlier reuses
		/// its protocol object.
		/// </summary>
		private readonly Dictionary<string, BowtechProtocol> ports = new Dictionary<string, BowtechProtocol>();

		public delegate void BowTechLightDiscovered(Lights.BowTechLightSetting settings);

		public event BowTechLightDiscovered OnLightDiscovered;

		public bool IsDiscovering
		{
			get
			{
				return this.discoveryTask?.Status == TaskStatus.Running;
			}
		}

		public bool IsDisposed { get; private set; }
		
		/// <summary>
		/// Percent of requests sent across all known ports, e.g. 2 ports and 300 requests sent
		/// gives 300 / 510 * 100, truncated to 58.
		/// </summary>
		public int DiscoveryProgress
        {
			get
            {
				return (int)(((double)this.addressCount / (this.ports.Count * 255)) * 100);
            }
        }
		
		private Task discoveryTask;
		private readonly CancellationTokenSource cancelSource = new CancellationTokenSource();
		private string currentPort;
		/// <summary>
		/// Set when this scan opened the port; a reply from a light clears it, so CleanUpProtocol
		/// leaves a port with a responding light connected.
		/// </summary>
		private bool currentConnected;
		private int addressCount;

		public BowTechDiscoverer()
		{
			StartDiscovery();
		}

		public void StartDiscovery()
		{
			if (this.IsDiscovering)
			{
				return;
			}

			// addressCount is reset after the scan so DiscoveryProgress reads 0 once the task has
			// finished.
			this.discoveryTask = Task.Factory.StartNew(() => { Thread.CurrentThread.Name = "BowTechDiscoverer_DiscoverPort"; DiscoverPort(); this.addressCount = 0; });
		}

		private void DiscoverPort()
		{
			this.addressCount = 0;

			this.PopulatePorts();
			foreach (BowtechProtocol protocol in this.ports.Values)
			{
				try
				{
					this.currentConnected = false;
					this.SetupProtocol(protocol);
					this.currentPort = protocol.Port; // Only set the current port after we ensured we setup the correct protocol object
					this.RequestAllAddresses(protocol);
					Thread.Sleep(250);
					this.CleanUpProtocol(protocol);

					if (this.cancelSource.IsCancellationRequested)
					{
						return;
					}
				}
				catch (Exception)
				{
					// Ignore these ports
				}
			}
		}

		private void PopulatePorts()
		{
			string[] portNames = SerialPort.GetPortNames();
			foreach (string portName in portNames)
			{
				if (this.ports.ContainsKey(portName))
				{
					continue;
				}

				this.ports.Add(portName, new BowtechProtocol(portName));
			}
		}

		/// <summary>
		/// Records whether the port was closed before this call; that decides if CleanUpProtocol
		/// stops it again.
		/// </summary>
		private void SetupProtocol(BowtechProtocol protocol)
		{
			if (!protocol.IsConnected)
			{
				this.currentConnected = true;
			}

			protocol.Connect();
			protocol.OnMessageReceived += Protocol_OnMessageReceived;
		}

		/// <summary>
		/// The reply command is matched by its name against EMessageType; replies whose name is not
		/// in that enum are ignored.
		/// </summary>
		private void Protocol_OnMessageReceived(IReplyMessage replyMessage)
		{
			if (!Enum.TryParse(replyMessage.Command.ToString(), out EMessageType replyCommand))
			{
				return;
			}

			if (replyCommand == EMessageType.hi)
			{
				this.currentConnected = false;
				ReplyReadSerialNumberMessage replyReadSerial = new ReplyReadSerialNumberMessage(replyMessage);
				ECrashLog.writeLogLine($"Bowtech Light discovered on Port: {this.currentPort}, Address: {replyMessage.Address}, {replyReadSerial.SerialNumber}");
				// Looks up the protocol through currentPort, which DiscoverPort sets only after
				// subscribing, so replies are attributed to the port now being scanned.
				this.OnLightDiscovered?.Invoke(new Lights.BowTechLightSetting(this.ports[this.currentPort], replyMessage.Address));
			}
		}

		/// <summary>
		/// 255 requests at 75 ms each take about 19 seconds per port, and each one advances the
		/// progress count.
		/// </summary>
		private void RequestAllAddresses(BowtechProtocol protocol)
		{
			for (var i = 0; i < 255; i++)
			{
				var requestSerialMessage = new RequestMessage((byte)i, EMessageType.hi);
				protocol.Send(requestSerialMessage);
				this.addressCount++;
				Thread.Sleep(75);
			}
		}

		private void CleanUpProtocol(BowtechProtocol protocol)
		{
			if (this.currentConnected)
			{
				protocol.Stop();
			}
			protocol.OnMessageReceived -= Protocol_OnMessageReceived;
		}

		/// <summary>
		/// Cancellation only stops the scan after the current port is finished; every protocol is
		/// stopped whether or not the scan opened it.
		/// </summary>
		public void Dispose()
		{
			this.cancelSource?.Cancel();
			foreach(var kvp in this.ports)
            {
				kvp.Value.Stop();
            }
			this.IsDisposed = true;
		}
	}
}
